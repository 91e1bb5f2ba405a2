using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using EPiServer.Social.Common;
using EPiServer.Social.Common.Rest;
using EPiServer.Social.Common.Rest.Configuration;
using EPiServer.Social.Ratings.Core;
using EPiServer.Social.Ratings.Rest.Contracts;
using Microsoft.Extensions.Options;

namespace EPiServer.Social.Ratings.Rest.V2
{
    /// <summary>
    /// A Http implementation of IRatingStatisticsRepository.
    /// This class doesn't map HTTP error codes to managed exceptions.
    /// </summary>
    public class HttpRatingStatisticsRepository : IRatingStatisticsRepository
    {
        private readonly StatisticsAdapter statisticsAdapter;
        private readonly IRatingStatisticsRequestFactory requestFactory;
        private readonly HttpClient httpClient;
        private readonly RatingStatisticsResponseMessageHandler responseMessageHandler;
        private readonly StatisticsCriteriaAdapter statisticsCriteriaAdapter;

        /// <summary>
        /// The HttpRatingStatisticsRepository constructor that will also create a HttpClient using the provided IHttpClientFactory.
        /// The HttpClient is initialized with a request timeout in seconds and an absolute connection uri configured in the social options.
        /// </summary>
        /// <param name="httpClientFactory">Creates configured HttpClients. <see cref="!:https://docs.microsoft.com/en-us/aspnet/core/api/system.net.http.ihttpclientfactory?view=dotnet-plat-ext-3.1"/></param>
        /// <param name="requestFactory">Creates HttpRequestMessages based on method, criteria and model to provide Uri, Body and HttpMethod for the request</param>
        /// <param name="socialOptions">The social options containing timeout and end points</param>
        public HttpRatingStatisticsRepository(IHttpClientFactory httpClientFactory, IRatingStatisticsRequestFactory requestFactory, IOptions<SocialOptions> socialOptions)
        {
            // BaseAddress and Timeout are set right after the named client is created. HttpClient
            // rejects changes to them once it has sent its first request.
            httpClient = httpClientFactory.CreateClient("socialratings");
            // Routes are relative with no leading slash, so they resolve against this address. If
            // the base path does not end in '/', its last segment is replaced rather than
            // extended.
            httpClient.BaseAddress = new Uri(socialOptions.Value.EndPoints.Ratings);
            // TimeOut is read as whole seconds, so 30 gives a 30 second limit. HttpClient throws
            // for zero or negative values, so the setting must be positive.
            httpClient.Timeout = new TimeSpan(0, 0, socialOptions.Value.Settings.TimeOut);
            this.requestFactory = requestFactory;
            this.responseMessageHandler = new RatingStatisticsResponseMessageHandler();
            this.statisticsAdapter = new StatisticsAdapter();
            this.statisticsCriteriaAdapter = new StatisticsCriteriaAdapter();
        }

        /// <inheritdoc/>
        public ResultPage<RatingStatistics> Get(Criteria<RatingStatisticsFilter> criteria)
        {
            // This blocks until the asynchronous call finishes. The async path uses
            // ConfigureAwait(false), so its continuation does not need the caller's
            // synchronization context.
            return GetAsync(criteria).GetAwaiter().GetResult();
        }

        /// <inheritdoc/>
        public async Task<ResultPage<RatingStatistics>> GetAsync(Criteria<RatingStatisticsFilter> criteria)
        {
            //Adapt the criteria into the web format
            GetStatisticsByCriteriaRequest statisticsByCriteriaRequest = statisticsCriteriaAdapter.Adapt(criteria);
            using HttpRequestMessage httpRequestMessage = requestFactory.GetStatisticsByCriteria(statisticsByCriteriaRequest);
            HttpResponseMessage httpResponseMessage;
            try
            {
                // Only exceptions thrown while sending (network failures, and the client timeout
                // surfacing as a cancellation) are wrapped as SocialCommunicationException.
                // Non-success status codes come back as a normal response and are left to the
                // response handler.
                httpResponseMessage = await httpClient.SendAsync(httpRequestMessage).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                throw new SocialCommunicationException(exception);
            }

            // The response is disposed only after the handler's task completes, so the handler
            // must finish reading the content before it returns. Returning an unawaited task here
            // would dispose the content under it.
            using (httpResponseMessage)
            {
                return await responseMessageHandler.HandleGetByCriteria(httpResponseMessage, criteria.PageInfo).ConfigureAwait(false);
            }
        }

        /// <inheritdoc/>
        public ResultPage<Composite<RatingStatistics, TExtension>> Get<TExtension>(CompositeCriteria<RatingStatisticsFilter, TExtension> criteria) where TExtension : class
        {
            // This blocks on the async overload in the same way as the non-generic Get.
            return GetAsync(criteria).GetAwaiter().GetResult();
        }

