using System.Net.Http;
using System.Net.Http.Headers;
using EPiServer.Social.Ratings.Rest.Contracts;
using Newtonsoft.Json;

namespace EPiServer.Social.Ratings.Rest.V2
{
    /// <summary>
    /// Creates message requests for rating operations.
    /// </summary>
    public class RatingRequestFactory : IRatingRequestFactory
    {
        /// <summary>
        /// Converts a request's extension filter to the string form used in the query.
        /// </summary>
        private readonly Common.Rest.FilterExpressionAdapter filterExpressionAdapter;

        /// <summary>
        /// Creates a new <see cref="RatingRequestFactory"/> instance.
        /// </summary>
        public RatingRequestFactory()
        {
            this.filterExpressionAdapter = new Common.Rest.FilterExpressionAdapter();
        }

        /// <summary>
        /// Creates an <see cref="HttpRequestMessage"/> for adding a rating.
        /// </summary>
        /// <param name="addRequest">The request to add a rating.</param>
        /// <returns>An <see cref="HttpRequestMessage"/> instance.</returns>
        public HttpRequestMessage Add(AddRequest addRequest)
        {
            var addRouteFormatter = new AddRouteFormatter();
            // Each call builds a new message. An HttpRequestMessage can be sent only once, so one
            // must not be reused between sends.
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, addRouteFormatter.Build());
            // The body is the JSON form of the AddRequest, marked as application/json so the
            // service reads it as JSON.
            var addRequestContent = new StringContent(JsonConvert.SerializeObject(addRequest));
            addRequestContent.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");
            httpRequestMessage.Content = addRequestContent;

            return httpRequestMessage;
        }

        /// <summary>
        /// Creates an <see cref="HttpRequestMessage"/> for updating a rating.
        /// </summary>
        /// <param name="id">The unique identifier of the rating to be updated.</param>
        /// <param name="updateRequest">The update request for the rating.</param>
        /// <returns>A <see cref="HttpRequestMessage"/> instance.</returns>
        public HttpRequestMessage Update(string id, UpdateRequest updateRequest)
        {
            var updateRouteFormatter = new UpdateRouteFormatter(id);
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Put, updateRouteFormatter.Build());
            var updateRequestContent = new StringContent(JsonConvert.SerializeObject(updateRequest));
            updateRequestContent.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");
            httpRequestMessage.Content = updateRequestContent;

            return httpRequestMessage;
        }

        /// <summary>
        /// Creates an <see cref="HttpRequestMessage"/> for retrieving a rating by its unique identifier.
        /// </summary>
        /// <param name="id">The unique identifier of the rating to be retrieved.</param>
        /// <param name="extensionType">The extension type of the rating.</param>
        /// <returns>An <see cref="HttpRequestMessage"/> instance.</returns>
        public HttpRequestMessage Get(string id, string extensionType = null)
        {
            var routeFormatter = new GetByIdRouteFormatter(id);

            // A null extension type is passed through to the route formatter, which decides
            // whether the parameter appears.
            return new HttpRequestMessage(HttpMethod.Get, routeFormatter.WithExtensionType(extensionType).Build());
        }

        /// <summary>
        /// Creates an <see cref="HttpRequestMessage"/> for removing a rating by its unique identifier.
        /// </summary>
        /// <param name="id">The unique identifier of the rating to be retrieved.</param>
        /// <returns>An <see cref="HttpRequestMessage"/> instance.</returns>
        public HttpRequestMessage Remove(string id)
        {
            var routeFormatter = new RemoveRouteFormatter(id);

            return new HttpRequestMessage(HttpMethod.Delete, routeFormatter.Build());
        }

        /// <summary>
        /// Creates an <see cref="HttpRequestMessage"/> for retrieving ratings by a set of the given criteria.
        /// </summary>
        /// <param name="request">The search request.</param>
        /// <returns>An <see cref="HttpRequestMessage"/> instance.</returns>
        public HttpRequestMessage GetByCriteria(GetByCriteriaRequest request)
        {
            var routeFormatter = new GetByCriteriaRouteFormatter();
            // With no extension filter, an empty string is passed, so the route carries no
            // meaningful filter value.
            var extensionFilter = request.ExtensionFilter != null ? this.filterExpressionAdapter.Adapt(request.ExtensionFilter) : string.Empty;

            // Offset and size are sent as their numeric strings. For example, an offset of 20 and
            // a size of 10 send "20" and "10".
            return new HttpRequestMessage(HttpMethod.Get, routeFormatter.WithRater(request.Rater).WithTargets(request.Targets).WithOffset(request.Offset.ToString()).WithSize(request.Size.ToString()).WithCalculateTotalCount(request.CalculateTotalCount).WithSort(request.Sort).WithExtensionType(request.ExtensionType).WithExtensionFilter(extensionFilter).WithIncludeSubclasses(request.IncludeSubclasses).Build());
        }

        /// <summary>
        /// Creates an <see cref="HttpRequestMessage"/> for retrieving rating statistics by the criteria specified in the <see cref="GetStatisticsByCriteriaRequest"/>.
        /// </summary>
        /// <param name="request">The <see cref="GetStatisticsByCriteriaRequest"/> instance which includes the criteria.</param>
        /// <returns>An <see cref="HttpRequestMessage"/> instance.</returns>
        public HttpRequestMessage GetStatisticsByCriteria(GetStatisticsByCriteriaRequest request)
        {
            var routeFormatter = new GetStatisticsByCriteriaRouteFormatter();

            // This variant sends no extension type, filter or subclass flag, so extension
            // filtering is not possible through it.
            return new HttpRequestMessage(HttpMethod.Get, routeFormatter.WithTargets(request.Targets).WithOffset(request.Offset.ToString()).WithSize(request.Size.ToString()).WithCalculateTotalCount(request.CalculateTotalCount).WithSort(request.Sort).Build());
        }
    }
}
