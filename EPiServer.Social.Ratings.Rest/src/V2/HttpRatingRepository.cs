using EPiServer.Social.Common;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using EPiServer.Social.Common.Rest;
using EPiServer.Social.Ratings.Rest.Contracts;
using Microsoft.Extensions.Options;
using EPiServer.Social.Ratings.Core;
using EPiServer.Social.Common.Rest.Configuration;

namespace EPiServer.Social.Ratings.Rest.V2
{
	/// <summary>
	/// Each call sends exactly one request and disposes both the request and the response before
	/// returning. Transport failures are wrapped in SocialCommunicationException, and failure
	/// statuses are turned into errors by the response handlers.
	/// </summary>
	public class HttpRatingRepository : IRatingRepository
	{
		private readonly RatingAdapter ratingAdapter;
		private readonly StatisticsAdapter statisticsAdapter;
		private readonly IRatingRequestFactory requestFactory;
		private readonly HttpClient httpClient;
		private readonly RatingResponseMessageHandler ratingResponseMessageHandler;
		private readonly RatingStatisticsResponseMessageHandler statisticsResponseMessageHandler;
		private readonly ExtensionRequestAdapter extensionRequestAdapter;
		private readonly RatingCriteriaAdapter ratingCriteriaAdapter;
		private readonly StatisticsCriteriaAdapter statisticsCriteriaAdapter;

		/// <summary>
		/// Constructs the object needed for interacting with ratings.
		/// </summary>
		/// <param name="httpClientFactory">The http client factory which provides http clients</param>
		/// <param name="requestFactory">The factory to create http request messages.</param>
		/// <param name="socialOptions">The social options.</param>
		public HttpRatingRepository(IHttpClientFactory httpClientFactory, IRatingRequestFactory requestFactory, IOptions<SocialOptions> socialOptions)
		{
			// The client comes from the factory by name, so handlers registered for
			// "socialratings" apply. Base address and timeout are then set on this instance from
			// the options.
			this.httpClient = httpClientFactory.CreateClient("socialratings");
			this.httpClient.BaseAddress = new Uri(socialOptions.Value.EndPoints.Ratings);
			// TimeOut is read as a whole number of seconds; for example, 30 gives a 30 second
			// limit per request.
			this.httpClient.Timeout = new TimeSpan(0, 0, socialOptions.Value.Settings.TimeOut);
			this.ratingAdapter = new RatingAdapter();
			this.requestFactory = requestFactory;
			this.ratingResponseMessageHandler = new RatingResponseMessageHandler();
			this.statisticsResponseMessageHandler = new RatingStatisticsResponseMessageHandler();
			this.extensionRequestAdapter = new ExtensionRequestAdapter();
			this.ratingCriteriaAdapter = new RatingCriteriaAdapter();
			this.statisticsAdapter = new StatisticsAdapter();
			this.statisticsCriteriaAdapter = new StatisticsCriteriaAdapter();
		}

		/// <summary>
		/// Adds a rating.
		/// </summary>
		/// <param name="ratingToAdd">The rating to add.</param>
		/// <returns>The rating that was added.</returns>
		public Rating Add(Rating ratingToAdd)
		{
			// The synchronous wrappers block on the async version. GetResult rethrows the original
			// exception rather than an AggregateException.
			return AddAsync(ratingToAdd).GetAwaiter().GetResult();
		}
		
