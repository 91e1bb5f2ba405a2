/*
 * Declares the storage contract for ratings. It covers add, get by id, update from a current value
 * to a new value, remove, and paged queries by RatingFilter. Extension variants return Composite
 * pairs that hold the rating and caller-typed data. Each operation also has a Task-returning twin.
 * The statistics query is marked obsolete in favour of the statistics repository.
 */
namespace EPiServer.Social.Ratings.Core
{
    using System.Threading.Tasks;

    using EPiServer.Social.Common;

    public interface IRatingRepository
    {
        Rating Add(Rating rating);

        /// <summary>
        /// Takes both the current value and the new value. AssertParams.ForUpdate requires the id
        /// to be non-empty and both values to be non-null.
        /// </summary>
        Rating Update(RatingId id, RatingValue currentValue, RatingValue newValue);

        Rating Get(RatingId id);

        void Remove(RatingId id);

        /// <summary>
        /// TExtension is limited to reference types here. AssertParams.ForAdd&lt;TExtension&gt; has
        /// no such constraint and only rejects a null extension.
        /// </summary>
        Composite<Rating, TExtension> Add<TExtension>(Rating rating, TExtension extension) where TExtension : class;

        Composite<Rating, TExtension> Update<TExtension>(RatingId id, RatingValue currentValue, RatingValue newValue, TExtension extension) where TExtension : class;

        ResultPage<Rating> Get(Criteria<RatingFilter> criteria);

        Composite<Rating, TExtension> Get<TExtension>(RatingId id) where TExtension : class;

        ResultPage<Composite<Rating, TExtension>> Get<TExtension>(CompositeCriteria<RatingFilter, TExtension> criteria) where TExtension : class;

        /// <summary>
        /// Obsolete with only a message, so callers still compile but get a warning.
        /// </summary>
        [System.Obsolete("This API is deprecated. Please use: RatingStatisticsRepository:Get(Criteria<RatingStatisticsFilter> criteria)")]
        ResultPage<RatingStatistics> Get(Criteria<RatingStatisticsFilter> criteria);

        Task<Rating> AddAsync(Rating rating);

        Task<Composite<Rating, TExtension>> AddAsync<TExtension>(Rating rating, TExtension extension) where TExtension : class;

        Task<Rating> UpdateAsync(RatingId id, RatingValue currentValue, RatingValue newValue);

        Task<Composite<Rating, TExtension>> UpdateAsync<TExtension>(RatingId id, RatingValue currentValue, RatingValue newValue, TExtension extension) where TExtension : class;

        Task<Rating> GetAsync(RatingId id);

        Task RemoveAsync(RatingId id);

        Task<ResultPage<Rating>> GetAsync(Criteria<RatingFilter> criteria);

        Task<Composite<Rating, TExtension>> GetAsync<TExtension>(RatingId id) where TExtension : class;

        Task<ResultPage<Composite<Rating, TExtension>>> GetAsync<TExtension>(CompositeCriteria<RatingFilter, TExtension> criteria) where TExtension : class;

         [System.Obsolete("This API is deprecated. Please use: RatingStatisticsRepository:GetAsync(Criteria<RatingStatisticsFilter> criteria)")]
        Task<ResultPage<RatingStatistics>> GetAsync(Criteria<RatingStatisticsFilter> criteria);
    }
}
