/*
 * Turns rating API HTTP responses into rating results or exceptions. Each Handle method first
 * calls the inherited WasUnsuccessful check, and on failure awaits HandleUnsuccessful.
 * HandleUnsuccessful maps a 404 to RatingDoesNotExistException and a DUPLICATE_RATING error code
 * to DuplicateRatingException, then leaves all other failures to the base handling. On success the
 * body is read through the inherited response message adapter as one RatingResponse or a paged set
 * of them. The single RatingAdapter held by the instance then turns that into a Rating, a
 * Composite with extension data, or a ResultPage. HandleRemove reads no body at all.
 */
namespace EPiServer.Social.Ratings.Rest
{
  using EPiServer.Social.Common;
  using EPiServer.Social.Common.Rest;
  using EPiServer.Social.Common.Rest.Contracts;
  using EPiServer.Social.Ratings.Core;
  using EPiServer.Social.Ratings.Rest.Contracts;
  using System.Net;
  using System.Net.Http;
  using System.Threading.Tasks;

  /// <summary>
  /// Handles HTTP response messages for rating API requests.
  /// </summary>
  public class RatingResponseMessageHandler : ResponseMessageHandler
  {
    /// <summary>
    /// Created once in the constructor and shared by every Handle method to turn the deserialized
    /// contracts into domain objects.
    /// </summary>
    private readonly RatingAdapter ratingAdapter;

    /// <summary>
    /// Creates a new RatingResponseMessageHandler instance.
    /// </summary>
    public RatingResponseMessageHandler()
    {
      this.ratingAdapter = new RatingAdapter();
    }

    /// <summary>
    /// Handles adding of a rating.
    /// </summary>
    /// <param name="httpResponseMessage">The corresponding http response message representing the response from the rating api.</param>
    /// <returns>When successful, the task result contains the rating that was added.</returns>
    public async Task<Rating> HandleAdd(HttpResponseMessage httpResponseMessage)
    {
      // Any exception thrown by HandleUnsuccessful propagates out of this method before the body
      // is read as a rating.
      if (this.WasUnsuccessful(httpResponseMessage))
      {
        await this.HandleUnsuccessful(httpResponseMessage).ConfigureAwait(false);
      }
      
      // Deserializes the body through the responseMessageAdapter inherited from
      // ResponseMessageHandler, and the rating adapter then maps the contract to a Rating.
      RatingResponse ratingResponse = await this.responseMessageAdapter.Adapt<RatingResponse>(httpResponseMessage).ConfigureAwait(false);
      return this.ratingAdapter.Adapt(ratingResponse);
    }

        /// <summary>
        /// Handles the received HttpResponseMessage to extract the Composite object inside the body.
        /// </summary>
    public async Task<Composite<Rating, TExtension>> HandleAdd<TExtension>(HttpResponseMessage httpResponseMessage) where TExtension : class
        {
            if (this.WasUnsuccessful(httpResponseMessage))
            {
                await this.HandleUnsuccessful(httpResponseMessage).ConfigureAwait(false);
            }

            RatingResponse ratingResponse = await this.responseMessageAdapter.Adapt<RatingResponse>(httpResponseMessage).ConfigureAwait(false);
            // Same flow as the non-generic HandleAdd, except that the adapter builds a Composite
            // pairing the Rating with extension data of type TExtension.
            return this.ratingAdapter.AdaptToComposite<TExtension>(ratingResponse);
        }

        /// <summary>
        /// Handles update of a rating.
        /// </summary>
        /// <param name="httpResponseMessage">The corresponding http response message representing the response from the rating api.</param>
        /// <returns>When successful, the task result contains the updated rating.</returns>
        public async Task<Rating> HandleUpdate(HttpResponseMessage httpResponseMessage)
    {
      if (this.WasUnsuccessful(httpResponseMessage))
      {
        await this.HandleUnsuccessful(httpResponseMessage).ConfigureAwait(false);
      }
      
      RatingResponse ratingResponse = await this.responseMessageAdapter.Adapt<RatingResponse>(httpResponseMessage).ConfigureAwait(false);
      // The service answers an update with the stored rating, which is converted exactly as in
      // HandleAdd.
      return this.ratingAdapter.Adapt(ratingResponse);
    }

        /// <summary>
        /// Handles the received HttpResponseMessage to extract the Composite object inside the body.
        /// </summary>
        public async Task<Composite<Rating, TExtension>> HandleUpdate<TExtension>(HttpResponseMessage httpResponseMessage) where TExtension : class
        {
            if (this.WasUnsuccessful(httpResponseMessage))
            {
                await this.HandleUnsuccessful(httpResponseMessage).ConfigureAwait(false);
            }

            RatingResponse ratingResponse = await this.responseMessageAdapter.Adapt<RatingResponse>(httpResponseMessage).ConfigureAwait(false);
            return this.ratingAdapter.AdaptToComposite<TExtension>(ratingResponse);
        }

