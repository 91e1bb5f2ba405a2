/*
 * Stand-in for the REST helpers of the maker's common social library (EPiServer.Social.Common.Rest),
 * which no registry serves here: route building, the HTTP client with its HMAC authentication, and
 * the adapters between the common types, their contracts and HTTP messages. Only the members that
 * the ratings parts call are written.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using EPiServer.Social.Common.Rest.Contracts;
using Newtonsoft.Json;

namespace EPiServer.Social.Common.Rest
{
    public abstract class RouteFormatter
    {
        /// <summary>
        /// Builds the route relative to the service's endpoint address.
        /// </summary>
        public abstract string Build();
    }

    /// <summary>
    /// A route that carries criteria in its query string. The setters are the extension methods
    /// of CriteriaRouteFormatterExtensions, so that each hands back the caller's own formatter type;
    /// they stand in the enclosing namespace EPiServer.Social, which every caller sees without a using.
    /// </summary>
    public abstract class CriteriaRouteFormatter : RouteFormatter
    {
        protected NameValueCollection queryString = HttpUtility.ParseQueryString(string.Empty);

        internal void Set(string key, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                this.queryString[key] = value;
            }
        }
    }

    public interface IHttpClientFactory
    {
        HttpClient Create();
    }

    /// <summary>
    /// Hands out one HttpClient, made on first use, addressed to the endpoint and sending through
    /// the given handler.
    /// </summary>
    public class CachingHttpClientFactory : IHttpClientFactory
    {
        private readonly Lazy<HttpClient> client;

        public CachingHttpClientFactory(string endpoint, int timeoutSeconds, DelegatingHandler handler)
        {
            this.client = new Lazy<HttpClient>(() =>
            {
                handler.InnerHandler = handler.InnerHandler ?? new HttpClientHandler();
                return new HttpClient(handler)
                {
                    BaseAddress = new Uri(endpoint),
                    Timeout = TimeSpan.FromSeconds(timeoutSeconds),
                };
            });
        }

        public HttpClient Create()
        {
            return this.client.Value;
        }
    }

    /// <summary>
    /// Signs the text of a request with HMAC-SHA256, keyed by the application's secret.
    /// </summary>
    public class HmacAlgorithm
    {
        private readonly byte[] key;

        public HmacAlgorithm(string applicationId, string secret)
        {
            this.ApplicationId = applicationId;
            this.key = Encoding.UTF8.GetBytes(secret);
        }

        public string ApplicationId { get; private set; }

        /// <summary>
        /// The signed text is the method, the path and query, and the SHA-256 hash of the body,
        /// one per line.
        /// </summary>
        public string Sign(string method, string pathAndQuery, byte[] body)
        {
            var text = string.Join("\n", method.ToUpperInvariant(), pathAndQuery, Convert.ToBase64String(SHA256.HashData(body)));
            return Convert.ToBase64String(HMACSHA256.HashData(this.key, Encoding.UTF8.GetBytes(text)));
        }
    }

    /// <summary>
    /// Makes the Authorization header "Hmac {application id}:{signature}" for a request.
    /// </summary>
    public class HmacAuthenticationHeaderValueFactory
    {
        public const string Scheme = "Hmac";

        private readonly HmacAlgorithm algorithm;

        public HmacAuthenticationHeaderValueFactory(HmacAlgorithm algorithm)
        {
            this.algorithm = algorithm;
        }

        public async Task<AuthenticationHeaderValue> Create(HttpRequestMessage request)
        {
            var body = request.Content == null ? new byte[0] : await request.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            var signature = this.algorithm.Sign(request.Method.Method, request.RequestUri.PathAndQuery, body);
            return new AuthenticationHeaderValue(Scheme, this.algorithm.ApplicationId + ":" + signature);
        }
    }

    public class AuthenticatingMessageHandler : DelegatingHandler
    {
        private readonly HmacAuthenticationHeaderValueFactory headerValueFactory;

        public AuthenticatingMessageHandler(HmacAuthenticationHeaderValueFactory headerValueFactory)
        {
            this.headerValueFactory = headerValueFactory;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.Headers.Authorization = await this.headerValueFactory.Create(request).ConfigureAwait(false);
            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }

    public class ResponseMessageAdapter
    {
        /// <summary>
        /// Reads the JSON body as a T; an empty body gives the default of T.
        /// </summary>
        public async Task<T> Adapt<T>(HttpResponseMessage message)
        {
            var body = message.Content == null ? null : await message.Content.ReadAsStringAsync().ConfigureAwait(false);
            return string.IsNullOrWhiteSpace(body) ? default(T) : JsonConvert.DeserializeObject<T>(body);
        }
    }

    public abstract class ResponseMessageHandler
    {
        protected readonly ResponseMessageAdapter responseMessageAdapter = new ResponseMessageAdapter();

        public bool WasUnsuccessful(HttpResponseMessage message)
        {
            return !message.IsSuccessStatusCode;
        }

        public virtual async Task HandleUnsuccessful(HttpResponseMessage message)
        {
            var error = await this.responseMessageAdapter.Adapt<ErrorResponse>(message).ConfigureAwait(false);
            throw new SocialException(string.Format(
                "The service answered {0} ({1}): {2}",
                (int)message.StatusCode,
                message.StatusCode,
                error == null ? message.ReasonPhrase : error.Message));
        }
    }

    public class FilterExpressionAdapter
    {
        public FilterExpressionContract Adapt(FilterExpression expression)
        {
            return new FilterExpressionContract
            {
                Field = expression.Field.Name,
                Value = Convert.ToString(expression.Value, CultureInfo.InvariantCulture),
            };
        }

        /// <summary>
        /// The query text of a filter is its contract as JSON.
        /// </summary>
        public string Adapt(FilterExpressionContract contract)
        {
            return JsonConvert.SerializeObject(contract);
        }
    }

    /// <summary>
    /// Turns an order into sort text such as "created:desc,value:asc", naming each field as the
    /// service does.
    /// </summary>
    public class SortInfoAdapter
    {
        private readonly Dictionary<SortField, string> fieldNames;

        public SortInfoAdapter(Dictionary<SortField, string> fieldNames)
        {
            this.fieldNames = fieldNames;
        }

        public string Adapt(IEnumerable<SortInfo> orderBy)
        {
            return string.Join(",", orderBy.Select(s => this.fieldNames[s.Field] + (s.Ascending ? ":asc" : ":desc")));
        }
    }

    public class ExtensionRequestAdapter
    {
        public ExtensionRequest AdaptToExtensionRequest<TExtension>(TExtension extension)
        {
            var baseTypes = new List<string>();
            for (var type = extension.GetType().BaseType; type != null && type != typeof(object); type = type.BaseType)
            {
                baseTypes.Add(type.FullName);
            }

            return new ExtensionRequest { Type = extension.GetType().FullName, BaseTypes = baseTypes, Data = extension };
        }

        public string AdaptToExtensionType<TExtension>()
        {
            return typeof(TExtension).FullName;
        }
    }

    public class ExtensionResponseAdapter
    {
        public TExtension AdaptFromExtensionResponse<TExtension>(ExtensionResponse response)
        {
            return response.Data.ToObject<TExtension>();
        }
    }
}

namespace EPiServer.Social
{
    using EPiServer.Social.Common.Rest;

    public static class CriteriaRouteFormatterExtensions
    {
        public static T WithOffset<T>(this T formatter, string offset) where T : CriteriaRouteFormatter
        {
            formatter.Set("offset", offset);
            return formatter;
        }

        public static T WithSize<T>(this T formatter, string size) where T : CriteriaRouteFormatter
        {
            formatter.Set("size", size);
            return formatter;
        }

        public static T WithCalculateTotalCount<T>(this T formatter, bool calculateTotalCount) where T : CriteriaRouteFormatter
        {
            formatter.Set("calculateTotalCount", calculateTotalCount ? "true" : null);
            return formatter;
        }

        public static T WithSort<T>(this T formatter, string sort) where T : CriteriaRouteFormatter
        {
            formatter.Set("sort", sort);
            return formatter;
        }

        public static T WithExtensionType<T>(this T formatter, string extensionType) where T : CriteriaRouteFormatter
        {
            formatter.Set("extensionType", extensionType);
            return formatter;
        }

        public static T WithExtensionFilter<T>(this T formatter, string extensionFilter) where T : CriteriaRouteFormatter
        {
            formatter.Set("extensionFilter", extensionFilter);
            return formatter;
        }

        public static T WithIncludeSubclasses<T>(this T formatter, bool includeSubclasses) where T : CriteriaRouteFormatter
        {
            formatter.Set("includeSubclasses", includeSubclasses ? "true" : null);
            return formatter;
        }
    }
}
