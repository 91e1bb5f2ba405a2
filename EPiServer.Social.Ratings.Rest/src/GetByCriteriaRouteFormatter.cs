/*
 * Builds the relative route for searching ratings. WithRater, WithTargets and the inherited
 * setters write into the shared query string, which Build appends after a "?" only when it is not
 * empty.
 */
using System.Collections.Generic;
using System.Linq;
using EPiServer.Social.Common;
using EPiServer.Social.Common.Rest;

namespace EPiServer.Social.Ratings.Rest
{
	/// <summary>
	/// Builds a route for HTTP requests.
	/// </summary>
	public class GetByCriteriaRouteFormatter : CriteriaRouteFormatter
	{
        public GetByCriteriaRouteFormatter WithTargets(List<string> targets)
        {
			if (HasValidTargets(targets))
			{
				for (int t = 0; t < targets.Count; t++)
				{
					// Each target gets its own indexed key, so two targets become targets[0] and
					// targets[1].
					queryString["targets[" + t + "]"] = targets[t];
				}
			}
                    
            return this;
        }

        public GetByCriteriaRouteFormatter WithRater(string rater)
        {
            // Null, empty or whitespace-only raters add no rater key.
            if (!string.IsNullOrWhiteSpace(rater))
			{
				queryString["rater"] = rater;
			}

            return this;
        }

        public override string Build()
		{
			string route = "api/ratings";

			if (queryString.Count > 0)
			{
				route += "?" + queryString.ToString();
			}

			return route;
		}

        private bool HasValidTargets(List<string> targets)
        {
	        return targets != null && targets.Count() > 0; 
        }
    }
}
