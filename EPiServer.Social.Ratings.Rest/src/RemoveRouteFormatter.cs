/*
 * Builds the route for deleting one rating as api/ratings/{id}, with no query string; a null id
 * gives api/ratings/.
 */
using EPiServer.Social.Common.Rest;

namespace EPiServer.Social.Ratings.Rest
{
	/// <summary>
	/// Builds a route for HTTP requests.
	/// </summary>
	public class RemoveRouteFormatter : RouteFormatter
	{
		private string id;

		public RemoveRouteFormatter(string id)
		{
			this.id = id;
		}

		public override string Build()
		{
			return "api/ratings/" + id;
		}
	}
}
