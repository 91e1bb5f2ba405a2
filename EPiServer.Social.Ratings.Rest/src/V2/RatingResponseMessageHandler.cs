using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using EPiServer.Social.Common;
using EPiServer.Social.Common.Rest;
using EPiServer.Social.Common.Rest.Contracts;
using EPiServer.Social.Ratings.Core;
using EPiServer.Social.Ratings.Rest.Contracts;

namespace EPiServer.Social.Ratings.Rest.V2
{
    /// <summary>
    /// Handles concrete responses for supported operations of the rating service.
    /// </summary>
    public class RatingResponseMessageHandler : ResponseMessageHandler
    {
        /// <summary>
        /// Converts parsed reply bodies into SDK objects.
        /// </summary>
        private readonly RatingAdapter ratingAdapter;

        /// <summary>
        /// Creates an instance of the <see cref="RatingResponseMessageHandler"/> class.
        /// </summary>
        public RatingResponseMessageHandler()
        {
            this.ratingAdapter = new RatingAdapter();
        }

        /// <summary>
        /// Handles a concrete response for the <see cref="IRatingRequestFactory.Add(AddRequest)"/>
        /// operation.
        /// </summary>
        /// <param name="httpResponseMessage">The response message to handle.</param>
        /// <returns>A <see cref="Rating"/> instance.</returns>
        public async Task<Rating> HandleAdd(HttpResponseMessage httpResponseMessage)
        {
            // HandleUnsuccessful throws for every failure, so the code that reads the body below
            // runs only on success.
            if (this.WasUnsuccessful(httpResponseMessage))
            {
                await this.HandleUnsuccessful(httpResponseMessage).ConfigureAwait(false);
            }

            // The body is parsed only after the status check, so error bodies are never read as a
            // rating.
            var ratingResponse = await this.responseMessageAdapter.Adapt<RatingResponse>(httpResponseMessage).ConfigureAwait(false);
            var rating = this.ratingAdapter.Adapt(ratingResponse);

            return rating;
        }

        /// <summary>
        /// Handles a concrete response for the <see cref="IRatingRequestFactory.Add(AddRequest)"/>
        /// operation.
        /// </summary>
        /// <typeparam name="TExtension">The type of the extension.</typeparam>
        /// <param name="httpResponseMessage">The response message to handle.</param>
        /// <returns>A <see cref="Composite{TValue, TExtension}"/> instance.</returns>
        public async Task<Composite<Rating, TExtension>> HandleAdd<TExtension>(HttpResponseMessage httpResponseMessage)
            where TExtension : class
        {
            if (this.WasUnsuccessful(httpResponseMessage))
            {
                await this.HandleUnsuccessful(httpResponseMessage).ConfigureAwait(false);
            }

            var ratingResponse = await this.responseMessageAdapter.Adapt<RatingResponse>(httpResponseMessage).ConfigureAwait(false);
            // Replies without extension data produce a composite with a null extension.
            var composide = this.ratingAdapter.AdaptToComposite<TExtension>(ratingResponse);

            return composide;
        }

        /// <summary>
        /// Handles a concrete response for the <see cref="IRatingRequestFactory.Update(string, UpdateRequest)"/>
        /// operation.
        /// </summary>
        /// <param name="httpResponseMessage">The response message to handle.</param>
        /// <returns>A <see cref="Rating"/> instance.</returns>
        public async Task<Rating> HandleUpdate(HttpResponseMessage httpResponseMessage)
        {
            if (this.WasUnsuccessful(httpResponseMessage))
            {
                await this.HandleUnsuccessful(httpResponseMessage).ConfigureAwait(false);
            }

            var ratingResponse = await this.responseMessageAdapter.Adapt<RatingResponse>(httpResponseMessage).ConfigureAwait(false);
            var rating = this.ratingAdapter.Adapt(ratingResponse);

            return rating;
        }

        /// <summary>
        /// Handles a concrete response for the <see cref="IRatingRequestFactory.Update(string, UpdateRequest)"/>
        /// operation.
        /// </summary>
        /// <typeparam name="TExtension">The type of the extension.</typeparam>
        /// <param name="httpResponseMessage">The response message to handle.</param>
        /// <returns>A <see cref="Composite{TValue, TExtension}"/> instance.</returns>
        public async Task<Composite<Rating, TExtension>> HandleUpdate<TExtension>(HttpResponseMessage httpResponseMessage)
            where TExtension : class
        {
            if (this.WasUnsuccessful(httpResponseMessage))
            {
                await this.HandleUnsuccessful(httpResponseMessage).ConfigureAwait(false);
            }

            var ratingResponse = await this.responseMessageAdapter.Adapt<RatingResponse>(httpResponseMessage).ConfigureAwait(false);
            var composide = this.ratingAdapter.AdaptToComposite<TExtension>(ratingResponse);

            return composide;
        }

        /// <summary>
        /// Handles a concrete response for the <see cref="IRatingRequestFactory.Get(string, string)"/>
        /// operation.
        /// </summary>
        /// <param name="httpResponseMessage">The response message to handle.</param>
        /// <returns>A <see cref="Rating"/> instance.</returns>
        public async Task<Rating> HandleGetById(HttpResponseMessage httpResponseMessage)
        {
            if (this.WasUnsuccessful(httpResponseMessage))
            {
                await this.HandleUnsuccessful(httpResponseMessage).ConfigureAwait(false);
            }

            var ratingResponse = await this.responseMessageAdapter.Adapt<RatingResponse>(httpResponseMessage).ConfigureAwait(false);
            var rating = this.ratingAdapter.Adapt(ratingResponse);

            return rating;
        }

