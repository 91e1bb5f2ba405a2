using System.Net.Http;
using System.Net.Http.Headers;
using EPiServer.Social.Common;
using EPiServer.Social.Ratings.Rest.Contracts;
using Newtonsoft.Json;

namespace EPiServer.Social.Ratings.Rest.V2
{
    /// <summary>
    /// Creates message requests for rating statistics operations.
    /// </summary>
    public class RatingStatisticsRequestFactory : IRatingStatisticsRequestFactory
    {
        /// <summary>
        /// Converts an extension filter into its string form for the query.
        /// </summary>
        private readonly Common.Rest.FilterExpressionAdapter filterExpressionAdapter;

        /// <summary>
        /// Creates an instance of the <see cref="RatingStatisticsRequestFactory"/> class.
        /// </summary>
        public RatingStatisticsRequestFactory()
        {
            this.filterExpressionAdapter = new Common.Rest.FilterExpressionAdapter();
        }

        /// <summary>
        /// Creates an <see cref="HttpRequestMessage"/> for retrieving rating statistics by the criteria specified in the <see cref="GetStatisticsByCriteriaRequest"/>.
        /// </summary>
        /// <param name="request">The <see cref="GetStatisticsByCriteriaRequest"/> instance which includes the criteria.</param>
        /// <returns>An <see cref="HttpRequestMessage"/> instance.</returns>
        public HttpRequestMessage GetStatisticsByCriteria(GetStatisticsByCriteriaRequest request)
        {
            var routeFormatter = new GetStatisticsByCriteriaRouteFormatter();
            // With no extension filter, an empty string is sent.
            var extensionFilter = request.ExtensionFilter != null ? this.filterExpressionAdapter.Adapt(request.ExtensionFilter) : string.Empty;

            // Unlike the same method in RatingRequestFactory, this version also sends the
            // extension filter, the extension type and the subclass flag.
            return new HttpRequestMessage(HttpMethod.Get, routeFormatter.WithTargets(request.Targets).WithOffset(request.Offset.ToString()).WithExtensionFilter(extensionFilter).WithExtensionType(request.ExtensionType).WithIncludeSubclasses(request.IncludeSubclasses).WithSize(request.Size.ToString()).WithCalculateTotalCount(request.CalculateTotalCount).WithSort(request.Sort).Build());
        }

        /// <summary>
        /// Creates an <see cref="HttpRequestMessage"/> for updating a rating statistic.
        /// </summary>
        /// <param name="target">The target of the rating statistic to update.</param>
        /// <param name="request">The request built to update a rating statistic.</param>
        /// <returns>An <see cref="HttpRequestMessage"/> instance.</returns>
        public HttpRequestMessage Update(Reference target, UpdateRatingStatisticsRequest request)
        {
            // Statistics are addressed by the target's id, not by a statistics id.
            var routeFormatter = new UpdateStatisticsRouteFormatter(target.Id);
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Put, routeFormatter.Build());
            // The body is the JSON form of the request, which holds the extension data only.
            var updateRequestContent = new StringContent(JsonConvert.SerializeObject(request));
            updateRequestContent.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");
            httpRequestMessage.Content = updateRequestContent;

            return httpRequestMessage;
        }
    }
}
