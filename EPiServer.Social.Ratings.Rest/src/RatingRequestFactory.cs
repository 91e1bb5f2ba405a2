/*
 * Turns rating operations into ready HttpRequestMessage objects. Each method picks a route
 * formatter, lets it build the relative route, and pairs that route with an HTTP verb. Add and
 * Update serialize their request objects as JSON bodies, while Get and the search methods carry
 * every criterion in the query string. The shared filter adapter turns an extension filter into
 * text for the rating search route.
 */
using System.Net.Http;
using System.Net.Http.Formatting;
using EPiServer.Social.Common.Rest;
using EPiServer.Social.Ratings.Rest.Contracts;

namespace EPiServer.Social.Ratings.Rest
{
	/// <summary>
	/// A factory class for constructing HTTP requests.
	/// </summary>
	public class RatingRequestFactory : IRatingRequestFactory
	{
		/// <summary>
		/// Created once per factory and used only by GetByCriteria to serialize extension filters.
		/// </summary>
		private FilterExpressionAdapter filterExpressionAdapter;

		public RatingRequestFactory()
		{
			filterExpressionAdapter = new FilterExpressionAdapter();
		}

		/// <summary>
		/// Prepares request to add a rating.
		/// </summary>
		/// <param name="addRequest">The add request.</param>
		public HttpRequestMessage Add(AddRequest addRequest)
		{
			var route = new AddRouteFormatter();

			var request = new HttpRequestMessage(HttpMethod.Post, route.Build());

			// A new JSON formatter is made for each request; ObjectContent uses it to write the
			// AddRequest body when the content is serialized.
			var formatter = new JsonMediaTypeFormatter();

			request.Content = new ObjectContent(typeof(AddRequest), addRequest, formatter);

			return request;
		}

		/// <summary>
		/// Prepares request to update an existing rating.
		/// </summary>
		/// <param name="id">The ID of the rating that is to be updated.</param>
		/// <param name="updateRequest">The update request containing the details.</param>
		public HttpRequestMessage Update(string id, UpdateRequest updateRequest)
		{
			var route = new UpdateRouteFormatter(id);

			var request = new HttpRequestMessage(HttpMethod.Put, route.Build());

			var formatter = new JsonMediaTypeFormatter();

			request.Content = new ObjectContent(typeof(UpdateRequest), updateRequest, formatter);

			return request;
		}

		/// <summary>
		/// Prepares request to get a rating by id.
		/// </summary>
		public HttpRequestMessage Get(string id, string extensionType = null)
		{
			var route = new GetByIdRouteFormatter(id);

			// Build must come last in the chain, after the extension type has been handed to the
			// formatter.
			return new HttpRequestMessage(HttpMethod.Get, route.WithExtensionType(extensionType).Build());
		}

		/// <summary>
		/// Prepares request to remove a rating.
		/// </summary>
		/// <param name="id">Id of the rating that is to be removed.</param>
		public HttpRequestMessage Remove(string id)
		{
			var route = new RemoveRouteFormatter(id);

			return new HttpRequestMessage(HttpMethod.Delete, route.Build());
		}

		/// <summary>
		/// Prepares request to get ratings based on given criteria.
		/// </summary>
		/// <param name="request">The search criteria of required ratings.</param>
		public HttpRequestMessage GetByCriteria(GetByCriteriaRequest request)
		{
			var route = new GetByCriteriaRouteFormatter();

			// A missing extension filter is passed on as an empty string instead of being adapted.
			string serializedExpression = request.ExtensionFilter != null ? filterExpressionAdapter.Adapt(request.ExtensionFilter) : string.Empty;

			// Offset and size are converted with ToString because the query setters take strings.
			return new HttpRequestMessage(HttpMethod.Get, route.WithRater(request.Rater)
					.WithTargets(request.Targets)
					.WithOffset(request.Offset.ToString())
					.WithSize(request.Size.ToString())
					.WithCalculateTotalCount(request.CalculateTotalCount)
					.WithSort(request.Sort)
					.WithExtensionType(request.ExtensionType)
					.WithExtensionFilter(serializedExpression)
					.WithIncludeSubclasses(request.IncludeSubclasses)
					.Build());
		}
		
		/// <summary>
		/// Prepares request to get rating statistics based on given criteria.
		/// </summary>
		/// <param name="request">The criteria.</param>
		public HttpRequestMessage GetStatisticsByCriteria(GetStatisticsByCriteriaRequest request)
		{
			var route = new GetStatisticsByCriteriaRouteFormatter();

			// Unlike the rating search, the statistics request takes no rater, extension type or
			// extension filter; only targets, paging, total count and sort are set.
			return new HttpRequestMessage(HttpMethod.Get, route.WithTargets(request.Targets)
								.WithOffset(request.Offset.ToString())
								.WithSize(request.Size.ToString())
								.WithCalculateTotalCount(request.CalculateTotalCount)
								.WithSort(request.Sort)
								.Build());
		}
	}
}
