/*
 * Sends rating operations to a remote service over HTTP. Each public method turns its arguments
 * into a contract request with an adapter, has the request factory build an HttpRequestMessage,
 * and sends it through the one HttpClient created at construction. A message handler then turns
 * the response into the result. Synchronous methods block on their async counterparts. Methods
 * taking TExtension either attach custom data to the request or ask for it by type name.
 * Exceptions thrown while sending become SocialCommunicationException, and reading the status and
 * body is left to the handlers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using System.IO;

using EPiServer.Social.Common;
using EPiServer.Social.Common.Rest;

using EPiServer.Social.Ratings.Rest.Contracts;
using EPiServer.Social.Ratings.Core;

#pragma warning disable 618 // Ignore obsolete/deprecation warnings for the time being.

namespace EPiServer.Social.Ratings.Rest
{
    /// <summary>
    /// Defines a Http based repository for rating entries.
    /// </summary>
    public class HttpRatingRepository : IRatingRepository
    {
        // Adapters
        private RatingAdapter                   ratingAdapter;
        private StatisticsAdapter               statisticsAdapter;
        /// <summary>
        /// Turns filter criteria into GetByCriteriaRequest contracts, including the extension
        /// filter for the generic query.
        /// </summary>
        private RatingCriteriaAdapter           ratingCriteriaAdapter;
        private StatisticsCriteriaAdapter       statisticsCriteriaAdapter;
        /// <summary>
        /// Puts extension data into a request's Extension property, or yields the extension type
        /// name used when fetching a composite.
        /// </summary>
        private ExtensionRequestAdapter         extensionRequestAdapter;

        // Rest api message handlers
        private IRatingRequestFactory               requestFactory;
        /// <summary>
        /// Converts responses into ratings, composites and result pages; the statistics handler
        /// below does the same for the obsolete statistics query.
        /// </summary>
        private RatingResponseMessageHandler        ratingResponseMessageHandler;
        private RatingStatisticsResponseMessageHandler
                                                    statisticsResponseMessageHandler;

        // Http client management 
        private IHttpClientFactory                  httpClientFactory;
        /// <summary>
        /// Created once by the factory in the constructor and shared by every request this
        /// repository sends.
        /// </summary>
        private HttpClient                          httpClient;

        /// <summary>
        /// The client factory must not be null, because its Create runs right away and a null
        /// factory fails here. The request factory is stored as given and is only used once an
        /// operation runs.
        /// </summary>
        public HttpRatingRepository(IHttpClientFactory httpClientFactory, IRatingRequestFactory requestFactory) 
        {
            this.httpClientFactory = httpClientFactory;
            this.httpClient = this.httpClientFactory.Create();

            this.ratingAdapter = new RatingAdapter();
            this.requestFactory = requestFactory;
            this.ratingResponseMessageHandler = new RatingResponseMessageHandler();
            this.statisticsResponseMessageHandler = new RatingStatisticsResponseMessageHandler();
            this.extensionRequestAdapter = new ExtensionRequestAdapter();
            this.ratingCriteriaAdapter = new RatingCriteriaAdapter();
            this.statisticsAdapter = new StatisticsAdapter();
            this.statisticsCriteriaAdapter = new StatisticsCriteriaAdapter();
        }

        #region IRatingRepository Implementation.
        
        public Rating Add(Rating ratingToAdd)
        {
            // GetAwaiter().GetResult() blocks until the call finishes and rethrows the original
            // exception, such as SocialCommunicationException, rather than wrapping it in
            // AggregateException.
            return this.AddAsync(ratingToAdd).GetAwaiter().GetResult();
        }

        public async Task<Rating> AddAsync(Rating ratingToAdd)
        {
            AddRequest request = ratingAdapter.Adapt(ratingToAdd);
            // The request and response are disposed only after the handler's await completes, so
            // the handler can still read the response body. ConfigureAwait(false) lets the
            // blocking wrappers wait without needing the caller's context to resume.
            using (var httpRequest = requestFactory.Add(request))
            using (var httpResponse = await GetHttpResponseMessage(httpRequest).ConfigureAwait(false))
            {
                return await ratingResponseMessageHandler.HandleAdd(httpResponse).ConfigureAwait(false);
            }
        }

        public Composite<Rating, TExtension> Add<TExtension>(Rating ratingToAdd, TExtension extension) where TExtension : class
        {
            return this.AddAsync<TExtension>(ratingToAdd, extension).GetAwaiter().GetResult();
        }

        public async Task<Composite<Rating, TExtension>> AddAsync<TExtension>(Rating rating, TExtension extension) where TExtension : class
        {
            AddRequest request = ratingAdapter.Adapt(rating);
            // The extension is adapted after the base rating so both travel in the same add
            // request; the handler then reads them back as one Composite.
            request.Extension = extensionRequestAdapter.AdaptToExtensionRequest<TExtension>(extension);
            using (var httpRequest = requestFactory.Add(request))
            using (var httpResponse = await GetHttpResponseMessage(httpRequest).ConfigureAwait(false))
            {
                return await ratingResponseMessageHandler.HandleAdd<TExtension>(httpResponse).ConfigureAwait(false);
            }
        }

        public Rating Update(RatingId id, RatingValue currentValue, RatingValue newValue)
        {
            return this.UpdateAsync(id, currentValue, newValue).GetAwaiter().GetResult();
        }

        public async Task<Rating> UpdateAsync(RatingId id, RatingValue currentValue, RatingValue newValue)
        {
            // Both the value the caller believes is current and the new value are sent, so the
            // service receives them together; the id goes into the request as its string form.
            UpdateRequest request = ratingAdapter.Adapt(currentValue, newValue);
            using (var httpRequest = requestFactory.Update(id.ToString(), request))
            using (var httpResponse = await GetHttpResponseMessage(httpRequest).ConfigureAwait(false))
            {
                return await ratingResponseMessageHandler.HandleUpdate(httpResponse).ConfigureAwait(false);
            }
        }

        public Composite<Rating, TExtension> Update<TExtension>(RatingId id, RatingValue currentValue, RatingValue newValue, TExtension extension) where TExtension : class 
        {
            return this.UpdateAsync<TExtension>(id, currentValue, newValue, extension).GetAwaiter().GetResult();
        }

        public async Task<Composite<Rating, TExtension>> UpdateAsync<TExtension>(RatingId id, RatingValue currentValue, RatingValue newValue, TExtension extension) where TExtension : class
        {
            UpdateRequest request = ratingAdapter.Adapt(currentValue, newValue);
            request.Extension = extensionRequestAdapter.AdaptToExtensionRequest<TExtension>(extension);

            using (var httpRequest = requestFactory.Update(id.ToString(), request))
            using (var httpResponse = await GetHttpResponseMessage(httpRequest).ConfigureAwait(false))
            {
                return await ratingResponseMessageHandler.HandleUpdate<TExtension>(httpResponse).ConfigureAwait(false);
            }
        }

        public Rating Get(RatingId id)
        {
            return this.GetAsync(id).GetAwaiter().GetResult();
        }

        public async Task<Rating> GetAsync(RatingId id)
        {
            // A null extension type asks for the plain rating; the generic overload below passes a
            // type name instead.
            using (var httpRequest = requestFactory.Get(id.ToString(), null))
            using (var httpResponse = await GetHttpResponseMessage(httpRequest).ConfigureAwait(false))
            {
                return await ratingResponseMessageHandler.HandleGetById(httpResponse).ConfigureAwait(false);
            }
        }

        public Composite<Rating, TExtension> Get<TExtension>(RatingId id) where TExtension : class
        {
            return this.GetAsync<TExtension>(id).GetAwaiter().GetResult();
        }

        public async Task<Composite<Rating, TExtension>> GetAsync<TExtension>(RatingId id) where TExtension : class
        {
            // The type name tells the service which stored extension to return alongside the
            // rating.
            string extensionType = extensionRequestAdapter.AdaptToExtensionType<TExtension>();
            using (var httpRequest = requestFactory.Get(id.ToString(), extensionType))
            using (var httpResponse = await GetHttpResponseMessage(httpRequest).ConfigureAwait(false))
            {
                return await ratingResponseMessageHandler.HandleGetById<TExtension>(httpResponse).ConfigureAwait(false);
            }
        }

        public void Remove(RatingId id)
        {
            this.RemoveAsync(id).GetAwaiter().GetResult();
            return;
        }

        public async Task RemoveAsync(RatingId id)
        {
            using (var httpRequest = requestFactory.Remove(id.ToString()))
            using (var httpResponse = await GetHttpResponseMessage(httpRequest).ConfigureAwait(false))
            {
                // Remove yields no value; the handler is awaited so that any failure it reports
                // reaches the caller.
                await ratingResponseMessageHandler.HandleRemove(httpResponse);
            }
        }

        public ResultPage<Rating> Get(Criteria<RatingFilter> criteria)
        {
            return this.GetAsync(criteria).GetAwaiter().GetResult();
        }
        
        public async Task<ResultPage<Rating>> GetAsync(Criteria<RatingFilter> criteria)
        {
            GetByCriteriaRequest request = ratingCriteriaAdapter.Adapt(criteria);

            using (var httpRequest = requestFactory.GetByCriteria(request))
            using (var httpResponse = await GetHttpResponseMessage(httpRequest).ConfigureAwait(false))
            {
                // The criteria's PageInfo is passed along so the handler can build the result page
                // with the paging the caller asked for.
                return await ratingResponseMessageHandler.HandleGetByCriteria(httpResponse, criteria.PageInfo).ConfigureAwait(false);
            }
        }

        public ResultPage<Composite<Rating, TExtension>> Get<TExtension>(CompositeCriteria<RatingFilter, TExtension> criteria) where TExtension : class 
        {
            return this.GetAsync<TExtension>(criteria).GetAwaiter().GetResult();
        }

        public async Task<ResultPage<Composite<Rating, TExtension>>> GetAsync<TExtension>(CompositeCriteria<RatingFilter, TExtension> criteria) where TExtension : class
        {
            // The generic adapter also carries the extension part of the criteria, so the handler
            // can return composites.
            GetByCriteriaRequest request = ratingCriteriaAdapter.Adapt<TExtension>(criteria);

            using (var httpRequest = requestFactory.GetByCriteria(request))
            using (var httpResponse = await GetHttpResponseMessage(httpRequest).ConfigureAwait(false))
            {
                return await ratingResponseMessageHandler.HandleGetByCriteria<TExtension>(httpResponse, criteria.PageInfo).ConfigureAwait(false);
            }
        }
        #endregion

        #region IRatingStatisticsRepository Implementation

        [Obsolete("This API is deprecated. Please use: HttpRatingStatisticsRepository:Get(Criteria<RatingStatisticsFilter> criteria)")]
        public ResultPage<RatingStatistics> Get(Criteria<RatingStatisticsFilter> criteria)
        {
            return this.GetAsync(criteria).GetAwaiter().GetResult();
        }

        [Obsolete("This API is deprecated. Please use: HttpRatingStatisticsRepository:GetAsync(Criteria<RatingStatisticsFilter> criteria)")]
        public async Task<ResultPage<RatingStatistics>> GetAsync(Criteria<RatingStatisticsFilter> criteria)
        {
            GetStatisticsByCriteriaRequest request = statisticsCriteriaAdapter.Adapt(criteria);

            // Uses the statistics request and the separate statistics handler rather than the
            // rating ones.
            using (var httpRequest = requestFactory.GetStatisticsByCriteria(request))
            using (var httpResponse = await GetHttpResponseMessage(httpRequest).ConfigureAwait(false))
            {
                return await statisticsResponseMessageHandler.HandleGetByCriteria(httpResponse, criteria.PageInfo).ConfigureAwait(false);
            }
        }

        #endregion

        #region Private Methods

        private async Task<HttpResponseMessage> GetHttpResponseMessage(HttpRequestMessage httpRequest)
        {
            try
            {
                // SendAsync does not throw for error status codes, so only transport failures,
                // timeouts and cancellations reach the catch. Each of these is wrapped, with the
                // original passed to SocialCommunicationException.
                return await httpClient.SendAsync(httpRequest).ConfigureAwait(false);
            } 
            catch (Exception ex)
            {
                throw new SocialCommunicationException(ex);
            }
        }
        #endregion
    }
}