		/// <summary>
		/// Adds a rating asynchronously.
		/// </summary>
		/// <param name="ratingToAdd">The rating to add.</param>
		/// <returns>The task that will result in a Rating.</returns>
		public async Task<Rating> AddAsync(Rating ratingToAdd)
		{
			var request = this.ratingAdapter.Adapt(ratingToAdd);
			var httpRequestMessage = this.requestFactory.Add(request);
			HttpResponseMessage httpResponseMessage = null;
			Rating returnedRating = null;
			try
			{
				// The inner try wraps only the send, so errors thrown while handling the response
				// reach the caller as they are and are not wrapped as communication failures.
				try
				{
					httpResponseMessage = await httpClient.SendAsync(httpRequestMessage).ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					// Any exception from SendAsync, including a timeout, is reported as a
					// communication failure with the original kept as the inner exception.
					throw new SocialCommunicationException(ex);
				}
				// The rating is fully read before the finally block disposes the response, so the
				// body must be consumed inside the try.
				returnedRating = await this.ratingResponseMessageHandler.HandleAdd(httpResponseMessage).ConfigureAwait(false);
			}
			finally
			{
				// This runs on every path. The response stays null when the send throws, so it is
				// disposed only if one was received.
				httpRequestMessage.Dispose();
				if (httpResponseMessage != null)
				{
					httpResponseMessage.Dispose();
				}
			}

			return returnedRating;
		}

