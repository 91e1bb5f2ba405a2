/*
 * Builds the route for updating one rating as api/ratings/{id}, the same path the remove route
 * builds.
 */
using EPiServer.Social.Common.Rest;

namespace EPiServer.Social.Ratings.Rest
{
	/// <summary>
	/// Builds a route for HTTP requests.
	/// </summary>
	public class UpdateRouteFormatter : RouteFormatter
	{
		private string id;

		public UpdateRouteFormatter(string id)
		{
			this.id = id;
		}

		public override string Build()
		{
			return "api/ratings/" + id;
		}
	}
}
