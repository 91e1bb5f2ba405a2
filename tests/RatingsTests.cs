/*
 * Integration tests that drive the rating and rating-statistics services over real HTTP against a
 * ratings server started inside the test process. ServiceFixture starts the server once for the
 * test class, writes a temporary config file for ConfigurationManager, and builds the two services
 * that every test uses. Each test makes its own references with fresh GUIDs, so tests sharing one
 * server and store never see each other's ratings or statistics. Some tests build services by
 * hand, with another request factory, an unreachable address or a wrong secret. One test rewrites
 * the shared config file and restores it in a finally block.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EPiServer.Social.Common;
using EPiServer.Social.Common.Rest;
using EPiServer.Social.Ratings.Core;
using EPiServer.Social.Ratings.Rest;
using EPiServer.Social.Ratings.Services;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace EPiServer.Social.Ratings.Tests
{
    /// <summary>
    /// Extension type stored next to ratings and statistics; its Topic field is the one the
    /// composite criteria filter on.
    /// </summary>
    public class Review
    {
        public string Topic { get; set; }
    }

    /// <summary>
    /// Subclass of Review. Ratings stored with it match a Review-typed composite query only when
    /// IncludeSubclasses is set.
    /// </summary>
    public class DetailedReview : Review
    {
        public int Stars { get; set; }
    }

    /// <summary>
    /// Starts the ratings service stand-in on 127.0.0.1 and points the application's config file
    /// at it, so that the default factories build the services as a program would.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        /// <summary>
        /// The server's arguments, the config file and the hand-built HMAC algorithms all use this
        /// value. The wrong-secret test shows that a mismatch is rejected with a 401.
        /// </summary>
        public const string Secret = "tests-secret";

        public ServiceFixture()
        {
            // Port 0 lets the OS pick a free port, so the real address is known only after start
            // and is read from App.Urls.
            this.App = RatingsService.RatingsServer.Create(new[] { "--urls", "http://127.0.0.1:0", "--ApplicationId", "tests", "--Secret", Secret });
            // The constructor cannot await. It blocks until the server listens, because Address is
            // taken from the started server.
            this.App.StartAsync().GetAwaiter().GetResult();
            this.Address = this.App.Urls.First() + "/";
            this.ConfigFile = Path.Combine(Path.GetTempPath(), "ratings-tests-" + Guid.NewGuid().ToString("N") + ".config");
            // Points System.Configuration at the temp file for this AppDomain. It is set before
            // WriteConfig and before the factories read any configuration.
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", this.ConfigFile);
            // Runs after Address is set, because the address is written into the Ratings endpoint.
            this.WriteConfig(true);
            // The default factories read the section just written, so they must come after
            // WriteConfig.
            this.Ratings = new DefaultRatingServiceFactory().Create();
            this.Statistics = new DefaultRatingStatisticsServiceFactory().Create();
        }

        public WebApplication App { get; private set; }

        public string Address { get; private set; }

        public string ConfigFile { get; private set; }

        public IRatingService Ratings { get; private set; }

        public IRatingStatisticsService Statistics { get; private set; }

        /// <summary>
        /// The section declaration is always written. With withSection false only the
        /// episerver.social element is left out, which gives the declared-but-missing case that the
        /// configuration test relies on.
        /// </summary>
        public void WriteConfig(bool withSection)
        {
            var section = withSection
                ? "<episerver.social><authentication applicationId=\"tests\" secret=\"" + Secret + "\" /><endpoints><add name=\"Ratings\" value=\"" + this.Address + "\" /></endpoints><settings timeout=\"10\" /></episerver.social>"
                : string.Empty;
            File.WriteAllText(this.ConfigFile, "<?xml version=\"1.0\"?><configuration><configSections><section name=\"episerver.social\" type=\"EPiServer.Social.Common.Rest.Configuration.SocialConfiguration, EPiServer.Social.Common\" /></configSections>" + section + "</configuration>");
            // Without the refresh, ConfigurationManager would keep returning the section it read
            // before the file was rewritten.
            ConfigurationManager.RefreshSection("episerver.social");
        }

        public void Dispose()
        {
            this.App.StopAsync().GetAwaiter().GetResult();
            File.Delete(this.ConfigFile);
        }
    }

    /// <summary>
    /// xUnit builds one ServiceFixture for the whole class, so all tests share one server, one
    /// store and one config file.
    /// </summary>
    public class RatingsTests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture fixture;
        private readonly IRatingService ratings;
        private readonly IRatingStatisticsService statistics;

        public RatingsTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
            this.ratings = fixture.Ratings;
            this.statistics = fixture.Statistics;
        }

        /// <summary>
        /// Gives "prefix/&lt;32 hex digits&gt;". The random part keeps filters and statistics in
        /// one test from counting ratings added by other tests or by earlier runs.
        /// </summary>
        private static Reference NewReference(string prefix)
        {
            return Reference.Create(prefix + "/" + Guid.NewGuid().ToString("N"));
        }

        private Rating AddRating(Reference rater, Reference target, int value)
        {
            return this.ratings.Add(new Rating(rater, target, new RatingValue(value)));
        }

        [Fact]
        public void AddedRatingIsStoredAndRead()
        {
            var rater = NewReference("user");
            var target = NewReference("page");

            var added = this.AddRating(rater, target, 4);
            var read = this.ratings.Get(added.Id);

            Assert.False(RatingId.IsNullOrEmpty(added.Id));
            Assert.Equal(added.Id, read.Id);
            Assert.Equal(rater, read.Rater);
            Assert.Equal(target, read.Target);
            Assert.Equal(4, read.Value.Value);
            Assert.NotEqual(DateTime.MinValue, read.Created);

            // The request factory of the other version builds requests that the service takes too.
            var otherVersion = new RatingService(new HttpRatingRepository(
                new CachingHttpClientFactory(this.fixture.Address, 5, new AuthenticatingMessageHandler(new HmacAuthenticationHeaderValueFactory(new HmacAlgorithm("tests", ServiceFixture.Secret)))),
                new EPiServer.Social.Ratings.Rest.V2.RatingRequestFactory()));
            // Adds through the V2 request factory with a new rater on the same target, which
            // avoids a duplicate. It then reads back through the fixture's service, so both
            // request formats reach one store.
            Assert.Equal(2, this.ratings.Get(otherVersion.Add(new Rating(NewReference("user"), target, new RatingValue(2))).Id).Value.Value);
        }

        [Fact]
        public void SecondRatingOfOneTargetByOneRaterIsRefused()
        {
            var rater = NewReference("user");
            var target = NewReference("page");
            this.AddRating(rater, target, 4);

            // Only the rater and target pair counts: the second value, 2, differs from the first
            // and is still refused.
            Assert.Throws<DuplicateRatingException>(() => this.AddRating(rater, target, 2));
        }

        [Fact]
        public void InvalidArgumentsAreRefusedBeforeAnyRequest()
        {
            var target = NewReference("page");

            // Covers a null rating, an empty rater, a null value, a null extension, an empty id, a
            // null expected value, a null statistics target and an empty one. Each throws an
            // argument exception.
            Assert.Throws<ArgumentNullException>(() => this.ratings.Add(null));
            Assert.Throws<ArgumentException>(() => this.ratings.Add(new Rating(Reference.Empty, target, new RatingValue(1))));
            Assert.Throws<ArgumentException>(() => this.ratings.Add(new Rating(target, target, null)));
            Assert.Throws<ArgumentNullException>(() => this.ratings.Add<Review>(new Rating(target, target, new RatingValue(1)), null));
            Assert.Throws<ArgumentException>(() => this.ratings.Get(RatingId.Empty));
            Assert.Throws<ArgumentNullException>(() => this.ratings.Update(RatingId.Create("x"), null, new RatingValue(1)));
            Assert.Throws<ArgumentNullException>(() => this.statistics.Update<Review>(null, new Review()));
            Assert.Throws<ArgumentException>(() => this.statistics.Update(Reference.Empty, new Review()));
        }

        [Fact]
        public void UpdateReplacesTheCurrentValue()
        {
            var added = this.AddRating(NewReference("user"), NewReference("page"), 2);

            // Update takes the value expected to be stored now (2) and the new value (5).
            var updated = this.ratings.Update(added.Id, new RatingValue(2), new RatingValue(5));

            Assert.Equal(5, updated.Value.Value);
            Assert.Equal(5, this.ratings.Get(added.Id).Value.Value);
            // Passing 2 as the expected value again fails, because the stored value is now 5.
            Assert.Throws<SocialException>(() => this.ratings.Update(added.Id, new RatingValue(2), new RatingValue(3)));
        }

        [Fact]
        public void UnknownRatingIdIsReportedAsMissing()
        {
            // A random id that was never stored, so Get, typed Get, Update and Remove all report
            // it as missing.
            var unknown = RatingId.Create(Guid.NewGuid().ToString("N"));

            Assert.Throws<RatingDoesNotExistException>(() => this.ratings.Get(unknown));
            Assert.Throws<RatingDoesNotExistException>(() => this.ratings.Get<Review>(unknown));
            Assert.Throws<RatingDoesNotExistException>(() => this.ratings.Update(unknown, new RatingValue(1), new RatingValue(2)));
            Assert.Throws<RatingDoesNotExistException>(() => this.ratings.Remove(unknown));
        }

        [Fact]
        public void RemovedRatingIsGone()
        {
            var added = this.AddRating(NewReference("user"), NewReference("page"), 3);

            this.ratings.Remove(added.Id);

            Assert.Throws<RatingDoesNotExistException>(() => this.ratings.Get(added.Id));
        }

        [Fact]
        public void ExtensionDataIsStoredUpdatedAndRead()
        {
            var rating = new Rating(NewReference("user"), NewReference("page"), new RatingValue(3));

            // Add with an extension returns a composite whose Data holds the stored rating,
            // including its new Id.
            var added = this.ratings.Add(rating, new Review { Topic = "speed" });
            var updated = this.ratings.Update(added.Data.Id, new RatingValue(3), new RatingValue(4), new Review { Topic = "price" });
            var read = this.ratings.Get<Review>(added.Data.Id);

            Assert.Equal("speed", added.Extension.Topic);
            Assert.Equal("price", updated.Extension.Topic);
            Assert.Equal(4, read.Data.Value.Value);
            Assert.Equal("price", read.Extension.Topic);
            // The rating was stored with a Review extension, so reading it as DetailedReview
            // yields a null Extension rather than an error.
            Assert.Null(this.ratings.Get<DetailedReview>(added.Data.Id).Extension);
        }

        [Fact]
        public void CriteriaFilterSortAndPageRatings()
        {
            var rater = NewReference("user");
            // The one rater gives the three targets the values 1, 2 and 3.
            var targets = Enumerable.Range(1, 3).Select(i => NewReference("page")).ToList();
            for (var i = 0; i < targets.Count; i++)
            {
                this.AddRating(rater, targets[i], i + 1);
            }

            // A second user rates targets[0] with 5. The rater filter in the first query leaves
            // this rating out.
            this.AddRating(NewReference("user"), targets[0], 5);

            // The rater and targets match values 1, 2 and 3. Sorted descending they give 3, 2, 1.
            // Offset 1 with size 1 picks 2, TotalCount is 3 and HasMore is true.
            var criteria = new Criteria<RatingFilter>
            {
                Filter = new RatingFilter { Rater = rater, Targets = targets },
                PageInfo = new PageInfo { PageOffset = 1, PageSize = 1, CalculateTotalCount = true },
                OrderBy = new[] { new SortInfo(RatingSortFields.Value, false) },
            };
            var page = this.ratings.Get(criteria);

            Assert.Equal(3, page.TotalCount);
            Assert.True(page.HasMore);
            Assert.Equal(2, page.Results.Single().Value.Value);

            // Without a rater filter, targets[0] has values 1 and 5, sorted ascending. A default
            // PageInfo does not ask for a count, so TotalCount stays 0.
            criteria.Filter = new RatingFilter { Targets = new[] { targets[0] } };
            criteria.PageInfo = new PageInfo();
            criteria.OrderBy = new[] { new SortInfo(RatingSortFields.Value, true) };
            var byTarget = this.ratings.Get(criteria);

            Assert.Equal(new[] { 1, 5 }, byTarget.Results.Select(r => r.Value.Value));
            Assert.False(byTarget.HasMore);
            Assert.Equal(0, byTarget.TotalCount);
        }

        [Fact]
        public void InvalidPagingIsRefused()
        {
            // A page size of 1001, a negative size, a negative offset and a null PageInfo are each
            // refused, for ratings and for statistics.
            Assert.Throws<InvalidPageInfoException>(() => this.ratings.Get(new Criteria<RatingFilter> { PageInfo = new PageInfo { PageSize = 1001 } }));
            Assert.Throws<InvalidPageInfoException>(() => this.ratings.Get(new Criteria<RatingFilter> { PageInfo = new PageInfo { PageSize = -1 } }));
            Assert.Throws<InvalidPageInfoException>(() => this.ratings.Get(new Criteria<RatingFilter> { PageInfo = new PageInfo { PageOffset = -1 } }));
            Assert.Throws<InvalidPageInfoException>(() => this.ratings.Get(new Criteria<RatingFilter> { PageInfo = null }));
            Assert.Throws<InvalidPageInfoException>(() => this.statistics.Get(new Criteria<RatingStatisticsFilter> { PageInfo = new PageInfo { PageSize = 1001 } }));
        }

        [Fact]
        public void CompositeCriteriaSelectByExtensionTypeAndField()
        {
            var target = NewReference("page");
            // Four ratings on one target: Review "speed" (1), DetailedReview "speed" (2), Review
            // "price" (3) and no extension (4).
            this.ratings.Add(new Rating(NewReference("user"), target, new RatingValue(1)), new Review { Topic = "speed" });
            this.ratings.Add(new Rating(NewReference("user"), target, new RatingValue(2)), new DetailedReview { Topic = "speed", Stars = 2 });
            this.ratings.Add(new Rating(NewReference("user"), target, new RatingValue(3)), new Review { Topic = "price" });
            this.AddRating(NewReference("user"), target, 4);

            var criteria = new CompositeCriteria<RatingFilter, Review>
            {
                Filter = new RatingFilter { Targets = new[] { target } },
                ExtensionFilter = new FilterExpression(FieldExpressionBuilder<Review>.Create(r => r.Topic), "speed"),
                OrderBy = new[] { new SortInfo(RatingSortFields.Value, true) },
            };

            // Without subclasses only the exact Review type matches, and "price" and the plain
            // rating drop out, which leaves 1.
            Assert.Equal(new[] { 1 }, this.ratings.Get(criteria).Results.Select(c => c.Data.Value.Value));

            // With subclasses the DetailedReview rating also matches, so the results become 1 and
            // 2 in ascending order.
            criteria.IncludeSubclasses = true;
            var withSubclasses = this.ratings.Get(criteria).Results.ToList();

            Assert.Equal(new[] { 1, 2 }, withSubclasses.Select(c => c.Data.Value.Value));
            Assert.All(withSubclasses, c => Assert.Equal("speed", c.Extension.Topic));
        }

        [Fact]
        public async Task AsyncFormsDoTheSameWork()
        {
            var target = NewReference("page");
            var added = await this.ratings.AddAsync(new Rating(NewReference("user"), target, new RatingValue(2)));
            await this.ratings.UpdateAsync(added.Id, new RatingValue(2), new RatingValue(3));

            Assert.Equal(3, (await this.ratings.GetAsync(added.Id)).Value.Value);
            // The target has one rating, updated from 2 to 3, so its statistics sum is 3. This
            // shows statistics follow updates.
            var page = await this.statistics.GetAsync(new Criteria<RatingStatisticsFilter> { Filter = new RatingStatisticsFilter { Targets = new[] { target } } });
            Assert.Equal(3, page.Results.Single().Sum);

            await this.ratings.RemoveAsync(added.Id);
            await Assert.ThrowsAsync<RatingDoesNotExistException>(() => this.ratings.GetAsync(added.Id));
        }

        [Fact]
        public void StatisticsSumCountAndSortRatingsPerTarget()
        {
            // first gets 5 and 2 (sum 7, count 2, mean 3.5); second gets 4 (mean 4).
            var first = NewReference("page");
            var second = NewReference("page");
            this.AddRating(NewReference("user"), first, 5);
            this.AddRating(NewReference("user"), first, 2);
            this.AddRating(NewReference("user"), second, 4);

            var criteria = new Criteria<RatingStatisticsFilter>
            {
                Filter = new RatingStatisticsFilter { Targets = new[] { first, second } },
                PageInfo = new PageInfo { CalculateTotalCount = true },
                OrderBy = new[] { new SortInfo(RatingStatisticsSortFields.Mean, false) },
            };
            // Sorting by mean, descending, puts second (4) before first (3.5).
            var page = this.statistics.Get(criteria);

            Assert.Equal(2, page.TotalCount);
            Assert.Equal(new[] { second, first }, page.Results.Select(s => s.Target));
            var firstStatistics = page.Results.Last();
            Assert.Equal(7, firstStatistics.Sum);
            Assert.Equal(2, firstStatistics.TotalCount);
            Assert.Equal(3.5, firstStatistics.Mean);

#pragma warning disable 618
            // Warning 618 (obsolete member) is silenced around the rating service's Get overload
            // that takes statistics criteria. It returns the same order, so the sums are 4 and
            // then 7.
            var obsolete = this.ratings.Get(criteria);
#pragma warning restore 618
            Assert.Equal(new[] { 4L, 7L }, obsolete.Results.Select(s => s.Sum));
        }

        [Fact]
        public void StatisticsExtensionIsStoredAndQueried()
        {
            var target = NewReference("page");
            var other = NewReference("page");
            this.AddRating(NewReference("user"), target, 3);
            this.AddRating(NewReference("user"), other, 1);

            // Attaches an extension to the target's existing statistics. The returned Data still
            // carries the sum from the one rating, 3.
            var updated = this.statistics.Update(target, new Review { Topic = "speed" });
            this.statistics.Update(other, new Review { Topic = "price" });
            var page = this.statistics.Get(new CompositeCriteria<RatingStatisticsFilter, Review>
            {
                Filter = new RatingStatisticsFilter { Targets = new[] { target, other } },
                ExtensionFilter = new FilterExpression(FieldExpressionBuilder<Review>.Create(r => r.Topic), "speed"),
            });

            Assert.Equal(3, updated.Data.Sum);
            Assert.Equal("speed", updated.Extension.Topic);
            var found = page.Results.Single();
            Assert.Equal(target, found.Data.Target);
            Assert.Equal("speed", found.Extension.Topic);
            // A fresh target with no ratings has no statistics, so attaching an extension to it
            // throws.
            Assert.Throws<RatingStatisticsDoNotExistException>(() => this.statistics.Update(NewReference("page"), new Review()));
        }

        [Fact]
        public void FailuresToReachOrPassTheServiceAreReported()
        {
            // Built by hand at an address where the test expects no listener, so the failed
            // connection surfaces as SocialCommunicationException.
            var unreachable = new RatingService(new HttpRatingRepository(
                new CachingHttpClientFactory("http://127.0.0.1:9/", 5, new AuthenticatingMessageHandler(new HmacAuthenticationHeaderValueFactory(new HmacAlgorithm("tests", ServiceFixture.Secret)))),
                new RatingRequestFactory()));
            // Right address, wrong secret: the server rejects the signed request, and the refusal
            // surfaces as a SocialException whose message contains the status 401.
            var wrongSecret = new RatingStatisticsService(new HttpRatingStatisticsRepository(
                new CachingHttpClientFactory(this.fixture.Address, 5, new AuthenticatingMessageHandler(new HmacAuthenticationHeaderValueFactory(new HmacAlgorithm("tests", "wrong")))),
                new RatingStatisticsRequestFactory()));

            Assert.Throws<SocialCommunicationException>(() => unreachable.Get(RatingId.Create("x")));
            var refused = Assert.Throws<SocialException>(() => wrongSecret.Get(new Criteria<RatingStatisticsFilter>()));
            Assert.Contains("401", refused.Message);
        }

        [Fact]
        public void MissingConfigurationIsReportedAsSocialException()
        {
            // Leaves the section declared but empty, so both default factories fail while building
            // their services.
            this.fixture.WriteConfig(false);
            try
            {
                Assert.Throws<SocialException>(() => new DefaultRatingServiceFactory().Create());
                Assert.Throws<SocialException>(() => new DefaultRatingStatisticsServiceFactory().Create());
            }
            finally
            {
                // Restores the section even when an assertion fails, since the fixture and its
                // config file are shared with the other tests in the class.
                this.fixture.WriteConfig(true);
            }
        }
    }
}
