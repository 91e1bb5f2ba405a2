/*
 * Stand-in for the remote ratings REST service, which can't be had here. It keeps ratings and the
 * extension data of rating statistics in memory, checks each request's HMAC signature, and answers
 * the routes that the client library builds. Start it with
 *   dotnet run --project stubs/RatingsService -- --urls http://127.0.0.1:5080 --ApplicationId {id} --Secret {secret}
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using EPiServer.Social.Common.Rest;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Configuration;

namespace RatingsService
{
    public record ExtensionBody(string Type, List<string> BaseTypes, JsonElement Data);

    public record AddBody(string Rater, string Target, int Value, ExtensionBody Extension);

    public record UpdateBody(int CurrentValue, int NewValue, ExtensionBody Extension);

    public record StatisticsBody(ExtensionBody Extension);

    public class StoredRating
    {
        public string Id { get; set; }
        public string Rater { get; set; }
        public string Target { get; set; }
        public int Value { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
        public ExtensionBody Extension { get; set; }
    }

    public class StoredStatistics
    {
        public string Id { get; set; }
        public string Target { get; set; }
        public long Sum { get; set; }
        public long TotalCount { get; set; }
        public double Mean { get { return this.TotalCount == 0 ? 0 : (double)this.Sum / this.TotalCount; } }
        public ExtensionBody Extension { get; set; }
    }

    public static class RatingsServer
    {
        public static void Main(string[] args)
        {
            Create(args).Run();
        }

        public static WebApplication Create(string[] args)
        {
            var app = WebApplication.CreateBuilder(args).Build();
            var algorithm = new HmacAlgorithm(app.Configuration["ApplicationId"], app.Configuration["Secret"] ?? string.Empty);
            var ratings = new List<StoredRating>();
            var statisticsExtensions = new Dictionary<string, ExtensionBody>();

            app.Use(async (context, next) =>
            {
                if (!await IsSigned(context.Request, algorithm))
                {
                    await Error(StatusCodes.Status401Unauthorized, "UNAUTHORIZED", "The request is not signed by a known application.").ExecuteAsync(context);
                    return;
                }

                await next(context);
            });

            app.MapPost("api/ratings", (AddBody body) =>
            {
                lock (ratings)
                {
                    if (ratings.Any(r => r.Rater == body.Rater && r.Target == body.Target))
                    {
                        return Error(StatusCodes.Status409Conflict, "DUPLICATE_RATING", "A rating already exists for the specified combination of target and rater");
                    }

                    var now = DateTime.UtcNow;
                    var rating = new StoredRating { Id = Guid.NewGuid().ToString("N"), Rater = body.Rater, Target = body.Target, Value = body.Value, Created = now, Modified = now, Extension = body.Extension };
                    ratings.Add(rating);
                    return Results.Ok(Respond(rating, body.Extension == null ? null : body.Extension.Type, false));
                }
            });

            app.MapGet("api/ratings/{id}", (string id, string extensionType) =>
            {
                lock (ratings)
                {
                    var rating = ratings.FirstOrDefault(r => r.Id == id);
                    return rating == null ? NotFound("rating") : Results.Ok(Respond(rating, extensionType, true));
                }
            });

            app.MapPut("api/ratings/{id}", (string id, UpdateBody body) =>
            {
                lock (ratings)
                {
                    var rating = ratings.FirstOrDefault(r => r.Id == id);
                    if (rating == null)
                    {
                        return NotFound("rating");
                    }

                    if (rating.Value != body.CurrentValue)
                    {
                        return Error(StatusCodes.Status409Conflict, "RATING_VALUE_CHANGED", "The current value given is not the stored value of the rating.");
                    }

                    rating.Value = body.NewValue;
                    rating.Modified = DateTime.UtcNow;
                    rating.Extension = body.Extension ?? rating.Extension;
                    return Results.Ok(Respond(rating, body.Extension == null ? null : body.Extension.Type, false));
                }
            });

            app.MapDelete("api/ratings/{id}", (string id) =>
            {
                lock (ratings)
                {
                    return ratings.RemoveAll(r => r.Id == id) == 0 ? NotFound("rating") : Results.Ok();
                }
            });

            app.MapGet("api/ratings", (HttpRequest request, string rater) =>
            {
                lock (ratings)
                {
                    var targets = Targets(request);
                    var matches = ratings.Where(r => (string.IsNullOrEmpty(rater) || r.Rater == rater) && (targets.Count == 0 || targets.Contains(r.Target)));
                    var extensionType = request.Query["extensionType"].ToString();
                    return Page(request, matches.Where(r => Matches(r.Extension, request)), r => Respond(r, extensionType, true), SortKey);
                }
            });

            app.MapGet("api/ratingstatistics", (HttpRequest request) =>
            {
                lock (ratings)
                {
                    var targets = Targets(request);
                    var statistics = ratings
                        .Where(r => targets.Count == 0 || targets.Contains(r.Target))
                        .GroupBy(r => r.Target)
                        .Select(g => Statistics(g.Key, ratings, statisticsExtensions));
                    var extensionType = request.Query["extensionType"].ToString();
                    return Page(request, statistics.Where(s => Matches(s.Extension, request)), s => Respond(s, extensionType), SortKey);
                }
            });

            app.MapPut("api/ratingstatistics/{*target}", (string target, StatisticsBody body) =>
            {
                lock (ratings)
                {
                    if (!ratings.Any(r => r.Target == target))
                    {
                        return NotFound("rating statistics");
                    }

                    statisticsExtensions[target] = body.Extension;
                    return Results.Ok(Respond(Statistics(target, ratings, statisticsExtensions), body.Extension == null ? null : body.Extension.Type));
                }
            });

            return app;
        }

        /// <summary>
        /// Checks the header "Hmac {application id}:{signature}" against the signature of the raw
        /// request target and body.
        /// </summary>
        private static async Task<bool> IsSigned(HttpRequest request, HmacAlgorithm algorithm)
        {
            var header = request.Headers.Authorization.ToString();
            var prefix = HmacAuthenticationHeaderValueFactory.Scheme + " " + algorithm.ApplicationId + ":";
            if (!header.StartsWith(prefix, StringComparison.Ordinal))
            {
                return false;
            }

            request.EnableBuffering();
            var body = new MemoryStream();
            await request.Body.CopyToAsync(body);
            request.Body.Position = 0;
            var target = request.HttpContext.Features.Get<IHttpRequestFeature>().RawTarget;
            return header.Substring(prefix.Length) == algorithm.Sign(request.Method, target, body.ToArray());
        }

        private static IResult Error(int status, string code, string message)
        {
            return Results.Json(new { code, message }, statusCode: status);
        }

        private static IResult NotFound(string what)
        {
            return Error(StatusCodes.Status404NotFound, "NOT_FOUND", "The specified " + what + " was not found.");
        }

        private static List<string> Targets(HttpRequest request)
        {
            return request.Query.Where(q => q.Key.StartsWith("targets[", StringComparison.Ordinal)).Select(q => q.Value.ToString()).ToList();
        }

        private static StoredStatistics Statistics(string target, List<StoredRating> ratings, Dictionary<string, ExtensionBody> extensions)
        {
            var values = ratings.Where(r => r.Target == target).Select(r => (long)r.Value).ToList();
            ExtensionBody extension;
            extensions.TryGetValue(target, out extension);
            return new StoredStatistics { Id = target, Target = target, Sum = values.Sum(), TotalCount = values.Count, Extension = extension };
        }

        private static bool IsOfType(ExtensionBody extension, string type, bool includeSubclasses)
        {
            return extension != null && (extension.Type == type || (includeSubclasses && extension.BaseTypes != null && extension.BaseTypes.Contains(type)));
        }

        /// <summary>
        /// With an extensionType, only items whose extension is of that type (or, with
        /// includeSubclasses, derives from it) match, and an extensionFilter {Field, Value} then asks
        /// that the field at the dotted path of the extension data holds the value.
        /// </summary>
        private static bool Matches(ExtensionBody extension, HttpRequest request)
        {
            var type = request.Query["extensionType"].ToString();
            if (type.Length > 0 && !IsOfType(extension, type, request.Query["includeSubclasses"] == "true"))
            {
                return false;
            }

            var filterText = request.Query["extensionFilter"].ToString();
            if (filterText.Length == 0)
            {
                return true;
            }

            if (extension == null)
            {
                return false;
            }

            var filter = JsonDocument.Parse(filterText).RootElement;
            var field = extension.Data;
            foreach (var name in filter.GetProperty("Field").GetString().Split('.'))
            {
                if (field.ValueKind != JsonValueKind.Object || !field.TryGetProperty(name, out field))
                {
                    return false;
                }
            }

            var text = field.ValueKind == JsonValueKind.String ? field.GetString() : field.GetRawText();
            return string.Equals(text, filter.GetProperty("Value").GetString(), StringComparison.OrdinalIgnoreCase);
        }

        private static object SortKey(StoredRating rating, string field)
        {
            switch (field)
            {
                case "id": return rating.Id;
                case "created": return rating.Created;
                case "modified": return rating.Modified;
                case "target": return rating.Target;
                case "rater": return rating.Rater;
                case "value": return rating.Value;
                default: throw new BadHttpRequestException("Unknown sort field " + field);
            }
        }

        private static object SortKey(StoredStatistics statistics, string field)
        {
            switch (field)
            {
                case "target": return statistics.Target;
                case "sum": return statistics.Sum;
                case "totalcount": return statistics.TotalCount;
                case "mean": return statistics.Mean;
                default: throw new BadHttpRequestException("Unknown sort field " + field);
            }
        }

        /// <summary>
        /// Sorts by the "field:asc,field:desc" text, then answers the page at offset and size, with
        /// the total count when calculateTotalCount is true.
        /// </summary>
        private static IResult Page<T>(HttpRequest request, IEnumerable<T> items, Func<T, object> respond, Func<T, string, object> sortKey)
        {
            var sorted = items.OrderBy(i => 0);
            foreach (var sort in request.Query["sort"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = sort.Split(':');
                var field = parts[0];
                sorted = parts.Length > 1 && parts[1] == "desc" ? sorted.ThenByDescending(i => sortKey(i, field)) : sorted.ThenBy(i => sortKey(i, field));
            }

            var all = sorted.ToList();
            var offset = int.Parse(request.Query["offset"].ToString() is var o && o.Length > 0 ? o : "0", CultureInfo.InvariantCulture);
            var size = int.Parse(request.Query["size"].ToString() is var s && s.Length > 0 ? s : "10", CultureInfo.InvariantCulture);
            return Results.Ok(new
            {
                results = all.Skip(offset).Take(size).Select(respond).ToList(),
                totalCount = request.Query["calculateTotalCount"] == "true" ? all.Count : 0,
                hasMore = offset + size < all.Count,
            });
        }

        private static object Extension(ExtensionBody extension, string type, bool includeSubclasses)
        {
            return string.IsNullOrEmpty(type) || !IsOfType(extension, type, includeSubclasses) ? null : new { type = extension.Type, data = extension.Data };
        }

        private static object Respond(StoredRating rating, string extensionType, bool includeSubclasses)
        {
            return new { id = rating.Id, rater = rating.Rater, target = rating.Target, value = rating.Value, created = rating.Created, modified = rating.Modified, extension = Extension(rating.Extension, extensionType, includeSubclasses) };
        }

        private static object Respond(StoredStatistics statistics, string extensionType)
        {
            return new { id = statistics.Id, target = statistics.Target, sum = statistics.Sum, totalCount = statistics.TotalCount, extension = Extension(statistics.Extension, extensionType, true) };
        }
    }
}
