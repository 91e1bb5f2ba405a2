/*
 * Validates rating-statistics queries and extension updates, then forwards them to a statistics
 * repository, with each operation available in a blocking or Task-returning form. Blocking methods
 * wait on their async counterparts, so the AssertParams check and the repository call happen in
 * one place per operation.
 */
using EPiServer.Social.Common;
using EPiServer.Social.Ratings.Core;
using System.Threading.Tasks;

namespace EPiServer.Social.Ratings.Services
{
    public class RatingStatisticsService : IRatingStatisticsService
    {
        /// <summary>
        /// This is the sole dependency and the only state; all reads and updates of statistics go
        /// through it.
        /// </summary>
        private readonly IRatingStatisticsRepository repository;

        public RatingStatisticsService(IRatingStatisticsRepository repository)
        {
            this.repository = repository;
        }
        public ResultPage<RatingStatistics> Get(Criteria<RatingStatisticsFilter> criteria)
        {
            return GetAsync(criteria).GetAwaiter().GetResult();
        }

        public Task<ResultPage<RatingStatistics>> GetAsync(Criteria<RatingStatisticsFilter> criteria)
        {
            AssertParams.ForGet(criteria);
            return repository.GetAsync(criteria);
        }

        public ResultPage<Composite<RatingStatistics, TExtension>> Get<TExtension>(CompositeCriteria<RatingStatisticsFilter, TExtension> criteria) where TExtension : class
        {
            return GetAsync(criteria).GetAwaiter().GetResult();
        }

        public Task<ResultPage<Composite<RatingStatistics, TExtension>>> GetAsync<TExtension>(CompositeCriteria<RatingStatisticsFilter, TExtension> criteria) where TExtension : class
        {
            AssertParams.ForGet(criteria);
            return repository.GetAsync(criteria);
        }

        /// <summary>
        /// Takes only a target Reference and an extension, with no rating values. The repository
        /// returns the target's statistics paired with the extension in a Composite.
        /// </summary>
        public Composite<RatingStatistics, TExtension> Update<TExtension>(Reference target, TExtension extension) where TExtension : class
        {
            return UpdateAsync(target, extension).GetAwaiter().GetResult();
        }

        public Task<Composite<RatingStatistics, TExtension>> UpdateAsync<TExtension>(Reference target, TExtension extension) where TExtension : class
        {
            AssertParams.ForUpdate(target, extension);
            return repository.UpdateAsync(target, extension);
        }
    }
}
