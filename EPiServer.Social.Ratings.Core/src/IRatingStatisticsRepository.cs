/*
 * Declares storage access for per-target rating statistics. It offers paged queries by
 * RatingStatisticsFilter, optionally paired with extension data, and an update that attaches
 * extension data to a target's statistics. Each operation has a synchronous and an asynchronous
 * form.
 */
namespace EPiServer.Social.Ratings.Core
{
    using System.Threading.Tasks;

    using EPiServer.Social.Common;

    public interface IRatingStatisticsRepository
    {
        ResultPage<RatingStatistics> Get(Criteria<RatingStatisticsFilter> criteria);
            
        Task<ResultPage<RatingStatistics>> GetAsync(Criteria<RatingStatisticsFilter> criteria);

        ResultPage<Composite<RatingStatistics, TExtension>> Get<TExtension>(CompositeCriteria<RatingStatisticsFilter, TExtension> criteria) where TExtension : class;

        Task<ResultPage<Composite<RatingStatistics, TExtension>>> GetAsync<TExtension>(CompositeCriteria<RatingStatisticsFilter, TExtension> criteria) where TExtension : class;

        /// <summary>
        /// Keyed by the target Reference rather than by a StatisticsId.
        /// AssertParams.ForUpdate(Reference, TExtension) holds the matching argument checks.
        /// </summary>
        Composite<RatingStatistics, TExtension> Update<TExtension>(Reference target, TExtension extension) where TExtension : class;

        Task<Composite<RatingStatistics, TExtension>> UpdateAsync<TExtension>(Reference target, TExtension extension) where TExtension : class;
    }
}
