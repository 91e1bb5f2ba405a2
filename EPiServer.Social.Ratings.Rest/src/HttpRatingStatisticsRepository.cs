/*
 * Implements the statistics repository by calling the rating API over HTTP. Each operation adapts
 * its input into a contract request and asks the request factory for an HttpRequestMessage. It
 * sends that message on the single HttpClient made at construction and hands the response to a
 * RatingStatisticsResponseMessageHandler, which converts it or throws. The synchronous Get and
 * Update block on their async counterparts. Failures while sending are wrapped in
 * SocialCommunicationException, exceptions raised by the response handler pass through unchanged,
 * and request and response are disposed on every path.
 */
namespace EPiServer.Social.Ratings.Rest
{
  using EPiServer.Social.Common;
  using EPiServer.Social.Common.Rest;
  using System;
  using EPiServer.Social.Ratings.Core;
  using System.Net.Http;
  using System.Threading.Tasks;
  using EPiServer.Social.Ratings.Rest.Contracts;

  /// <summary>
  /// Implementation of IRatingStatisticsRepository utilizing the rating api.
  /// </summary>
  public class HttpRatingStatisticsRepository : IRatingStatisticsRepository
  {
    private StatisticsAdapter statisticsAdapter;
    private IRatingStatisticsRequestFactory requestFactory;
    private HttpClient httpClient;
    private RatingStatisticsResponseMessageHandler responseMessageHandler;
    private StatisticsCriteriaAdapter statisticsCriteriaAdapter;

    /// <summary>
    /// Creates a new HttpRatingStatisticsRepository instance.
    /// </summary>
    /// <param name="httpClientFactory">Instance providing http client for invoking the api.</param>
    /// <param name="requestFactory">Instance providing the request factory for constructing api requests.</param>
    public HttpRatingStatisticsRepository(IHttpClientFactory httpClientFactory, IRatingStatisticsRequestFactory requestFactory)
    {
      // One client is created per repository instance and reused for every request that this
      // instance sends.
      this.httpClient = httpClientFactory.Create();
      this.requestFactory = requestFactory;
      // The handler and both adapters are built here rather than injected, so only the client
      // factory and the request factory come from the caller.
      this.responseMessageHandler = new RatingStatisticsResponseMessageHandler();
      this.statisticsAdapter = new StatisticsAdapter();
      this.statisticsCriteriaAdapter = new StatisticsCriteriaAdapter();
    }
    