		/// <summary>
		/// Adds a rating with extension.
		/// </summary>
		/// <typeparam name="TExtension">The type of extension data to be added.</typeparam>
		/// <param name="ratingToAdd">The rating to add.</param>
		/// <param name="extension">The extension to the rating.</param>
		/// <returns>The rating that was added.</returns>
		public Composite<Rating, TExtension> Add<TExtension>(Rating ratingToAdd, TExtension extension) where TExtension : class
		{
			return AddAsync(ratingToAdd, extension).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Adds a rating with extension asynchronously.
		/// </summary>
		/// <typeparam name="TExtension">The type of extension to be added.</typeparam>
		/// <param name="rating">The rating to add.</param>
		/// <param name="extension">The extension data to be added.</param>
		/// <returns>The task that will result in a rating and extension data.</returns>
		public async Task<Composite<Rating, TExtension>> AddAsync<TExtension>(Rating rating, TExtension extension) where TExtension : class
		{
			var request = this.ratingAdapter.Adapt(rating);
			// The extension is attached to the same request body, so the rating and its custom
			// data are sent in one call.
			request.Extension = this.extensionRequestAdapter.AdaptToExtensionRequest<TExtension>(extension);
			var httpRequestMessage = this.requestFactory.Add(request);

			HttpResponseMessage httpResponseMessage = null;
			Composite<Rating, TExtension> returnedComposite = null;
			try
			{
				try
				{
					httpResponseMessage = await httpClient.SendAsync(httpRequestMessage).ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					throw new SocialCommunicationException(ex);
				}

				returnedComposite = await this.ratingResponseMessageHandler.HandleAdd<TExtension>(httpResponseMessage).ConfigureAwait(false);
			}
			finally
			{
				httpRequestMessage.Dispose();
				if (httpResponseMessage != null)
				{
					httpResponseMessage.Dispose();
				}
			}

			return returnedComposite;
		}

		/// <summary>
		/// Updates a rating.
		/// </summary>
		/// <param name="id">The id of the rating to update.</param>
		/// <param name="currentValue">The current value of the rating.</param>
		/// <param name="newValue">The new value to the rating.</param>
		/// <returns>The updated rating.</returns>
		public Rating Update(RatingId id, RatingValue currentValue, RatingValue newValue)
		{
			return UpdateAsync(id, currentValue, newValue).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Updates a rating asynchronously.
		/// </summary>
		/// <param name="id">The id of the rating to update.</param>
		/// <param name="currentValue">The current value of the rating.</param>
		/// <param name="newValue">The new value to the rating.</param>
		/// <returns>The task that resolves in the updated rating.</returns>
		public async Task<Rating> UpdateAsync(RatingId id, RatingValue currentValue, RatingValue newValue)
		{
			var request = this.ratingAdapter.Adapt(currentValue, newValue);
			// The id travels as a string, presumably as part of the address; the current and new
			// values go in the body.
			var httpRequestMessage = this.requestFactory.Update(id.ToString(), request);

			HttpResponseMessage httpResponseMessage = null;
			Rating returnedRating = null;
			try
			{
				try
				{
					httpResponseMessage = await httpClient.SendAsync(httpRequestMessage).ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					throw new SocialCommunicationException(ex);
				}
				returnedRating = await this.ratingResponseMessageHandler.HandleUpdate(httpResponseMessage).ConfigureAwait(false);
			}
			finally
			{
				httpRequestMessage.Dispose();
				if (httpResponseMessage != null)
				{
					httpResponseMessage.Dispose();
				}
			}

			return returnedRating;
		}

		/// <summary>
		/// Updates a rating.
		/// </summary>
		/// <typeparam name="TExtension">The type of extension to be updated.</typeparam>
		/// <param name="id">The id of the rating to update.</param>
		/// <param name="currentValue">The current value of the rating.</param>
		/// <param name="newValue">The new value to the rating.</param>
		/// <param name="extension">The extension to the rating.</param>
		/// <returns>The updated rating and extension.</returns>
		public Composite<Rating, TExtension> Update<TExtension>(RatingId id, RatingValue currentValue, RatingValue newValue, TExtension extension)
			where TExtension : class
		{
			return UpdateAsync(id, currentValue, newValue, extension).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Updates a rating with extension asynchronously.
		/// </summary>
		/// <typeparam name="TExtension">The type of extension to be updated.</typeparam>
		/// <param name="id">The id of the rating to update.</param>
		/// <param name="currentValue">The current value of the rating.</param>
		/// <param name="newValue">The new value to the rating.</param>
		/// <param name="extension">The extension data for the rating.</param>
		/// <returns>The task that resolves in the updated rating and extension data.</returns>
		public async Task<Composite<Rating, TExtension>> UpdateAsync<TExtension>(RatingId id, RatingValue currentValue, RatingValue newValue, TExtension extension)
			where TExtension : class
		{
			var request = this.ratingAdapter.Adapt(currentValue, newValue);
			request.Extension = this.extensionRequestAdapter.AdaptToExtensionRequest<TExtension>(extension);
			var httpRequestMessage = this.requestFactory.Update(id.ToString(), request);

			HttpResponseMessage httpResponseMessage = null;
			Composite<Rating, TExtension> returnedComposite = null;
			try
			{
				try
				{
					httpResponseMessage = await httpClient.SendAsync(httpRequestMessage).ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					throw new SocialCommunicationException(ex);
				}

				returnedComposite = await this.ratingResponseMessageHandler.HandleUpdate<TExtension>(httpResponseMessage).ConfigureAwait(false);
			}
			finally
			{
				httpRequestMessage.Dispose();
				if (httpResponseMessage != null)
				{
					httpResponseMessage.Dispose();
				}
			}

			return returnedComposite;
		}

		/// <summary>
		/// Gets a rating by its id.
		/// </summary>
		/// <param name="id">The id of the rating to find.</param>
		/// <returns>The found rating.</returns>
		public Rating Get(RatingId id)
		{
			return GetAsync(id).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Gets a rating by its id asynchronously.
		/// </summary>
		/// <param name="id">The id of the rating to find.</param>
		/// <returns>The task that resolves in the found rating.</returns>
		public async Task<Rating> GetAsync(RatingId id)
		{
			// A null extension type asks for the plain rating without custom data.
			var httpRequestMessage = this.requestFactory.Get(id.ToString(), null);
			HttpResponseMessage httpResponseMessage = null;
			Rating returnedRating = null;
			try
			{
				try
				{
					httpResponseMessage = await httpClient.SendAsync(httpRequestMessage).ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					throw new SocialCommunicationException(ex);
				}

				returnedRating = await this.ratingResponseMessageHandler.HandleGetById(httpResponseMessage).ConfigureAwait(false);
			}
			finally
			{
				httpRequestMessage.Dispose();
				if (httpResponseMessage != null)
				{
					httpResponseMessage.Dispose();
				}
			}

			return returnedRating;
		}

		/// <summary>
		/// Gets a rating and its extension data by its id.
		/// </summary>
		/// <typeparam name="TExtension">The type of extension to get.</typeparam>
		/// <param name="id">The id of the rating to find.</param>
		/// <returns>The found rating and extension data.</returns>
		public Composite<Rating, TExtension> Get<TExtension>(RatingId id) where TExtension : class
		{
			return GetAsync<TExtension>(id).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Gets a rating and its extension data by its id asynchronously.
		/// </summary>
		/// <typeparam name="TExtension">The type of extension to get.</typeparam>
		/// <param name="id">The id of the rating to find.</param>
		/// <returns>The task that resolves in the found rating and extension data.</returns>
		public async Task<Composite<Rating, TExtension>> GetAsync<TExtension>(RatingId id) where TExtension : class
		{
			// The extension type description is sent with the request so the service can return
			// matching custom data.
			var extension = this.extensionRequestAdapter.AdaptToExtensionType<TExtension>();
			var httpRequestMessage = this.requestFactory.Get(id.ToString(), extension);
			HttpResponseMessage httpResponseMessage = null;
			Composite<Rating, TExtension> returnedComposite = null;
			try
			{
				try
				{
					httpResponseMessage = await httpClient.SendAsync(httpRequestMessage).ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					throw new SocialCommunicationException(ex);
				}

				returnedComposite = await this.ratingResponseMessageHandler.HandleGetById<TExtension>(httpResponseMessage).ConfigureAwait(false);
			}
			finally
			{
				httpRequestMessage.Dispose();
				if (httpResponseMessage != null)
				{
					httpResponseMessage.Dispose();
				}
			}

			return returnedComposite;
		}

		/// <summary>
		/// Removes a rating by its id.
		/// </summary>
		/// <param name="id">The id of the rating to remove.</param>
		public void Remove(RatingId id)
		{
			RemoveAsync(id).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Removes a rating by its id asynchronously.
		/// </summary>
		/// <param name="id">The id of the rating to remove.</param>
		/// <returns>The task that removes the rating.</returns>
		public async Task RemoveAsync(RatingId id)
		{
			var httpRequestMessage = this.requestFactory.Remove(id.ToString());
			HttpResponseMessage httpResponseMessage = null;
			try
			{
				try
				{
					httpResponseMessage = await httpClient.SendAsync(httpRequestMessage).ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					throw new SocialCommunicationException(ex);
				}
				// The result is awaited so that a failure status is raised before the response is
				// disposed.
				await this.ratingResponseMessageHandler.HandleRemove(httpResponseMessage);
			}
			finally
			{
				httpRequestMessage.Dispose();
				if (httpResponseMessage != null)
				{
					httpResponseMessage.Dispose();
				}
			}
		}

		/// <summary>
		/// Gets a result page of results that match the criteria set in the filter.
		/// </summary>
		/// <param name="criteria">The criteria to find ratings by.</param>
		/// <returns>A result page of ratings.</returns>
		public ResultPage<Rating> Get(Criteria<RatingFilter> criteria)
		{
			return GetAsync(criteria).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Gets a result page of results that match the criteria set in the filter asynchronously.
		/// </summary>
		/// <param name="criteria">The criteria to find ratings by.</param>
		/// <returns>A task that resolves in a result page of ratings.</returns>
		public async Task<ResultPage<Rating>> GetAsync(Criteria<RatingFilter> criteria)
		{
			var request = ratingCriteriaAdapter.Adapt(criteria);
			var httpRequestMessage = requestFactory.GetByCriteria(request);
			HttpResponseMessage httpResponseMessage = null;
			ResultPage<Rating> returnedResultPage = null;
			try
			{
				try
				{
					httpResponseMessage = await httpClient.SendAsync(httpRequestMessage).ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					throw new SocialCommunicationException(ex);
				}
				// The caller's page info is passed through so the returned page matches the
				// requested paging.
				returnedResultPage = await ratingResponseMessageHandler.HandleGetByCriteria(httpResponseMessage, criteria.PageInfo).ConfigureAwait(false);
			}
			finally
			{
				httpRequestMessage.Dispose();
				if (httpResponseMessage != null)
				{
					httpResponseMessage.Dispose();
				}
			}

			return returnedResultPage;
		}

		/// <summary>
		/// Gets a result page of results that match the criteria set in the filter.
		/// </summary>
		/// <typeparam name="TExtension">The type of extension to be retrieved.</typeparam>
		/// <param name="criteria">The criteria to find ratings by.</param>
		/// <returns>A result page of ratings with extension data.</returns>
		public ResultPage<Composite<Rating, TExtension>> Get<TExtension>(CompositeCriteria<RatingFilter, TExtension> criteria) where TExtension : class
		{
			return GetAsync<TExtension>(criteria).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Gets a result page of results that match the criteria set in the filter asynchronously.
		/// </summary>
		/// <typeparam name="TExtension">The type of extension to be retrieved.</typeparam>
		/// <param name="criteria">The criteria to find ratings by.</param>
		/// <returns>A task that resolves in a result page of ratings with extension data.</returns>
		public async Task<ResultPage<Composite<Rating, TExtension>>> GetAsync<TExtension>(CompositeCriteria<RatingFilter, TExtension> criteria) where TExtension : class
		{
			var request = this.ratingCriteriaAdapter.Adapt<TExtension>(criteria);
			var httpRequestMessage = requestFactory.GetByCriteria(request);
			HttpResponseMessage httpResponseMessage = null;
			ResultPage<Composite<Rating, TExtension>> returnedResultPage = null;
			try
			{
				try
				{
					httpResponseMessage = await httpClient.SendAsync(httpRequestMessage).ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					throw new SocialCommunicationException(ex);
				}
				returnedResultPage = await ratingResponseMessageHandler.HandleGetByCriteria<TExtension>(httpResponseMessage, criteria.PageInfo).ConfigureAwait(false);
			}
			finally
			{
				httpRequestMessage.Dispose();
				if (httpResponseMessage != null)
				{
					httpResponseMessage.Dispose();
				}
			}

			
			return returnedResultPage;
		}

		/// <summary>
		/// Gets a result page of results that match the criteria set in the filter.
		/// </summary>
		/// <param name="criteria">The criteria to find ratings by.</param>
		/// <returns>A result page of rating statistics.</returns>
		[Obsolete("This API is deprecated. Please use: HttpRatingStatisticsRepository:Get(Criteria<RatingStatisticsFilter> criteria)")]
		public ResultPage<RatingStatistics> Get(Criteria<RatingStatisticsFilter> criteria)
		{
			return GetAsync(criteria).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Gets a result page of results that match the criteria set in the filter asynchronously.
		/// </summary>
		/// <param name="criteria">The criteria to find ratings by.</param>
		/// <returns>A task that resolves in a result page of rating statistics.</returns>
		[Obsolete("This API is deprecated. Please use: HttpRatingStatisticsRepository:GetAsync(Criteria<RatingStatisticsFilter> criteria)")]
		public async Task<ResultPage<RatingStatistics>> GetAsync(Criteria<RatingStatisticsFilter> criteria)
		{
			var request = statisticsCriteriaAdapter.Adapt(criteria);
			// This obsolete path goes to the statistics endpoint and uses the statistics handler,
			// so a 404 raises RatingStatisticsDoNotExistException instead of a rating error.
			var httpRequestMessage = requestFactory.GetStatisticsByCriteria(request);
			HttpResponseMessage httpResponseMessage = null;
			ResultPage<RatingStatistics> returnedResultPage = null;
			try
			{
				try
				{
					httpResponseMessage = await httpClient.SendAsync(httpRequestMessage).ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					throw new SocialCommunicationException(ex);
				}
				returnedResultPage = await statisticsResponseMessageHandler.HandleGetByCriteria(httpResponseMessage, criteria.PageInfo).ConfigureAwait(false);
			}
			finally
			{
				httpRequestMessage.Dispose();
				if (httpResponseMessage != null)
				{
					httpResponseMessage.Dispose();
				}
			}

			return returnedResultPage;
		}
	}
}
