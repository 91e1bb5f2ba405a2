/*
 * Returns the fixed collection route api/ratings, used to post new ratings.
 */
using EPiServer.Social.Common.Rest;

namespace EPiServer.Social.Ratings.Rest
{
	/// <summary>
	/// Builds a route for HTTP requests.
	/// </summary>
	public class AddRouteFormatter : RouteFormatter
	{
		public override string Build()
		{
			return "api/ratings";
		}
	}
}
