using System.Linq;
using EPiServer.Social.Common;
using EPiServer.Social.Common.Rest;
using EPiServer.Social.Ratings.Core;
using EPiServer.Social.Ratings.Rest.Contracts;

namespace EPiServer.Social.Ratings.Rest
{
    /// <summary>
    /// Contains methods for adapting Ratings to a representation that is consumable over a REST API.
    /// </summary>
    public class RatingAdapter
    {
        /// <summary>
        /// The response adapter is used only to turn the reply's extension into TExtension; the
        /// request adapter is set here but used by no method in this class.
        /// </summary>
        private readonly ExtensionResponseAdapter extensionResponseAdapter;
        private readonly ExtensionRequestAdapter extensionRequestAdapter;

        /// <summary>
        /// Creates a new instance of the <see cref="RatingAdapter"/> class.
        /// </summary>
        public RatingAdapter()
        {
            this.extensionResponseAdapter = new ExtensionResponseAdapter();
            this.extensionRequestAdapter = new ExtensionRequestAdapter();
        }

        /// <summary>
        /// Adapts the given <see cref="Rating"/> to an <see cref="AddRequest"/> for submitting over a REST API.
        /// </summary>
        /// <param name="rating">The <see cref="Rating"/> to adapt.</param>
        /// <returns>An <see cref="AddRequest"/> instance.</returns>
        public AddRequest Adapt(Rating rating)
        {
            // Reference values are sent as their string forms. The RatingValue is unwrapped to its
            // plain number, so the service receives a bare value rather than the wrapper object.
            var request = new AddRequest
            {
                Rater = rating.Rater.ToString(),
                Value = rating.Value.Value,
                Target = rating.Target.ToString(),
            };

            return request;
        }

        /// <summary>
        /// Adapts the given <see cref="RatingResponse"/> received over a REST API to a <see cref="Rating"/> instance.
        /// </summary>
        /// <param name="response">The <see cref="RatingResponse"/> to adapt.</param>
        /// <returns>A <see cref="Rating"/> instance.</returns>
        public Rating Adapt(RatingResponse response)
        {
            // Every field of the rating, including the Created and Modified times, comes from the
            // service's reply. The result therefore reflects what the service stored, not what the
            // caller sent.
            var rating = new Rating(
                RatingId.Create(response.Id),
                Common.Reference.Create(response.Rater),
                Common.Reference.Create(response.Target),
                new RatingValue(response.Value),
                response.Created,
                response.Modified);

            return rating;
        }

        /// <summary>
        /// Adapts the given <see cref="RatingResponse"/> received over a REST API to a <see cref="Composite{TValue, TExtension}"/> instance.
        /// </summary>
        /// <typeparam name="TExtension">The type of the extension data associated with the rating.</typeparam>
        /// <param name="response">The rating to adapt.</param>
        /// <returns>A <see cref="Composite{TValue, TExtension}"/> instance.</returns>
        public Composite<Rating, TExtension> AdaptToComposite<TExtension>(RatingResponse response)
            where TExtension : class
        {
            var rating = Adapt(response);
            // A reply without extension data yields a composite whose extension is null. No
            // conversion is attempted on a missing extension, so callers must expect a null
            // extension.
            var extension = this.HasExtension(response)
                            ? this.extensionResponseAdapter.AdaptFromExtensionResponse<TExtension>(response.Extension)
                            : default(TExtension);

            var composite = new Composite<Rating, TExtension>(rating, extension);

            return composite;
        }

        /// <summary>
        /// Adapts the current and new rating values to an <see cref="UpdateRequest" />
        /// </summary>
        /// <param name="currentValue">The current rating.</param>
        /// <param name="newValue">The new rating.</param>
        /// <returns>An <see cref="UpdateRequest"/> instance.</returns>
        public UpdateRequest Adapt(RatingValue currentValue, RatingValue newValue)
        {
            // Both the current and the new value are sent. The service can then compare the
            // current value with what it has stored before it applies the new one.
            var request = new UpdateRequest
            {
                CurrentValue = currentValue.Value,
                NewValue = newValue.Value,
            };

            return request;
        }

        /// <summary>
        /// Adapts the given <see cref="PagedResponse{T}"/>" to a <see cref="ResultPage{TValue}"/>.
        /// </summary>
        /// <param name="pagedRatingResponse">Paged rating response.</param>
        /// <param name="pageInfo">Page information.</param>
        /// <returns>A <see cref="ResultPage{TValue}"/> instance.</returns>
        public ResultPage<Rating> Adapt(PagedResponse<RatingResponse> pagedRatingResponse, PageInfo pageInfo)
        {
            // Results are mapped lazily through Select, so each rating is converted when the page
            // is enumerated rather than here. The caller's PageInfo is passed through unchanged,
            // because the reply carries only TotalCount and HasMore.
            var resultPage = new ResultPage<Rating>(
                pagedRatingResponse.Results.Select(this.Adapt),
                pagedRatingResponse.TotalCount,
                pageInfo,
                pagedRatingResponse.HasMore);

            return resultPage;
        }

        /// <summary>
        /// Adapts the given <see cref="PagedResponse{T}"/>" to a <see cref="ResultPage{TValue}"/>.
        /// </summary>
        /// <typeparam name="TExtension">The type of the extension data.</typeparam>
        /// <param name="pagedRatingResponse">The paged rating responses to adapt.</param>
        /// <param name="pageInfo">Page information.</param>
        /// <returns>A <see cref="ResultPage{TValue}"/> instance.</returns>
        public ResultPage<Composite<Rating, TExtension>> Adapt<TExtension>(PagedResponse<RatingResponse> pagedRatingResponse, PageInfo pageInfo)
            where TExtension : class
        {
            // Each item goes through AdaptToComposite, so items without an extension get a null
            // extension rather than failing.
            var resultPage = new ResultPage<Composite<Rating, TExtension>>(
                pagedRatingResponse.Results.Select(this.AdaptToComposite<TExtension>),
                pagedRatingResponse.TotalCount,
                pageInfo,
                pagedRatingResponse.HasMore);

            return resultPage;
        }

        private bool HasExtension(RatingResponse response)
        {
            return response.Extension != null;
        }
    }
}
