using System.Collections.Generic;
using System.Linq;
using EPiServer.Social.Common;
using EPiServer.Social.Common.Rest;
using EPiServer.Social.Ratings.Core;
using EPiServer.Social.Ratings.Rest.Contracts;

namespace EPiServer.Social.Ratings.Rest
{
    /// <summary>
    /// Contains methods for adapting the public SDK abstractions of Rating search criteria to their representation
    /// suitable for use in the REST API.
    /// </summary>
    public class RatingCriteriaAdapter
    {
        /// <summary>
        /// Maps each SDK sort field to the name the REST API expects in its sort parameter. A sort
        /// field missing from this table cannot be expressed in a request.
        /// </summary>
        private static readonly Dictionary<SortField, string> ratingSortFields = new Dictionary<SortField, string>
        {
            { RatingSortFields.Id, "id" },
            { RatingSortFields.Created, "created" },
            { RatingSortFields.Modified, "modified" },
            { RatingSortFields.Target, "target" },
            { RatingSortFields.Rater, "rater" },
            { RatingSortFields.Value, "value" },
        };

        private readonly FilterExpressionAdapter filterAdapter;
        private readonly SortInfoAdapter sortInfoAdapter;
        private readonly ExtensionRequestAdapter extensionRequestAdapter;

        /// <summary>
        /// Creates a new instance of the <see cref="RatingCriteriaAdapter"/> class.
        /// </summary>
        public RatingCriteriaAdapter()
        {
            this.sortInfoAdapter = new SortInfoAdapter(ratingSortFields);
            this.filterAdapter = new FilterExpressionAdapter();
            this.extensionRequestAdapter = new ExtensionRequestAdapter();
        }

        /// <summary>
        /// Adapts the given <see cref="Criteria{TFilter}"/> to a <see cref="GetByCriteriaRequest"/>.
        /// </summary>
        /// <param name="criteria">The <see cref="Criteria{TFilter}"/> to adapt to a <see cref="GetByCriteriaRequest"/>.</param>
        /// <returns>A <see cref="GetByCriteriaRequest"/> instance.</returns>
        public GetByCriteriaRequest Adapt(Criteria<RatingFilter> criteria)
        {
            var request = new GetByCriteriaRequest
            {
                Rater = Common.Reference.IsNullOrEmpty(criteria.Filter.Rater) ? string.Empty : criteria.Filter.Rater.Id,
                Targets = criteria.Filter.Targets == null || criteria.Filter.Targets.Count() <= 0 ? null : criteria.Filter.Targets.Where(t => !string.IsNullOrWhiteSpace(t.Id)).Select(t => t.Id).ToList(),
                CalculateTotalCount = criteria.PageInfo.CalculateTotalCount,
                Offset = criteria.PageInfo.PageOffset,
                Size = criteria.PageInfo.PageSize,
                Sort = criteria.OrderBy != null && criteria.OrderBy.Count() > 0 ? this.sortInfoAdapter.Adapt(criteria.OrderBy) : null,
            };

            return request;
        }

        /// <summary>
        /// Adapts the given <see cref="CompositeCriteria{TFilter,TExtension}"/> to a <see cref="GetByCriteriaRequest"/>.
        /// This method includes extension filters in the request.
        /// </summary>
        /// <typeparam name="TExtension">The type of the extension.</typeparam>
        /// <param name="criteria">The <see cref="CompositeCriteria{TFilter,TExtension}"/> to adapt to a <see cref="GetByCriteriaRequest"/>.</param>
        /// <returns>A <see cref="GetByCriteriaRequest"/> instance.</returns>
        public GetByCriteriaRequest Adapt<TExtension>(CompositeCriteria<RatingFilter, TExtension> criteria)
        {
            // The base criteria are adapted first. Only the extension-specific fields are then
            // added on top of that result.
            var request = this.Adapt((Criteria<RatingFilter>)criteria);
            // With no extension filter, ExtensionFilter stays null. The request factory then sends
            // it as an empty string.
            request.ExtensionFilter = criteria.ExtensionFilter != null ? filterAdapter.Adapt(criteria.ExtensionFilter) : null;
            request.IncludeSubclasses = criteria.IncludeSubclasses;
            // The extension type is derived from TExtension itself, not from the filter. Even a
            // query without a filter therefore restricts results to that extension type.
            request.ExtensionType = this.extensionRequestAdapter.AdaptToExtensionType<TExtension>();

            return request;
        }
    }
}
