/*
 * Declares the service-level statistics API. Its signatures match IRatingStatisticsRepository
 * member for member: paged queries, composite queries with extension data, and extension updates
 * per target, each with a synchronous and an asynchronous form.
 */
namespace EPiServer.Social.Ratings.Core
{
    using System.Threading.Tasks;

    using EPiServer.Social.Common;

    public interface IRatingStatisticsService
    {
        ResultPage<RatingStatistics> Get(Criteria<RatingStatisticsFilter> criteria);
            
        Task<ResultPage<RatingStatistics>> GetAsync(Criteria<RatingStatisticsFilter> criteria);

        ResultPage<Composite<RatingStatistics, TExtension>> Get<TExtension>(CompositeCriteria<RatingStatisticsFilter, TExtension> criteria) where TExtension : class;

        Task<ResultPage<Composite<RatingStatistics, TExtension>>> GetAsync<TExtension>(CompositeCriteria<RatingStatisticsFilter, TExtension> criteria) where TExtension : class;

        /// <summary>
        /// Takes the target Reference, not a StatisticsId. AssertParams.ForUpdate(Reference,
        /// TExtension) rejects a null or empty target and a null extension.
        /// </summary>
        Composite<RatingStatistics, TExtension> Update<TExtension>(Reference target, TExtension extension) where TExtension : class;

        Task<Composite<RatingStatistics, TExtension>> UpdateAsync<TExtension>(Reference target, TExtension extension) where TExtension : class;
    }
}