        /// <inheritdoc/>
        public async Task<ResultPage<Composite<RatingStatistics, TExtension>>> GetAsync<TExtension>(CompositeCriteria<RatingStatisticsFilter, TExtension> criteria) where TExtension : class
        {
            //Adapt the criteria into the web format
            GetStatisticsByCriteriaRequest statisticsByCriteriaRequest = statisticsCriteriaAdapter.Adapt(criteria);
            using HttpRequestMessage httpRequestMessage = requestFactory.GetStatisticsByCriteria(statisticsByCriteriaRequest);
            HttpResponseMessage httpResponseMessage;
            try
            {
                // Transport failures are wrapped the same way as the non-extension query. HTTP
                // error statuses pass through to the handler unchanged.
                httpResponseMessage = await httpClient.SendAsync(httpRequestMessage).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                throw new SocialCommunicationException(exception);
            }

            // Disposal waits for the handler to finish deserializing the page with its extension
            // data.
            using (httpResponseMessage)
            {
                return await responseMessageHandler.HandleGetByCriteria<TExtension>(httpResponseMessage, criteria.PageInfo).ConfigureAwait(false);
            }
        }

        /// <inheritdoc />
        public Composite<RatingStatistics, TExtension> Update<TExtension>(Reference target, TExtension extension) where TExtension : class
        {
            // This blocks on UpdateAsync, and transport errors surface as
            // SocialCommunicationException.
            return UpdateAsync(target, extension).GetAwaiter().GetResult();
        }

        /// <inheritdoc />
        public async Task<Composite<RatingStatistics, TExtension>> UpdateAsync<TExtension>(Reference target, TExtension extension) where TExtension : class
        {
            // Only the extension is adapted into the request body. The target is passed to the
            // request factory to build the route.
            UpdateRatingStatisticsRequest request = statisticsAdapter.Adapt(extension);
            using HttpRequestMessage httpRequestMessage = requestFactory.Update(target, request);
            HttpResponseMessage httpResponseMessage;
            try
            {
                // Sending the update follows the same rule: exceptions from the transport become
                // SocialCommunicationException, and status codes go to HandleUpdate.
                httpResponseMessage = await httpClient.SendAsync(httpRequestMessage).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                throw new SocialCommunicationException(exception);
            }

            using (httpResponseMessage)
            {
                return await responseMessageHandler.HandleUpdate<TExtension>(httpResponseMessage).ConfigureAwait(false);
            }
        }
    }

    #region Interfaces and classes

    /// <summary>
    /// The AddRouteFormatter provides a Build method returning an Uri string.
    /// Given existing logic this configured a post method, no extra work has been done.
    /// </summary>
    public class AddRouteFormatter : RouteFormatter
    {
        /// <inheritdoc />
        public override string Build()
        {
            // Add posts to the collection route itself, so no id or query is appended.
            return "api/ratings";
        }
    }

    /// <summary>
    /// The GetByCriteriaRouteFormatter provides RouteFormatter and CriteriaRouteFormatter implementations including criteria functionality.
    /// </summary>
    public class GetByCriteriaRouteFormatter : CriteriaRouteFormatter
    {
        /// <summary>
        /// The WithTargets function provides the mean to filter all ratings by a list of targets formatted as string uris.
        /// </summary>
        /// <param name="targets">The targets list</param>
        /// <returns>GetByCriteriaBuilder</returns>
        public GetByCriteriaRouteFormatter WithTargets(System.Collections.Generic.List<string> targets)
        {
            // A null or empty list adds nothing, which leaves the query unfiltered by target.
            if (HasValidTargets(targets))
            {
                for (int i = 0; i < targets.Count; i++)
                {
                    // Each target gets an indexed key, so ["a","b"] becomes
                    // targets[0]=a&targets[1]=b before URL encoding. A second call overwrites keys
                    // by index, and higher indices left from a longer earlier list remain.
                    queryString[$"targets[{i}]"] = targets[i];
                }
            }

            return this;
        }

        /// <summary>
        /// The WithRater function provides the mean to filter all ratings by a given rater formatted as a string.
        /// </summary>
        /// <param name="rater">The rater user</param>
        /// <returns>GetByCriteriaBuilder</returns>
        public GetByCriteriaRouteFormatter WithRater(string rater)
        {
            // A null, empty or whitespace rater is left out rather than sent as an empty filter.
            if (!string.IsNullOrWhiteSpace(rater))
            {
                queryString["rater"] = rater;
            }

            return this;
        }

        /// <inheritdoc />
        public override string Build()
        {
            string route = "api/ratings";
            // With no query parameters the route stays bare, with no trailing '?'.
            // QueryString.Create URL-encodes both names and values.
            if (queryString.Count > 0)
            {
                route += Microsoft.AspNetCore.Http.QueryString.Create(queryString).ToString();
            }

            return route;
        }

        private bool HasValidTargets(System.Collections.Generic.List<string> targets)
        {
            // Both null and an empty list count as no targets.
            return targets != null && targets.Count() > 0;
        }
    }

