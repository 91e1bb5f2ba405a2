using System.Linq;
using EPiServer.Social.Common;
using EPiServer.Social.Common.Rest;
using EPiServer.Social.Ratings.Core;
using EPiServer.Social.Ratings.Rest.Contracts;

namespace EPiServer.Social.Ratings.Rest
{
    /// <summary>
    /// Contains methods for adapting rating statistics to a representation that is consumable over a REST API.
    /// </summary>
    public class StatisticsAdapter
    {
        /// <summary>
        /// The request adapter builds update bodies, and the response adapter converts extensions
        /// in replies.
        /// </summary>
        private readonly ExtensionRequestAdapter extensionRequestAdapter;
        private readonly ExtensionResponseAdapter extensionResponseAdapter;

        /// <summary>
        /// Creates a new instance of the <see cref="StatisticsAdapter"/> class.
        /// </summary>
        public StatisticsAdapter()
        {
            this.extensionRequestAdapter = new ExtensionRequestAdapter();
            this.extensionResponseAdapter = new ExtensionResponseAdapter();
        }

        /// <summary>
        /// Adapts the given <see cref="RatingStatisticsResponse"/> received over a REST API to a <see cref="RatingStatistics"/> instance.
        /// </summary>
        /// <param name="response">The <see cref="RatingStatisticsResponse"/> to adapt.</param>
        /// <returns>A <see cref="RatingStatistics"/> instance.</returns>
        public RatingStatistics Adapt(RatingStatisticsResponse response)
        {
            // Only the sum and the count come from the reply. No mean is stored here, even though
            // mean can be used as a sort field.
            var statistics = new RatingStatistics(
                StatisticsId.Create(response.Id),
                Common.Reference.Create(response.Target),
                response.Sum,
                response.TotalCount);

            return statistics;
        }

        /// <summary>
        /// Adapts the given <see cref="PagedResponse{T}"/>" to a <see cref="ResultPage{TValue}"/>.
        /// </summary>
        /// <param name="pagedStatisticsResponse">The <see cref="PagedResponse{T}"/> response.</param>
        /// <param name="pageInfo">The <see cref="PageInfo"/> of the request.</param>
        /// <returns>A <see cref="ResultPage{TValue}"/>.</returns>
        public ResultPage<RatingStatistics> Adapt(PagedResponse<RatingStatisticsResponse> pagedStatisticsResponse, PageInfo pageInfo)
        {
            // Items are converted lazily as the page is enumerated. The PageInfo is the caller's
            // own, not one taken from the reply.
            var resultPage = new ResultPage<RatingStatistics>(
                pagedStatisticsResponse.Results.Select(this.Adapt),
                pagedStatisticsResponse.TotalCount,
                pageInfo,
                pagedStatisticsResponse.HasMore);

            return resultPage;
        }

        /// <summary>
        /// Adapts the given extension to a <see cref="UpdateRatingStatisticsRequest"/>.
        /// </summary>
        /// <typeparam name="TExtension">The extension being updated.</typeparam>
        /// <param name="extension">The extension being updated.</param>
        /// <returns>A <see cref="UpdateRatingStatisticsRequest"/> instance.</returns>
        public UpdateRatingStatisticsRequest Adapt<TExtension>(TExtension extension)
            where TExtension : class
        {
            // The update body carries only the extension. The statistics' sum and count are never
            // sent, so this path can change extension data only.
            var request = new UpdateRatingStatisticsRequest
            {
                Extension = this.extensionRequestAdapter.AdaptToExtensionRequest(extension),
            };

            return request;
        }

        /// <summary>
        /// Adapts the given <see cref="RatingStatisticsResponse"/> received over a REST API to a <see cref="Composite{TValue, TExtension}"/> instance.
        /// </summary>
        /// <typeparam name="TExtension">The type of the extension data associated with the rating statistics.</typeparam>
        /// <param name="response">The rating statistics to adapt.</param>
        /// <returns>A <see cref="Composite{TValue, TExtension}"/> instance.</returns>
        public Composite<RatingStatistics, TExtension> AdaptToComposite<TExtension>(RatingStatisticsResponse response)
            where TExtension : class
        {
            var statistics = Adapt(response);
            // A reply without an extension yields a null extension in the composite.
            var extension = this.HasExtension(response) ? this.extensionResponseAdapter.AdaptFromExtensionResponse<TExtension>(response.Extension) : default(TExtension);

            var composite = new Composite<RatingStatistics, TExtension>(statistics, extension);

            return composite;
        }

        /// <summary>
        /// Adapts the given <see cref="PagedResponse{T}"/>" to a <see cref="ResultPage{TValue}"/>.
        /// </summary>
        /// <typeparam name="TExtension">The type of the extension data.</typeparam>
        /// <param name="pageOfRatingStatisticsResponses">The paged responses to adapt to a <see cref="ResultPage{TValue}"/>.</param>
        /// <param name="criteriaPageInfo">The paging information.</param>
        /// <returns>A <see cref="ResultPage{TValue}"/>.</returns>
        public ResultPage<Composite<RatingStatistics, TExtension>> Adapt<TExtension>(PagedResponse<RatingStatisticsResponse> pageOfRatingStatisticsResponses, PageInfo criteriaPageInfo)
            where TExtension : class
        {
            // Select is deferred, so the conversion of each item runs when the page is enumerated.
            var results = pageOfRatingStatisticsResponses.Results.Select(this.AdaptToComposite<TExtension>);
            var totalCount = pageOfRatingStatisticsResponses.TotalCount;
            var hasMoreResults = pageOfRatingStatisticsResponses.HasMore;
            var page = new ResultPage<Composite<RatingStatistics, TExtension>>(results, totalCount, criteriaPageInfo, hasMoreResults);

            return page;
        }

        private bool HasExtension(RatingStatisticsResponse response)
        {
            return response.Extension != null;
        }
    }
}
