/*
 * Builds HttpRequestMessage objects for the rating statistics endpoints. GetStatisticsByCriteria
 * turns a criteria request into a GET whose route the formatter assembles from the targets,
 * paging, sort, extension type and filter values. Update builds a PUT to the target's statistics
 * route, with the update request serialized as JSON in the body. The only state is a
 * FilterExpressionAdapter that turns the extension filter into its route form.
 */
namespace EPiServer.Social.Ratings.Rest
{
  using EPiServer.Social.Common;
  using EPiServer.Social.Common.Rest;
  using EPiServer.Social.Ratings.Rest.Contracts;
  using System.Net.Http;

  /// <summary>
  /// RatingStatistics api request factory.
  /// </summary>
  public class RatingStatisticsRequestFactory : IRatingStatisticsRequestFactory
  {
    /// <summary>
    /// Converts an extension filter expression into the string form that the route formatter
    /// accepts.
    /// </summary>
    private FilterExpressionAdapter filterExpressionAdapter;

    /// <summary>
    /// Creates a new RatingStatisticsRequestFactory instance.
    /// </summary>
    public RatingStatisticsRequestFactory()
    {
      this.filterExpressionAdapter = new FilterExpressionAdapter();
    }

    /// <summary>
    /// Creates a REST request for finding RatingStatistic entities based on matching criteria.
    /// </summary>
    /// <param name="request">Service request containing criteria.</param>
    /// <returns>Corresponding http request message.</returns>
    public HttpRequestMessage GetStatisticsByCriteria(GetStatisticsByCriteriaRequest request)
    {
      GetStatisticsByCriteriaRouteFormatter routeFormatter = new GetStatisticsByCriteriaRouteFormatter();
      // Both branches set the same values, and only the extension filter differs: it is the
      // adapted expression when one is given and an empty string when it is null.
      if (request.ExtensionFilter != null)
      {
        // Offset and Size go into the route as strings, for example an offset of 20 becomes "20".
        routeFormatter = routeFormatter
          .WithTargets(request.Targets)
          .WithOffset(request.Offset.ToString())
          .WithExtensionFilter(this.filterExpressionAdapter.Adapt(request.ExtensionFilter))
          .WithExtensionType(request.ExtensionType)
          .WithIncludeSubclasses(request.IncludeSubclasses)
          .WithSize(request.Size.ToString())
          .WithCalculateTotalCount(request.CalculateTotalCount)
          .WithSort(request.Sort);
      }
      else
      {
        routeFormatter = routeFormatter
          .WithTargets(request.Targets)
          .WithOffset(request.Offset.ToString())
          .WithExtensionFilter(string.Empty)
          .WithExtensionType(request.ExtensionType)
          .WithIncludeSubclasses(request.IncludeSubclasses)
          .WithSize(request.Size.ToString())
          .WithCalculateTotalCount(request.CalculateTotalCount)
          .WithSort(request.Sort);
      }

      return new HttpRequestMessage(HttpMethod.Get, routeFormatter.Build());
    }

        /// <summary>
        /// Create the Update Request.
        /// </summary>
        public HttpRequestMessage Update(Reference target, UpdateRatingStatisticsRequest request)
        {
            // The target's Id alone selects the route, and the extension data travels in the body.
            UpdateStatisticsRouteFormatter routeFormatter = new UpdateStatisticsRouteFormatter(target.Id);
            HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Put, routeFormatter.Build());
            // The request object is serialized by the JSON formatter when the content is sent, and
            // disposing the message also disposes this content.
            requestMessage.Content = new ObjectContent(typeof(UpdateRatingStatisticsRequest), request, new System.Net.Http.Formatting.JsonMediaTypeFormatter());
            return requestMessage;
        }
  }
}
