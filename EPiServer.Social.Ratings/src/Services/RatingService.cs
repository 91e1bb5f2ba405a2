/*
 * Validates rating requests and forwards them to a rating repository, offering each operation in
 * both a blocking and a Task-returning form. Every blocking method calls its async counterpart and
 * waits on it, so the checks and the storage call live only in the async methods. Each async
 * method runs an AssertParams check first, then hands the same arguments to the repository and
 * returns the repository's task unchanged. The generic overloads carry a caller-defined extension
 * object alongside the rating and return a Composite that pairs the two.
 */
using EPiServer.Social.Common;
using EPiServer.Social.Ratings.Core;
using System;
using System.Threading.Tasks;

namespace EPiServer.Social.Ratings.Services
{
    public class RatingService : IRatingService
    {
        /// <summary>
        /// This is the only state the service holds. Every operation reaches storage through this
        /// one repository, so nothing is kept between calls.
        /// </summary>
        private readonly IRatingRepository repository;

        public RatingService(IRatingRepository repository)
        {
            this.repository = repository;
        }

        /// <summary>
        /// Blocks the calling thread until AddAsync completes. GetAwaiter().GetResult() rethrows
        /// the task's original exception rather than wrapping it in an AggregateException.
        /// </summary>
        public Rating Add(Rating rating)
        {
            return AddAsync(rating)
                .GetAwaiter().GetResult();
        }

        /// <summary>
        /// This method is not declared async, so the AssertParams check runs synchronously before
        /// any task exists. Anything the check raises comes straight out of this call, and the
        /// repository's task is returned without being awaited.
        /// </summary>
        public Task<Rating> AddAsync(Rating rating)
        {
            AssertParams.ForAdd(rating);
            return repository.AddAsync(rating);
        }

        public Rating Update(
            RatingId id,
            RatingValue currentValue,
            RatingValue newValue)
        {
            return UpdateAsync(
                    id, 
                    currentValue,
                    newValue)
                .GetAwaiter().GetResult();
        }

        /// <summary>
        /// Both the current and the new value go through validation and then on to the repository.
        /// The service itself never reads the stored rating.
        /// </summary>
        public Task<Rating> UpdateAsync(
            RatingId id,
            RatingValue currentValue, 
            RatingValue newValue)
        {
            AssertParams.ForUpdate(id, currentValue, newValue);
            return repository.UpdateAsync(id, currentValue, newValue);
        }

        public void Remove(RatingId id)
        {
            RemoveAsync(id).GetAwaiter().GetResult();
        }

        public Task RemoveAsync(RatingId id)
        {
            AssertParams.ForRemove(id);
            return repository.RemoveAsync(id);
        }

        public Rating Get(RatingId id)
        {
            return GetAsync(id).GetAwaiter().GetResult();
        }

        public Task<Rating> GetAsync(RatingId id)
        {
            AssertParams.ForGet(id);
            return repository.GetAsync(id);
        }

        /// <summary>
        /// Follows the same blocking pattern as Add, but the extension travels with the rating and
        /// the result pairs them in a Composite.
        /// </summary>
        public Composite<Rating, TExtension> Add<TExtension>(Rating rating, TExtension extension) where TExtension : class
        {
            return AddAsync<TExtension>(rating, extension).GetAwaiter().GetResult();
        }

        public Task<Composite<Rating, TExtension>> AddAsync<TExtension>(Rating rating, TExtension extension) where TExtension : class
        {
            AssertParams.ForAdd(rating, extension);
            return repository.AddAsync(rating, extension);
        }

        public Composite<Rating, TExtension> Update<TExtension>(RatingId id, RatingValue currentValue, RatingValue newValue, TExtension extension) where TExtension : class
        {
            return UpdateAsync<TExtension>(id, currentValue, newValue, extension).GetAwaiter().GetResult();
        }

        public Task<Composite<Rating, TExtension>> UpdateAsync<TExtension>(RatingId id, RatingValue currentValue, RatingValue newValue, TExtension extension) where TExtension : class
        {
            AssertParams.ForUpdate(id, currentValue, newValue, extension);
            return repository.UpdateAsync(id, currentValue, newValue, extension);
        }

        public ResultPage<Rating> Get(Criteria<RatingFilter> criteria)
        {
            return GetAsync(criteria).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Handles paged queries: the criteria are checked as a whole, and the repository applies
        /// the filtering and paging and returns one ResultPage.
        /// </summary>
        public Task<ResultPage<Rating>> GetAsync(Criteria<RatingFilter> criteria)
        {
            AssertParams.ForGet(criteria);
            return repository.GetAsync(criteria);
        }

        public Composite<Rating, TExtension> Get<TExtension>(RatingId id) where TExtension : class
        {
            return GetAsync<TExtension>(id).GetAwaiter().GetResult();
        }

        public Task<Composite<Rating, TExtension>> GetAsync<TExtension>(RatingId id) where TExtension : class
        {
            AssertParams.ForGet(id);
            return repository.GetAsync<TExtension>(id);
        }

        public ResultPage<Composite<Rating, TExtension>> Get<TExtension>(CompositeCriteria<RatingFilter, TExtension> criteria) where TExtension : class
        {
            return GetAsync<TExtension>(criteria).GetAwaiter().GetResult();
        }

        public Task<ResultPage<Composite<Rating, TExtension>>> GetAsync<TExtension>(CompositeCriteria<RatingFilter, TExtension> criteria) where TExtension : class
        {
            AssertParams.ForGet(criteria);
            return repository.GetAsync<TExtension>(criteria);
        }

        /// <summary>
        /// Marked obsolete in favour of RatingStatisticsService.Get. This overload still works, but
        /// it answers statistics queries through the rating repository rather than a statistics
        /// repository.
        /// </summary>
        [Obsolete("This API is deprecated. Please use: RatingStatisticsService:Get(Criteria<RatingStatisticsFilter> criteria)")]
        public ResultPage<RatingStatistics> Get(Criteria<RatingStatisticsFilter> criteria)
        {
            return GetAsync(criteria).GetAwaiter().GetResult();
        }

        [Obsolete("This API is deprecated. Please use: RatingStatisticsService:GetAsync(Criteria<RatingStatisticsFilter> criteria)")]
        public Task<ResultPage<RatingStatistics>> GetAsync(Criteria<RatingStatisticsFilter> criteria)
        {
            AssertParams.ForGet(criteria);
            return repository.GetAsync(criteria);
        }
    }
}