    /// <summary>
    /// The GetByIdRouteFormatter provides RouteFormatter and CriteriaRouteFormatter implementations including id route parameter functionality.
    /// </summary>
    public class GetByIdRouteFormatter : CriteriaRouteFormatter
    {
        private readonly string id;

        /// <summary>
        /// GetByIdRouteFormatter constructor
        /// </summary>
        /// <param name="id">The id to search for.</param>
        public GetByIdRouteFormatter(string id)
        {
            this.id = id;
        }

        /// <inheritdoc />
        public override string Build()
        {
            // The id is inserted into the path as given, and any criteria parameters follow as a
            // query string.
            string route = $"api/ratings/{this.id}";
            if (queryString.Count > 0)
            {
                route += Microsoft.AspNetCore.Http.QueryString.Create(queryString).ToString();
            }

            return route;
        }
    }

    /// <summary>
    /// The GetStatisticsByCriteriaRouteFormatter provides RouteFormatter and CriteriaRouteFormatter implementations including criteria functionality.
    /// </summary>
    public class GetStatisticsByCriteriaRouteFormatter : CriteriaRouteFormatter
    {
        /// <summary>
        /// The WithTargets function provides the mean to filter all rating statistics by a list of targets formatted as string uris.
        /// </summary>
        /// <param name="targets">The targets list</param>
        /// <returns>GetByCriteriaBuilder</returns>
        public GetStatisticsByCriteriaRouteFormatter WithTargets(System.Collections.Generic.List<string> targets)
        {
            // A null or empty list leaves the statistics query unfiltered by target.
            if (HasValidTargets(targets))
            {
                for (int i = 0; i < targets.Count; i++)
                {
                    // Keys follow the same indexed targets[i] form as the ratings query, but are
                    // sent to the statistics route.
                    queryString[$"targets[{i}]"] = targets[i];
                }
            }

            return this;
        }

        /// <inheritdoc />
        public override string Build()
        {
            string route = "api/ratingstatistics";
            // The query string is appended only when at least one parameter was added.
            if (queryString.Count > 0)
            {
                route += Microsoft.AspNetCore.Http.QueryString.Create(queryString).ToString();
            }

            return route;
        }

        private bool HasValidTargets(System.Collections.Generic.List<string> targets)
        {
            return targets != null && targets.Count() > 0;
        }
    }

    /// <summary>
    /// The RemoveRouteFormatter provides a Build method returning an Uri string.
    /// Given existing logic this configured a delete method.
    /// </summary>
    public class RemoveRouteFormatter : RouteFormatter 
    {
        private readonly string id;

        /// <summary>
        /// RemoveRouteFormatter constructor
        /// </summary>
        /// <param name="id">The id to delete.</param>
        public RemoveRouteFormatter(string id)
        {
            this.id = id;
        }

        /// <inheritdoc />
        public override string Build()
        {
            // The route is the same as for update and get by id, so only the HTTP method chosen
            // elsewhere distinguishes a removal.
            return $"api/ratings/{id}";
        }
    }

    /// <summary>
    /// The UpdateRouteFormatter provides a Build method returning an Uri string.
    /// Given existing logic this configured a put method.
    /// </summary>
    public class UpdateRouteFormatter : RouteFormatter
    {
        private readonly string id;

        /// <summary>
        /// UpdateRouteFormatter constructor
        /// </summary>
        /// <param name="id">The id to update.</param>
        public UpdateRouteFormatter(string id)
        {
            this.id = id;
        }

        /// <inheritdoc />
        public override string Build()
        {
            // The route is identical to RemoveRouteFormatter, so the request method decides the
            // operation.
            return $"api/ratings/{id}";
        }
    }

    /// <summary>
    /// The UpdateStatisticsRouteFormatter provides a Build method returning an Uri string.
    /// Given existing logic this configured a put method.
    /// </summary>
    public class UpdateStatisticsRouteFormatter : RouteFormatter
    {
        private readonly string target;

        /// <summary>
        /// UpdateStatisticsRouteFormatter constructor
        /// </summary>
        /// <param name="target">The target to update.</param>
        public UpdateStatisticsRouteFormatter(string target)
        {
            this.target = target;
        }

        /// <inheritdoc />
        public override string Build()
        {
            // The target string is placed directly as the last path segment of the statistics
            // route.
            return $"api/ratingstatistics/{target}";
        }
    }

    /// <summary>
    /// Define all route formats known.
    /// </summary>
    public static class RouteFormat
    {
        /// <summary>
        /// Defines the route to ratings include add, remove, update, get by id and get by criteria.
        /// </summary>
        public const string Ratings = "api/ratings";

        /// <summary>
        /// Defines the route to rating statistics include update, get by target and get by criteria.
        /// </summary>
        public const string RatingStatistics = "api/ratingstatistics";
    }
    #endregion
}
