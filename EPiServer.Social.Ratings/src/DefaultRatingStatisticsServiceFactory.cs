/*
 * Builds a rating statistics service on top of an HTTP repository. Create asks GetRepository for
 * the repository and wraps it in a RatingStatisticsService. GetRepository loads the social
 * configuration and reads the "Ratings" endpoint, the timeout, the application id and the secret.
 * From these it builds a client factory that carries an HMAC handler, and pairs it with a
 * statistics request factory. Every call to Create reloads configuration and builds a new
 * repository.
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
    /// Represents the default factory for instantiating a new rating statistics service.
    /// </summary>
    public class DefaultRatingStatisticsServiceFactory
    {
        /// <summary>
        /// Creates a new instance of the default rating statistics service.
        /// </summary>
        /// <returns>A new instance of the specified rating statistics service.</returns>
        public IRatingStatisticsService Create()
        {
            // GetRepository is virtual, so a subclass override decides what repository backs the
            // service, and configuration is read only if the base method runs.
            return new RatingStatisticsService(GetRepository());
        }

        /// <summary>
        /// Gets the rating statistics service repository.
        /// </summary>
        protected virtual IRatingStatisticsRepository GetRepository()
        {
            try
            {
                var socialConfiguration = SocialConfiguration.Load();
                var endpoint = socialConfiguration.GetEndpoint("Ratings");
                int timeout = socialConfiguration.Settings.Timeout;

                var applicationId = socialConfiguration.Authentication.ApplicationId;
                var secret = socialConfiguration.Authentication.Secret;

                var handler = new AuthenticatingMessageHandler(new HmacAuthenticationHeaderValueFactory(new HmacAlgorithm(applicationId, secret)));
                var httpClientFactory = new CachingHttpClientFactory(endpoint.Value, timeout, handler);
                var requestFactory = new RatingStatisticsRequestFactory();

                return new HttpRatingStatisticsRepository(httpClientFactory, requestFactory);
            }
            catch (ConfigurationErrorsException ex)
            {
                // Only configuration errors become SocialException, and only the inner message is
                // kept, not the exception itself; any other failure during loading or construction
                // propagates unchanged.
                throw new SocialException(string.Format("A service error occurred while attempting to retrieve configuration details from the application config: {0}", ex.Message));
            }
        }
    }
}