        /// <summary>
        /// Handles retrieval of a singular rating.
        /// </summary>
        /// <param name="httpResponseMessage">The corresponding http response message representing the response from the rating api.</param>
        /// <returns>When successful, the task result contains the retrieved rating.</returns>
        public async Task<Rating> HandleGetById(HttpResponseMessage httpResponseMessage)
    {
      if (this.WasUnsuccessful(httpResponseMessage))
      {
        await this.HandleUnsuccessful(httpResponseMessage).ConfigureAwait(false);
      }
      
      RatingResponse ratingResponse = await this.responseMessageAdapter.Adapt<RatingResponse>(httpResponseMessage).ConfigureAwait(false);
      // A single rating is read the same way as for add and update, so all three share one
      // contract type.
      return this.ratingAdapter.Adapt(ratingResponse);
    }

        /// <summary>
        /// Handles the received HttpResponseMessage to extract the Composite object inside the body.
        /// </summary>
        public async Task<Composite<Rating, TExtension>> HandleGetById<TExtension>(HttpResponseMessage httpResponseMessage) where TExtension : class
        {
            if (this.WasUnsuccessful(httpResponseMessage))
            {
                await this.HandleUnsuccessful(httpResponseMessage).ConfigureAwait(false);
            }

            RatingResponse ratingResponse = await this.responseMessageAdapter.Adapt<RatingResponse>(httpResponseMessage).ConfigureAwait(false);
            // The generic form returns the rating together with its TExtension data as one
            // Composite.
            return this.ratingAdapter.AdaptToComposite<TExtension>(ratingResponse);
        }

        /// <summary>
        /// Handles removal of a rating.
        /// </summary>
        /// <param name="httpResponseMessage">The corresponding http response message representing the response from the rating api.</param>
        /// <returns>When successful, the task result contains nothing.</returns>
        public async Task HandleRemove(HttpResponseMessage httpResponseMessage)
    {
      // A successful removal carries nothing to parse, so the only work is turning a failure
      // status into an exception.
      if (this.WasUnsuccessful(httpResponseMessage))
      {
        await this.HandleUnsuccessful(httpResponseMessage).ConfigureAwait(false);
      }
    }

    /// <summary>
    /// Handles retrieval of ratings by criteria.
    /// </summary>
    /// <param name="httpResponseMessage">The corresponding http response message representing the response from the rating api.</param>
    /// <param name="pageInfo">The page info used when searching for ratings.</param>
    /// <returns>When successful, the task result contains a page containing a list of ratings matching the given criteria.</returns>
    public async Task<ResultPage<Rating>> HandleGetByCriteria(HttpResponseMessage httpResponseMessage, PageInfo pageInfo)
    {
      if (this.WasUnsuccessful(httpResponseMessage))
      {
        await this.HandleUnsuccessful(httpResponseMessage).ConfigureAwait(false);
      }

      PagedResponse<RatingResponse> pagedRatingResponse = await this.responseMessageAdapter.Adapt<PagedResponse<RatingResponse>>(httpResponseMessage).ConfigureAwait(false);
      // pageInfo comes from the caller's criteria, not from the response, and is handed to the
      // adapter alongside the paged body to build the ResultPage.
      return this.ratingAdapter.Adapt(pagedRatingResponse, pageInfo);
    }

    /// <summary>
    /// Handles the received HttpResponseMessage to extract the ResultPage object inside the body.
    /// </summary>
    public async Task<ResultPage<Composite<Rating, TExtension>>> HandleGetByCriteria<TExtension>(HttpResponseMessage httpResponseMessage, PageInfo pageInfo) where TExtension : class
        {
            if (this.WasUnsuccessful(httpResponseMessage))
            {
                await this.HandleUnsuccessful(httpResponseMessage).ConfigureAwait(false);
            }

            PagedResponse<RatingResponse> pagedRatingResponse = await this.responseMessageAdapter.Adapt<PagedResponse<RatingResponse>>(httpResponseMessage).ConfigureAwait(false);
            // Each item of the page becomes a Composite of Rating and TExtension rather than a
            // plain Rating.
            return this.ratingAdapter.Adapt<TExtension>(pagedRatingResponse, pageInfo);
        }

        /// <summary>
        /// Handles unsuccessful rating api http responses by throwing exceptions corresponding to error http codes.
        /// </summary>
        /// <param name="httpResponseMessage">The corresponding http response message representing the response from the rating api.</param>
        /// <returns>Returns nothing.</returns>
        public override async Task HandleUnsuccessful(HttpResponseMessage httpResponseMessage)
    {
      // Checked before the body is read, so any 404 becomes RatingDoesNotExistException whatever
      // error payload the service sent.
      if (httpResponseMessage.StatusCode == HttpStatusCode.NotFound)
      {
        throw new RatingDoesNotExistException("Specified rating was not found.");
      }

      // For other failures the body is read as an ErrorResponse, and the null check covers a body
      // that yields no error object.
      ErrorResponse errorResponse = await this.responseMessageAdapter.Adapt<ErrorResponse>(httpResponseMessage).ConfigureAwait(false);
      // The == comparison is an exact, case-sensitive string match, so only DUPLICATE_RATING in
      // this spelling maps to DuplicateRatingException, which carries the service's own message.
      if (errorResponse != null && errorResponse.Code == "DUPLICATE_RATING")
      {
        throw new DuplicateRatingException(errorResponse.Message);
      }

      // Every other status and error code is left to the base ResponseMessageHandler.
      await base.HandleUnsuccessful(httpResponseMessage).ConfigureAwait(false);
    }
  }
}
