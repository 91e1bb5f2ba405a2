/*
 * Builds the relative statistics route. WithTargets and the inherited setters fill the shared
 * query string, and Build appends it only when it holds entries.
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
	public class GetStatisticsByCriteriaRouteFormatter : CriteriaRouteFormatter
	{
        public GetStatisticsByCriteriaRouteFormatter WithTargets(List<string> targets)
        {
			if (HasValidTargets(targets))
			{
				for (int t = 0; t < targets.Count; t++)
				{
					// Each target gets its own index-numbered key, so even duplicates are kept:
					// ["a","b"] gives targets[0]=a and targets[1]=b.
					queryString["targets[" + t + "]"] = targets[t];
				}
			}
                    
            return this;
        }

        public override string Build()
		{
			string route = "api/ratingstatistics";

			if (queryString.Count > 0)
			{
				route += "?" + queryString.ToString();
			}

			return route;
		}

        private bool HasValidTargets(List<string> targets)
        {
	        // A null or empty list adds no keys.
	        return targets != null && targets.Count() > 0; 
        }
    }
}