        /// <summary>
        /// Handles a concrete response for the <see cref="IRatingRequestFactory.Get(string, string)"/>
        /// operation.
        /// </summary>
        /// <typeparam name="TExtension">The type of the extension.</typeparam>
        /// <param name="httpResponseMessage">The response message to handle.</param>
        /// <returns>A <see cref="Composite{TValue, TExtension}"/> instance.</returns>
        public async Task<Composite<Rating, TExtension>> HandleGetById<TExtension>(HttpResponseMessage httpResponseMessage)
            where TExtension : class
        {
            if (this.WasUnsuccessful(httpResponseMessage))
            {
                await this.HandleUnsuccessful(httpResponseMessage).ConfigureAwait(false);
            }

            var ratingResponse = await this.responseMessageAdapter.Adapt<RatingResponse>(httpResponseMessage).ConfigureAwait(false);
            var composide = this.ratingAdapter.AdaptToComposite<TExtension>(ratingResponse);

            return composide;
        }

        /// <summary>
        /// Handles a concrete response for the <see cref="IRatingRequestFactory.Remove(string)"/>
        /// operation.
        /// </summary>
        /// <param name="httpResponseMessage">The response message to handle.</param>
        public async Task HandleRemove(HttpResponseMessage httpResponseMessage)
        {
            // Removal returns nothing on success. Only failures are surfaced, as exceptions.
            if (this.WasUnsuccessful(httpResponseMessage))
            {
                await this.HandleUnsuccessful(httpResponseMessage).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Handles a concrete response for the <see cref="IRatingRequestFactory.GetByCriteria(GetByCriteriaRequest)"/>
        /// operation.
        /// </summary>
        /// <param name="httpResponseMessage">The response message to handle.</param>
        /// <param name="pageInfo">The <see cref="PageInfo"/> of the search criteria.</param>
        /// <returns>A <see cref="ResultPage{TValue}"/> instance.</returns>
        public async Task<ResultPage<Rating>> HandleGetByCriteria(HttpResponseMessage httpResponseMessage, PageInfo pageInfo)
        {
            if (this.WasUnsuccessful(httpResponseMessage))
            {
                await this.HandleUnsuccessful(httpResponseMessage).ConfigureAwait(false);
            }

            // The caller's PageInfo is passed along because the reply does not echo the paging it
            // was asked for.
            var pagedRatingResponse = await this.responseMessageAdapter.Adapt<PagedResponse<RatingResponse>>(httpResponseMessage).ConfigureAwait(false);
            var resultPage = this.ratingAdapter.Adapt(pagedRatingResponse, pageInfo);

            return resultPage;
        }

        /// <summary>
        /// Handles a concrete response for the <see cref="IRatingRequestFactory.GetByCriteria(GetByCriteriaRequest)"/>
        /// operation.
        /// </summary>
        /// <typeparam name="TExtension">The type of the extension.</typeparam>
        /// <param name="httpResponseMessage">The response message to handle.</param>
        /// <param name="pageInfo">The <see cref="PageInfo"/> of the search criteria.</param>
        /// <returns>A <see cref="ResultPage{TValue}"/> instance.</returns>
        public async Task<ResultPage<Composite<Rating, TExtension>>> HandleGetByCriteria<TExtension>(HttpResponseMessage httpResponseMessage, PageInfo pageInfo)
            where TExtension : class
        {
            if (this.WasUnsuccessful(httpResponseMessage))
            {
                await this.HandleUnsuccessful(httpResponseMessage).ConfigureAwait(false);
            }

            var pagedRatingResponse = await this.responseMessageAdapter.Adapt<PagedResponse<RatingResponse>>(httpResponseMessage).ConfigureAwait(false);
            var resultPage = this.ratingAdapter.Adapt<TExtension>(pagedRatingResponse, pageInfo);

            return resultPage;
        }

        /// <summary>
        /// Handles an unsuccessful HTTP response message by throwing an appropriate exception.
        /// </summary>
        /// <param name="httpResponseMessage">The HTTP response message.</param>
        public override async Task HandleUnsuccessful(HttpResponseMessage httpResponseMessage)
        {
            // A 404 is always reported as a missing rating, before the body is read. Any error
            // body sent with it is therefore ignored.
            if (httpResponseMessage.StatusCode == HttpStatusCode.NotFound)
            {
                throw new RatingDoesNotExistException("Specified rating was not found.");
            }

            // The error body is parsed to tell a duplicate rating apart from other failures. A
            // null result is treated as a general failure.
            ErrorResponse errorResponse = await this.responseMessageAdapter.Adapt<ErrorResponse>(httpResponseMessage).ConfigureAwait(false);

            // The service marks a duplicate with this exact code. Any other code falls through to
            // the base handling.
            if (errorResponse != null && errorResponse.Code == "DUPLICATE_RATING")
            {
                throw new DuplicateRatingException(errorResponse.Message);
            }

            // All remaining failures get the base class's generic handling.
            await base.HandleUnsuccessful(httpResponseMessage).ConfigureAwait(false);
        }
    }
}
