/*
 * Builds the route for fetching one rating as api/ratings/{id}, followed by any query keys set
 * through the inherited setters before Build.
 */
using EPiServer.Social.Common.Rest;

namespace EPiServer.Social.Ratings.Rest
{
	/// <summary>
	/// Builds a route for HTTP requests.
	/// </summary>
	public class GetByIdRouteFormatter : CriteriaRouteFormatter
	{
		private string id;

		public GetByIdRouteFormatter(string id)
		{
			this.id = id;
		}

		public override string Build()
		{
			string route = "api/ratings/" + id;

			if (queryString.Count > 0)
			{
				route += "?" + queryString.ToString();
			}

			return route;
		}
    }
}
