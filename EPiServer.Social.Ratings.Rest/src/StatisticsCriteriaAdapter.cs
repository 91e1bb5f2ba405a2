using System.Collections.Generic;
using System.Linq;
using EPiServer.Social.Common;
using EPiServer.Social.Common.Rest;
using EPiServer.Social.Ratings.Core;
using EPiServer.Social.Ratings.Rest.Contracts;

namespace EPiServer.Social.Ratings.Rest
{
    /// <summary>
    /// Contains methods for adapting the public SDK abstractions of Statistics search criteria to their representation
    /// suitable for use in the REST API.
    /// </summary>
    public class StatisticsCriteriaAdapter
    {
        /// <summary>
        /// Maps the statistics sort fields to their REST names. Mean is a sort field even though
        /// the statistics object built from replies holds only the sum and the count.
        /// </summary>
        private static readonly Dictionary<SortField, string> ratingStatisticsSortFields = new Dictionary<SortField, string>
        {
            { RatingStatisticsSortFields.Sum, "sum" },
            { RatingStatisticsSortFields.Target, "target" },
            { RatingStatisticsSortFields.TotalCount, "totalcount" },
            { RatingStatisticsSortFields.Mean, "mean" },
        };

        private readonly SortInfoAdapter sortInfoAdapter;
        private readonly FilterExpressionAdapter filterAdapter;
        private readonly ExtensionRequestAdapter extensionRequestAdapter;

        /// <summary>
        /// Creates a new instance of the <see cref="StatisticsCriteriaAdapter"/> class.
        /// </summary>
        public StatisticsCriteriaAdapter()
        {
            this.sortInfoAdapter = new SortInfoAdapter(ratingStatisticsSortFields);
            this.filterAdapter = new FilterExpressionAdapter();
            this.extensionRequestAdapter = new ExtensionRequestAdapter();
        }

        /// <summary>
        /// Adapts the given <see cref="Criteria{TFilter}"/> to a <see cref="GetStatisticsByCriteriaRequest"/>.
        /// </summary>
        /// <param name="criteria">The <see cref="Criteria{TFilter}"/> to adapt to a <see cref="GetStatisticsByCriteriaRequest"/>.</param>
        /// <returns>A <see cref="GetStatisticsByCriteriaRequest"/> instance.</returns>
        public GetStatisticsByCriteriaRequest Adapt(Criteria<RatingStatisticsFilter> criteria)
        {
            var request = new GetStatisticsByCriteriaRequest
            {
                Targets = criteria.Filter.Targets == null || criteria.Filter.Targets.Count() <= 0 ? null : criteria.Filter.Targets.Where(t => !string.IsNullOrWhiteSpace(t.Id)).Select(t => t.Id).ToList(),
                CalculateTotalCount = criteria.PageInfo.CalculateTotalCount,
                Offset = criteria.PageInfo.PageOffset,
                Size = criteria.PageInfo.PageSize,
                Sort = criteria.OrderBy != null && criteria.OrderBy.Count() > 0 ? this.sortInfoAdapter.Adapt(criteria.OrderBy) : null,
            };

            return request;
        }

        /// <summary>
        /// Adapts the given <see cref="CompositeCriteria{TFilter, TExtension}"/> to a <see cref="GetStatisticsByCriteriaRequest"/>.
        /// </summary>
        /// <typeparam name="TExtension">The type of the extension.</typeparam>
        /// <param name="criteria">The <see cref="CompositeCriteria{TFilter, TExtension}"/> to adapt to a <see cref="GetStatisticsByCriteriaRequest"/>.</param>
        /// <returns>A <see cref="GetStatisticsByCriteriaRequest"/> instance.</returns>
        public GetStatisticsByCriteriaRequest Adapt<TExtension>(CompositeCriteria<RatingStatisticsFilter, TExtension> criteria)
            where TExtension : class
        {
            // The base criteria are adapted first. The extension filter, the subclass flag and the
            // extension type are then layered onto that request.
            var request = this.Adapt((Criteria<RatingStatisticsFilter>)criteria);
            request.ExtensionFilter = criteria.ExtensionFilter != null ? filterAdapter.Adapt(criteria.ExtensionFilter) : null;
            request.IncludeSubclasses = criteria.IncludeSubclasses;
            // The extension type always comes from TExtension, so the query is scoped to that type
            // even when no filter is set.
            request.ExtensionType = this.extensionRequestAdapter.AdaptToExtensionType<TExtension>();

            return request;
        }
    }
}
