/*
 * Runs a round trip against the ratings services. It adds three ratings to a newly named page, one
 * of them with Review extension data. It then updates one rating and reads ratings back singly and
 * by criteria. Next it reads the page's statistics and attaches extension data to them. Finally it
 * removes a rating and reads the statistics again.
 */
using System;
using System.Linq;
using EPiServer.Social.Common;
using EPiServer.Social.Ratings;
using EPiServer.Social.Ratings.Core;

namespace Example
{
    /// <summary>
    /// The extension type. Its Topic is saved with one rating and later with the page's statistics.
    /// </summary>
    public class Review
    {
        public string Topic { get; set; }
    }

    /// <summary>
    /// Rates one page through the services that the default factories build from App.config.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var ratings = new DefaultRatingServiceFactory().Create();
            var statistics = new DefaultRatingStatisticsServiceFactory().Create();
            // The "N" format writes the Guid as 32 hex digits with no hyphens. A fresh page each
            // run keeps the three raters from meeting their ratings of an earlier run.
            var page = Reference.Create("page/" + Guid.NewGuid().ToString("N"));

            var first = ratings.Add(new Rating(Reference.Create("user/ann"), page, new RatingValue(4)));
            var second = ratings.Add(new Rating(Reference.Create("user/bob"), page, new RatingValue(2)));
            // Adding with an extension returns a Composite, so the id is read from Data and the
            // topic from Extension. The plain Adds above expose Id directly.
            var reviewed = ratings.Add(new Rating(Reference.Create("user/cy"), page, new RatingValue(5)), new Review { Topic = "speed" });
            Console.WriteLine("Added {0}, {1} and {2} (topic {3})", first.Id, second.Id, reviewed.Data.Id, reviewed.Extension.Topic);

            // The current value given is 2, the value this rating was added with, and the new
            // value is 3.
            var updated = ratings.Update(second.Id, new RatingValue(2), new RatingValue(3));
            Console.WriteLine("Updated {0} to {1}", updated.Id, updated.Value.Value);

            var read = ratings.Get(first.Id);
            Console.WriteLine("Read {0}: {1} rated {2} with {3}", read.Id, read.Rater, read.Target, read.Value.Value);

            var found = ratings.Get(new Criteria<RatingFilter>
            {
                Filter = new RatingFilter { Targets = new[] { page } },
                PageInfo = new PageInfo { CalculateTotalCount = true },
                OrderBy = new[] { new SortInfo(RatingSortFields.Value, true) },
            });
            Console.WriteLine("Found {0}: {1}", found.TotalCount, string.Join(", ", found.Results.Select(r => r.Rater + "=" + r.Value.Value)));

            var criteria = new Criteria<RatingStatisticsFilter> { Filter = new RatingStatisticsFilter { Targets = new[] { page } } };
            // Single throws unless exactly one entry comes back. The filter names only this page,
            // so one entry is expected.
            var pageStatistics = statistics.Get(criteria).Results.Single();
            Console.WriteLine("Statistics of {0}: sum {1}, count {2}, mean {3}", pageStatistics.Target, pageStatistics.Sum, pageStatistics.TotalCount, pageStatistics.Mean);

            var withExtension = statistics.Update(page, new Review { Topic = "popular" });
            Console.WriteLine("Statistics extension of {0}: {1}", withExtension.Data.Target, withExtension.Extension.Topic);

            ratings.Remove(first.Id);
            // The same criteria are read again after removing the rating of 4. If the statistics
            // cover the remaining ratings, 3 and 5, the sum drops from 12 to 8 and the count from
            // 3 to 2.
            pageStatistics = statistics.Get(criteria).Results.Single();
            Console.WriteLine("Removed {0}; sum {1}, count {2}", first.Id, pageStatistics.Sum, pageStatistics.TotalCount);
        }
    }
}
