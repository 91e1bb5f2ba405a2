/*
 * Relative paths for the ratings and rating statistics service endpoints.
 */
namespace EPiServer.Social.Ratings.Rest
{
    public static class RouteFormat
    {
        public const string Ratings = "api/ratings";
        public const string RatingStatistics = "api/ratingstatistics";
    }
}
