namespace EPiServer.Social.Ratings.Core
{
    using System.Threading.Tasks;

    using EPiServer.Social.Common;

    /// <summary>Defines the functionality of a service for working with ratings.</summary>
    public interface IRatingService
    {
        /// <summary>Adds a new rating based on the given criteria.</summary>
        /// <param name="rating">The requested rating.</param>
        Rating Add(Rating rating);

        /// <summary>Asynchronously adds a new rating based on the given criteria.</summary>
        /// <param name="rating">The requested rating.</param>
        Task<Rating> AddAsync(Rating rating);

        /// <summary>Adds a new rating based on the given criteria and extension data.</summary>
        /// <param name="rating">The requested rating.</param>
        Composite<Rating, TExtension> Add<TExtension>(Rating rating, TExtension extension) where TExtension : class;

        /// <summary>Asynchronously adds a new rating based on the given criteria and extension data.</summary>
        /// <param name="rating">The requested rating.</param>
        Task<Composite<Rating, TExtension>> AddAsync<TExtension>(Rating rating, TExtension extension) where TExtension : class;

        /// <summary>Updates the value of the rating with the given <paramref name="id"/>.</summary>
        /// <param name="id">Rating id.</param>
        /// <param name="currentValue">Current rating value.</param>
        /// <param name="newValue">New rating value.</param>
        Rating Update(RatingId id, RatingValue currentValue, RatingValue newValue);

        /// <summary>Asynchronously updates the value of the rating with the given <paramref name="id"/>.</summary>
        /// <param name="id">Rating id.</param>
        /// <param name="currentValue">Current rating value.</param>
        /// <param name="newValue">New rating value.</param>
        Task<Rating> UpdateAsync(RatingId id, RatingValue currentValue, RatingValue newValue);

        /// <summary>Updates the value of the rating with the given <paramref name="id"/> and saves the <paramref name="extension"/>.</summary>
        /// <param name="id">Rating id.</param>
        /// <param name="currentValue">Current rating value.</param>
        /// <param name="newValue">New rating value.</param>
        /// <param name="extension">Extension data for the rating.</param>
        Composite<Rating, TExtension> Update<TExtension>(RatingId id, RatingValue currentValue, RatingValue newValue, TExtension extension) where TExtension : class;

        /// <summary>Asynchronously updates the value of the rating with the given <paramref name="id"/> and saves the <paramref name="extension"/>.</summary>
        /// <param name="id">Rating id.</param>
        /// <param name="currentValue">Current rating value.</param>
        /// <param name="newValue">New rating value.</param>
        /// <param name="extension">Extension data for rating.</param>
        Task<Composite<Rating, TExtension>> UpdateAsync<TExtension>(RatingId id, RatingValue currentValue, RatingValue newValue, TExtension extension) where TExtension : class;

        /// <summary>Removes the specified rating.</summary>
        /// <param name="id">Rating to remove.</param>
        void Remove(RatingId id);

        /// <summary>Asynchronously removes the specified rating.</summary>
        /// <param name="id">Rating to remove.</param>
        Task RemoveAsync(RatingId id);

        /// <summary>Gets ratings based on the supplied id.</summary>
        /// <param name="id">Rating id.</param>
        /// <returns>Rating entry.</returns>
        Rating Get(RatingId id);

        /// <summary>Asynchrounously gets ratings based on the supplied id.</summary>
        /// <param name="id">Rating id.</param>
        /// <returns>Rating entry.</returns>
        Task<Rating> GetAsync(RatingId id);

        /// <summary>Gets ratings based on the supplied criteria.</summary>
        /// <param name="criteria">Constraints for the ratings to be retrieved.</param>
        /// <returns>A result page of ratings.</returns>
        ResultPage<Rating> Get(Criteria<RatingFilter> criteria);

        /// <summary>Asynchronously gets ratings based on the supplied criteria.</summary>
        /// <param name="criteria">Constraints for the ratings to be retrieved.</param>
        /// <returns>A result page of ratings.</returns>
        Task<ResultPage<Rating>> GetAsync(Criteria<RatingFilter> criteria);

        /// <summary>Gets the rating and saved extension data for the specified rating.</summary>
        /// <param name="id">Rating to retrieve.</param>
        /// <return>The rating and the extension data.</return>
        Composite<Rating, TExtension> Get<TExtension>(RatingId id) where TExtension : class;

        /// <summary>Asynchronously gets the rating and saved extension data for the specified rating.</summary>
        /// <param name="id">Rating to retrieve.</param>
        /// <return>The rating and the extension data.</return>
        Task<Composite<Rating, TExtension>> GetAsync<TExtension>(RatingId id) where TExtension : class;

        /// <summary>Gets ratings and extension data based on the supplied criteria.</summary>
        /// <param name="criteria">Constraints for the ratings and extension data to be retrieved.</param>
        /// <returns>A result page of ratings and extension data.</returns>
        ResultPage<Composite<Rating, TExtension>> Get<TExtension>(CompositeCriteria<RatingFilter, TExtension> criteria) where TExtension : class;

        /// <summary>Asynchronously gets ratings and extension data based on the supplied criteria.</summary>
        /// <param name="criteria">Constraints for the ratings and extension data to be retrieved.</param>
        /// <returns>A result page of ratings and extension data.</returns>
        Task<ResultPage<Composite<Rating, TExtension>>> GetAsync<TExtension>(CompositeCriteria<RatingFilter, TExtension> criteria) where TExtension : class;

        /// <summary>Gets rating statistics based on the supplied-one or more-targets.</summary>
        /// <param name="criteria">Constraints for the rating statistics to be retrieved.</param>
        /// <returns>A result page of rating statistics.</returns>
        [System.Obsolete("This API is deprecated. Please use: RatingStatisticsService:Get(Criteria<RatingStatisticsFilter> criteria)")]
        ResultPage<RatingStatistics> Get(Criteria<RatingStatisticsFilter> criteria);

        /// <summary>Asynchronously gets rating statistics based on the supplied-one or more-targets.</summary>
        /// <param name="criteria">Constraints for the rating statistics to be retrieved.</param>
        /// <returns>A result page of rating statistics.</returns>
        [System.Obsolete("This API is deprecated. Please use: RatingStatisticsService:GetAsync(Criteria<RatingStatisticsFilter> criteria)")]
        Task<ResultPage<RatingStatistics>> GetAsync(Criteria<RatingStatisticsFilter> criteria);
    }
}
