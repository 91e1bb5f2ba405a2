/*
 * Turns ratings web API replies about rating statistics into result objects. Each handle method
 * first checks the status and routes failures to HandleUnsuccessful. It then reads the body
 * through the inherited response adapter and converts it with the shared StatisticsAdapter into a
 * page of statistics, a page of composites with an extension, or one composite. HandleUnsuccessful
 * is overridden so that a not-found status becomes a statistics-specific exception, while other
 * failure codes go to the base handling.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using EPiServer.Social.Common;
using EPiServer.Social.Common.Rest;
using EPiServer.Social.Common.Rest.Contracts;
using EPiServer.Social.Ratings.Core;
using EPiServer.Social.Ratings.Rest.Contracts;

namespace EPiServer.Social.Ratings.Rest
{
	/// <summary>
	/// Contains methods that handle responses after calling the ratings web API.
	/// </summary>
	public class RatingStatisticsResponseMessageHandler : ResponseMessageHandler
	{
		/// <summary>
		/// Created once in the constructor and shared by all three handle methods to turn reply
		/// contracts into RatingStatistics results.
		/// </summary>
		private readonly StatisticsAdapter statisticsAdapter;

		#region Constructor

		/// <summary>
		/// Creates a <see cref="RatingStatisticsResponseMessageHandler"/> instance.
		/// </summary>
		public RatingStatisticsResponseMessageHandler()
		{
			statisticsAdapter = new StatisticsAdapter();
		}

		#endregion

		#region Handle methods

		/// <summary>
		/// Handles response of a get statistics by criteria call.
		/// </summary>
		/// <param name="httpResponseMessage">The HTTP response message.</param>
		/// <param name="pageInfo"><see cref="PageInfo"/> of the current page.</param>
		public async Task<ResultPage<RatingStatistics>> HandleGetByCriteria(HttpResponseMessage httpResponseMessage, PageInfo pageInfo)
		{
			// HandleUnsuccessful is virtual, so the override below is the one reached, and a 404
			// here throws RatingStatisticsDoNotExistException.
			if (WasUnsuccessful(httpResponseMessage))
			{
				await HandleUnsuccessful(httpResponseMessage).ConfigureAwait(false);
			}

			// The body is read as a paged contract, and the caller's pageInfo is passed alongside
			// it to build the result page.
			var response = await responseMessageAdapter.Adapt<PagedResponse<RatingStatisticsResponse>>(httpResponseMessage).ConfigureAwait(false);

			return statisticsAdapter.Adapt(response, pageInfo);
		}

		/// <summary>
		/// Handles response of a get statistics by criteria call with an extension.
		/// </summary>
		/// <typeparam name="TExtension">Type of the extension that is to be returned.</typeparam>
		/// <param name="httpResponseMessage">The HTTP response message.</param>
		/// <param name="pageInfo"><see cref="PageInfo"/> of the current page.</param>
		public async Task<ResultPage<Composite<RatingStatistics, TExtension>>> HandleGetByCriteria<TExtension>(HttpResponseMessage httpResponseMessage, PageInfo pageInfo) where TExtension : class
		{
			if (WasUnsuccessful(httpResponseMessage))
			{
				await HandleUnsuccessful(httpResponseMessage).ConfigureAwait(false);
			}

			var response = await responseMessageAdapter.Adapt<PagedResponse<RatingStatisticsResponse>>(httpResponseMessage).ConfigureAwait(false);

			return statisticsAdapter.Adapt<TExtension>(response, pageInfo);
		}

		/// <summary>
		/// Handles response of an update statistics call.
		/// </summary>
		/// <typeparam name="TExtension">Type of the extension that is to be returned.</typeparam>
		/// <param name="httpResponseMessage">The HTTP response message.</param>
		public async Task<Composite<RatingStatistics, TExtension>> HandleUpdate<TExtension>(HttpResponseMessage httpResponseMessage) where TExtension : class
		{
			if (WasUnsuccessful(httpResponseMessage))
			{
				await HandleUnsuccessful(httpResponseMessage).ConfigureAwait(false);
			}

			// An update reply carries a single statistics record rather than a page, so it is
			// adapted straight to one composite.
			var response = await responseMessageAdapter.Adapt<Contracts.RatingStatisticsResponse>(httpResponseMessage).ConfigureAwait(false);

			return statisticsAdapter.AdaptToComposite<TExtension>(response);
		}

		#endregion

		/// <summary>
		/// Handles invocations resulting in unexpected status codes.
		/// </summary>
		/// <param name="response">The HTTP response.</param>
		public override async Task HandleUnsuccessful(HttpResponseMessage response)
		{
			// Only NotFound maps to the statistics exception; every other failure code falls
			// through to the base handler.
			if (response.StatusCode == HttpStatusCode.NotFound)
			{
				throw new RatingStatisticsDoNotExistException();
			}

			await base.HandleUnsuccessful(response).ConfigureAwait(false);
		}
	}
}
