/*
 * Validates arguments for rating operations before they reach storage. Each method checks one rule
 * at a time and throws ArgumentNullException, ArgumentException or InvalidPageInfoException on the
 * first rule that fails, so a call returns normally only when every check passes. The extension
 * overloads check the extension first and then hand off to the plain checks. The two criteria
 * checks apply the same page rules: PageInfo is required, PageSize must be from 0 to 1000, and
 * PageOffset must not be negative.
 */
namespace EPiServer.Social.Ratings.Core
{
    using System;

    using EPiServer.Social.Common;

    public static class AssertParams
    {
        /// <summary>
        /// Checks run in the order rating, Target, Rater, Value. A rating that lacks both Target
        /// and Rater therefore reports only the Target error.
        /// </summary>
        public static void ForAdd(Rating rating)
        {
            if (rating == null)
            {
                throw new ArgumentNullException("rating");
            }

            if (Reference.IsNullOrEmpty(rating.Target))
            {
                throw new ArgumentException("rating.Target must not be null or empty");
            }

            if (Reference.IsNullOrEmpty(rating.Rater))
            {
                throw new ArgumentException("rating.Rater must not be null or empty");
            }

            // Only null is rejected here; the integer inside the value is not range-checked.
            if (rating.Value == null)
            {
                throw new ArgumentException("rating.Value cannot be null");
            }
        }

        /// <summary>
        /// RatingId.IsNullOrEmpty rejects a null id and an id equal to RatingId.Empty. Both values
        /// must be non-null, but they are not compared with each other.
        /// </summary>
        public static void ForUpdate(RatingId id, RatingValue oldValue, RatingValue newValue)
        {
            if (RatingId.IsNullOrEmpty(id))
            {
                throw new ArgumentException("rating.Id must not be null or empty");
            }

            if (oldValue == null)
            {
                throw new ArgumentNullException("oldValue");
            }

            if (newValue == null)
            {
                throw new ArgumentNullException("newValue");
            }
        }

        public static void ForRemove(RatingId id)
        {
            if (RatingId.IsNullOrEmpty(id))
            {
                throw new ArgumentException("rating.Id must not be null or empty");
            }
        }

        /// <summary>
        /// The extension is checked before the rating, so if both are null the error names the
        /// extension.
        /// </summary>
        public static void ForAdd<TExtension>(Rating rating, TExtension extension)
        {
            if (extension == null)
            {
                throw new ArgumentNullException("extension");
            }

            ForAdd(rating);
        }

        public static void ForUpdate<TExtension>(RatingId id, RatingValue oldValue, RatingValue newValue, TExtension extension)
        {
            if (extension == null)
            {
                throw new ArgumentNullException("extension");
            }

            ForUpdate(id, oldValue, newValue);
        }

        /// <summary>
        /// Same rule as ForRemove: a null id or an id equal to RatingId.Empty is rejected.
        /// </summary>
        public static void ForGet(RatingId id)
        {
            if (RatingId.IsNullOrEmpty(id))
            {
                throw new ArgumentException("rating.Id must not be null or empty");
            }
        }

        public static void ForGet(Criteria<RatingFilter> criteria)
        {
            if (criteria == null)
            {
                throw new ArgumentNullException("criteria must be non-null");
            }

            if (criteria.PageInfo == null)
            {
                throw new InvalidPageInfoException("The PageInfo field is required.");
            }

            // The limit is inclusive: a PageSize of 1000 passes and 1001 throws. A PageSize of 0
            // passes every check.
            if (criteria.PageInfo.PageSize > 1000)
            {
                throw new InvalidPageInfoException("PageSize cannot be greater than 1000");
            }

            if (criteria.PageInfo.PageSize < 0)
            {
                throw new InvalidPageInfoException("PageSize cannot be a negative number");
            }

            if (criteria.PageInfo.PageOffset < 0)
            {
                throw new InvalidPageInfoException("PageOffset cannot be a negative number");
            }
        }

        /// <summary>
        /// This overload repeats the RatingFilter page rules line for line, so a change to one
        /// overload does not reach the other.
        /// </summary>
        public static void ForGet(Criteria<RatingStatisticsFilter> criteria)
        {
            if (criteria == null)
            {
                throw new ArgumentNullException("criteria must be non-null");
            }

            if (criteria.PageInfo == null)
            {
                throw new InvalidPageInfoException("The PageInfo field is required.");
            }

            if (criteria.PageInfo.PageSize > 1000)
            {
                throw new InvalidPageInfoException("PageSize cannot be greater than 1000");
            }

            if (criteria.PageInfo.PageSize < 0)
            {
                throw new InvalidPageInfoException("PageSize cannot be a negative number");
            }

            if (criteria.PageInfo.PageOffset < 0)
            {
                throw new InvalidPageInfoException("PageOffset cannot be a negative number");
            }
        }

        /// <summary>
        /// The null check comes before IsNullOrEmpty, so a null target gets ArgumentNullException
        /// and an empty target gets ArgumentException.
        /// </summary>
        public static void ForUpdate<TExtension>(Reference target, TExtension extension) where TExtension : class
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            if (Reference.IsNullOrEmpty(target))
            {
                throw new ArgumentException("target must not be null or empty");
            }

            if (extension == null)
            {
                throw new ArgumentNullException("extension cannot be null");
            }
        }
    }
}