    /// <summary>
    /// Gets rating statistics for the specified criteria.
    /// </summary>
    /// <param name="criteria">Result filter for determining which statistics to fetch.</param>
    /// <returns>The statistics matching the given criteria.</returns>
    public ResultPage<RatingStatistics> Get(Criteria<RatingStatisticsFilter> criteria)
    {
      // Blocks until the async call finishes, and GetAwaiter().GetResult() rethrows the original
      // exception instead of wrapping it in an AggregateException.
      return this.GetAsync(criteria).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Async method to get rating statistics for the specified criteria.
    /// </summary>
    /// <param name="criteria">Result filter for determining which statistics to fetch.</param>
    /// <returns>The statistics matching the given criteria.</returns>
    public async Task<ResultPage<RatingStatistics>> GetAsync(Criteria<RatingStatisticsFilter> criteria)
    {
      // The criteria become a GetStatisticsByCriteriaRequest whose fields the factory then places
      // in the route.
      GetStatisticsByCriteriaRequest ratingStatisticsRequest = this.statisticsCriteriaAdapter.Adapt(criteria);
      HttpRequestMessage request = this.requestFactory.GetStatisticsByCriteria(ratingStatisticsRequest);
      HttpResponseMessage response = null;
      try
      {
        // Only SendAsync sits in this inner try, so connection failures, timeouts or cancellation
        // surface as SocialCommunicationException, while exceptions from the response handler
        // below are not wrapped.
        try
        {
          // ConfigureAwait(false) lets the continuation run without the caller's synchronization
          // context, which matters because the synchronous wrappers block on this task.
          response = await this.httpClient.SendAsync(request).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
          throw new SocialCommunicationException(ex);
        }

        // The handler is awaited before the finally block runs, so the body is fully read before
        // the response is disposed, and the criteria's PageInfo is passed so the page can be
        // built.
        return await this.responseMessageHandler.HandleGetByCriteria(response, criteria.PageInfo).ConfigureAwait(false);
      }
      finally
      {
        request.Dispose();
        // response stays null when SendAsync threw, and in that case only the request is disposed.
        if (response != null)
        {
          response.Dispose();
        }
      }
    }

        /// <summary>
        /// Gets rating statistics for the specified criteria.
        /// </summary>
        /// <param name="criteria">Result filter for determining which statistics to fetch.</param>
        /// <typeparam name="TExtension">Type of custom entity provided in the criteria.</typeparam>
        /// <returns>The statistics matching the given criteria.</returns>
        public ResultPage<Composite<RatingStatistics, TExtension>> Get<TExtension>(CompositeCriteria<RatingStatisticsFilter, TExtension> criteria) where TExtension : class
        {
            // Uses the same blocking pattern as the non-generic Get, with the same exception
            // behaviour.
            return this.GetAsync<TExtension>(criteria).GetAwaiter().GetResult();
        }
        /// <summary>
        /// Async method to get rating statistics for the specified criteria.
        /// </summary>
        /// <param name="criteria">Result filter for determining which statistics to fetch.</param>
        /// <typeparam name="TExtension">Type of custom entity provided in the criteria.</typeparam>
        /// <returns>The statistics matching the given criteria.</returns>
        public async Task<ResultPage<Composite<RatingStatistics, TExtension>>> GetAsync<TExtension>(CompositeCriteria<RatingStatisticsFilter, TExtension> criteria) where TExtension : class
        {
            // Invoke service
            GetStatisticsByCriteriaRequest ratingStatisticsRequest = this.statisticsCriteriaAdapter.Adapt<TExtension>(criteria);
            // From here on the flow matches the non-generic GetAsync, including the disposal of
            // request and response.
            HttpRequestMessage request = this.requestFactory.GetStatisticsByCriteria(ratingStatisticsRequest);
            HttpResponseMessage response = null;
            try
            {
                try
                {
                    response = await this.httpClient.SendAsync(request).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw new SocialCommunicationException(ex);
                }

                // The handler builds each page item as a Composite carrying TExtension data.
                return await this.responseMessageHandler.HandleGetByCriteria<TExtension>(response, criteria.PageInfo).ConfigureAwait(false);
            }
            finally
            {
                request.Dispose();
                if (response != null)
                {
                    response.Dispose();
                }
            }
        }

        /// <summary>
        /// Update the Statistics Extension.
        /// </summary>
        public Composite<RatingStatistics, TExtension> Update<TExtension>(Reference target, TExtension extension) where TExtension : class
        {
            // Blocks on UpdateAsync in the same way as the Get wrappers.
            return this.UpdateAsync<TExtension>(target, extension).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Async method to update the given Statistics Extension.
        /// </summary>
        public async Task<Composite<RatingStatistics, TExtension>> UpdateAsync<TExtension>(Reference target, TExtension extension) where TExtension : class
        {
            // Only the extension is put into the request body, and the target reference is given
            // separately to the factory to form the route.
            UpdateRatingStatisticsRequest ratingStatisticsRequest = this.statisticsAdapter.Adapt<TExtension>(extension);
            HttpRequestMessage request = this.requestFactory.Update(target, ratingStatisticsRequest);
            HttpResponseMessage response = null;
            try
            {
                try
                {
                    response = await this.httpClient.SendAsync(request).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw new SocialCommunicationException(ex);
                }

                // The response is read as a Composite of the updated statistics and the extension
                // type, or turned into an exception by the handler.
                return await this.responseMessageHandler.HandleUpdate<TExtension>(response).ConfigureAwait(false);
            }
            finally
            {
                request.Dispose();
                if (response != null)
                {
                    response.Dispose();
                }
            }
        }
    }
}
