using EPiServer.Social.Common;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using EPiServer.Social.Ratings.Core;
using EPiServer.Social.Common.Rest;
using EPiServer.Social.Common.Rest.Contracts;
using EPiServer.Social.Ratings.Rest.Contracts;

namespace EPiServer.Social.Ratings.Rest.V2
{
	/// <summary>
	/// Handles the response from the http calls.
	/// </summary>
	public class RatingStatisticsResponseMessageHandler : ResponseMessageHandler
	{
		/// <summary>
		/// Each handler builds its own adapter, so instances share no state.
		/// </summary>
		private readonly StatisticsAdapter statisticsAdapter;

		/// <summary>
		/// Creates an instance of the <see cref="RatingStatisticsResponseMessageHandler"/>.
		/// </summary>
		public RatingStatisticsResponseMessageHandler()
		{
			this.statisticsAdapter = new StatisticsAdapter();
		}

		/// <summary>
		/// Handles a get by criteria response.
		/// </summary>
		/// <param name="httpResponseMessage">The response to be handled.</param>
		/// <param name="pageInfo">The page information for the request.</param>
		/// <returns>A task that resolves to a result page of rating statistics that satisfy the criteria.</returns>
		public async Task<ResultPage<RatingStatistics>> HandleGetByCriteria(HttpResponseMessage httpResponseMessage, PageInfo pageInfo)
		{
			// HandleUnsuccessful is expected to throw, so the body is only read when the status
			// code shows success.
			if (WasUnsuccessful(httpResponseMessage))
			{
				await HandleUnsuccessful(httpResponseMessage).ConfigureAwait(false);
			}

			// The body is read as a paged envelope, and the caller's page info is passed on so the
			// result page reflects what was asked for.
			var pagedResponse = await this.responseMessageAdapter.Adapt<PagedResponse<RatingStatisticsResponse>>(httpResponseMessage).ConfigureAwait(false);

			return statisticsAdapter
				.Adapt(pagedResponse, pageInfo);
		}

		/// <summary>
		/// Handles a get by criteria response with extension.
		/// </summary>
		/// <typeparam name="TExtension">The type of extension data.</typeparam>
		/// <param name="httpResponseMessage">The response to be handled.</param>
		/// <param name="pageInfo">The page information for the request.</param>
		/// <returns>A task that resolves to a result page of rating statistics that satisfy the criteria.</returns>
		public async Task<ResultPage<Composite<RatingStatistics, TExtension>>> HandleGetByCriteria<TExtension>(HttpResponseMessage httpResponseMessage, PageInfo pageInfo)
			where TExtension : class
		{
			if (WasUnsuccessful(httpResponseMessage))
			{
				await HandleUnsuccessful(httpResponseMessage).ConfigureAwait(false);
			}

			// Both overloads read the same response contract; only the adapter decides whether
			// extension data is added to each item.
			var pagedResponse = await this.responseMessageAdapter.Adapt<PagedResponse<RatingStatisticsResponse>>(httpResponseMessage).ConfigureAwait(false);

			return this.statisticsAdapter.Adapt<TExtension>(pagedResponse, pageInfo);
		}

		/// <summary>
		/// Handles an update response.
		/// </summary>
		/// <typeparam name="TExtension">The type of extension data.</typeparam>
		/// <param name="httpResponseMessage">The response to be handled.</param>
		/// <returns>A task that resolves to the rating statistics and extension data.</returns>
		public async Task<Composite<RatingStatistics, TExtension>> HandleUpdate<TExtension>(HttpResponseMessage httpResponseMessage)
			where TExtension : class
		{
			if (WasUnsuccessful(httpResponseMessage))
			{
				await HandleUnsuccessful(httpResponseMessage).ConfigureAwait(false);
			}

			// The update response holds a single statistics record, not a paged envelope.
			var ratingStatisticsResponse = await responseMessageAdapter.Adapt<RatingStatisticsResponse>(httpResponseMessage).ConfigureAwait(false);

			return statisticsAdapter.AdaptToComposite<TExtension>(ratingStatisticsResponse);
		}

		/// <summary>
		/// Handles an unsuccessful request.
		/// </summary>
		/// <param name="response">The response containing the reason for being unsuccessful.</param>
		/// <returns>A task that handles the unsuccessful response.</returns>
		public override async Task HandleUnsuccessful(HttpResponseMessage response)
		{
			// A 404 here means no totals exist for the requested target, so it becomes the
			// specific RatingStatisticsDoNotExistException before the base handler can map it to a
			// general service error.
			if (response.StatusCode == HttpStatusCode.NotFound)
			{
				throw new RatingStatisticsDoNotExistException();
			}

			// Every other failure status falls through to the shared handling in the base class.
			await base.HandleUnsuccessful(response).ConfigureAwait(false);
		}
	}
}
