/*
 * Builds a rating service backed by an HTTP repository. Create obtains the repository from the
 * overridable GetRepository and passes it to RatingService. GetRepository loads configuration for
 * the same "Ratings" endpoint that the statistics factory uses. It wires the HMAC handler, built
 * from the application id and secret, into the client factory along with the endpoint address and
 * the timeout. A rating request factory completes the HttpRatingRepository.
 */
using EPiServer.Social.Common;
using EPiServer.Social.Common.Rest;
using EPiServer.Social.Common.Rest.Configuration;
using EPiServer.Social.Ratings.Core;
using EPiServer.Social.Ratings.Rest;
using EPiServer.Social.Ratings.Rest.Contracts;
using EPiServer.Social.Ratings.Services;
using System.Configuration;
using System.Net.Http;

namespace EPiServer.Social.Ratings
{
    /// <summary>
    /// Represents the default factory for instantiating a new rating service.
    /// </summary>
    public class DefaultRatingServiceFactory
    {
        /// <summary>
        /// Creates a new instance of the default rating service.
        /// </summary>
        /// <returns>A new instance of the specified rating service.</returns>
        public IRatingService Create()
        {
            return new RatingService(GetRepository());
        }

        /// <summary>
        /// Gets the rating service repository.
        /// </summary>
        protected virtual IRatingRepository GetRepository()
        {
            try
            {
                var socialConfiguration = SocialConfiguration.Load();
                var endpoint = socialConfiguration.GetEndpoint("Ratings");
                int timeout = socialConfiguration.Settings.Timeout;

                var applicationId = socialConfiguration.Authentication.ApplicationId;
                var secret = socialConfiguration.Authentication.Secret;

                // The id and secret reach the HMAC algorithm only through this handler, so
                // requests sent by the client factory carry the configured credentials.
                var handler = new AuthenticatingMessageHandler(new HmacAuthenticationHeaderValueFactory(new HmacAlgorithm(applicationId, secret)));
                var httpClientFactory = new CachingHttpClientFactory(endpoint.Value, timeout, handler);
                var requestFactory = new RatingRequestFactory();

                return new HttpRatingRepository(httpClientFactory, requestFactory);
            }
            catch (ConfigurationErrorsException ex)
            {
                // ConfigurationErrorsException is rewrapped with its message alone, while other
                // exceptions escape as they are.
                throw new SocialException(string.Format("A service error occurred while attempting to retrieve configuration details from the application config: {0}", ex.Message));
            }
        }
    }
}
