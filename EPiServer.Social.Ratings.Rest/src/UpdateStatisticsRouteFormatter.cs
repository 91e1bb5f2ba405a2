/*
 * Builds the statistics update route by appending the target unchanged to api/ratingstatistics/.
 * For example, target t1 gives api/ratingstatistics/t1, with no query string.
 */
using EPiServer.Social.Common.Rest;

namespace EPiServer.Social.Ratings.Rest
{
	/// <summary>
	/// Builds a route for HTTP requests.
	/// </summary>
	public class UpdateStatisticsRouteFormatter : RouteFormatter
	{
		private string target;

		public UpdateStatisticsRouteFormatter(string target)
		{
			this.target = target;
		}

		public override string Build()
		{
			return "api/ratingstatistics/" + target;
		}
	}
}
