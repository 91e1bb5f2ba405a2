/*
 * Defines the rating data model: the Rating record, its query filter and sort fields, the
 * RatingStatistics aggregate with a derived mean, the integer RatingValue, and two identifier
 * types. RatingId and StatisticsId compare by their Id, and each read of Empty creates a fresh
 * instance, so emptiness checks depend on that value equality. The sort field classes build their
 * SortField objects once in static constructors and return the same instances on every read.
 */
namespace EPiServer.Social.Ratings.Core
{
    using System;

    using EPiServer.Social.Common;

    /// <summary>
    /// Every property has a private setter, so a Rating cannot change after construction.
    /// </summary>
    public class Rating
    {
        /// <summary>
        /// Chains to the full constructor with DateTime.MinValue for both Created and Modified.
        /// </summary>
        public Rating(RatingId id, Reference rater, Reference target, RatingValue value) :
            this(id, rater, target, value, DateTime.MinValue, DateTime.MinValue) { }

        /// <summary>
        /// Uses RatingId.Empty as the id. AssertParams.ForAdd never checks Id, so a rating built
        /// this way passes add validation.
        /// </summary>
        public Rating(Reference rater, Reference target, RatingValue value) :
            this(RatingId.Empty, rater, target, value, DateTime.MinValue, DateTime.MinValue) { }

        /// <summary>
        /// Parameter order is rater then target, both of type Reference. Swapping them still
        /// compiles and silently exchanges the two roles.
        /// </summary>
        public Rating(Reference rater, Reference target, RatingValue value, DateTime created, DateTime modified) :
            this(RatingId.Empty, rater, target, value, created, modified) { }

        public Rating(RatingId id, Reference rater, Reference target, RatingValue value, DateTime created, DateTime modified)
        {
            this.Id = id;
            this.Rater = rater;
            this.Target = target;
            this.Value = value;
            this.Created = created;
            this.Modified = modified;
        }

        public RatingId Id { get; private set; }

        public Reference Target { get; private set; }

        public Reference Rater { get; private set; }

        public RatingValue Value { get; private set; }

        public DateTime Created { get; private set; }

        public DateTime Modified { get; private set; }
    }

    public class RatingFilter
    {
        /// <summary>
        /// Rater starts as Reference.Empty and Targets as an empty list, so a new filter holds no
        /// nulls.
        /// </summary>
        public RatingFilter()
        {
            this.Rater = Reference.Empty;
            this.Targets = new System.Collections.Generic.List<Reference>();
        }

        public Reference Rater { get; set; }

        public System.Collections.Generic.IEnumerable<Reference> Targets { get; set; }
    }

    public class RatingId : Identifier
    {
        public RatingId(string id) : base(id) { }

        /// <summary>
        /// Uses the overloaded ==, which compares by Equals. Any id whose Id equals that of new
        /// RatingId(string.Empty) counts as empty, even when it is a different instance.
        /// </summary>
        public static bool IsNullOrEmpty(RatingId id)
        {
            return id == null || id == Empty;
        }

        /// <summary>
        /// Also rejects whitespace-only input such as "  ", although the public constructor accepts
        /// it.
        /// </summary>
        public static RatingId Create(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new System.ArgumentException("A value that is not null or empty is required to create a RatingId.");
            }

            return new RatingId(id);
        }

        /// <summary>
        /// Returns the empty id, not a newly generated one.
        /// </summary>
        public static RatingId Create()
        {
            return CreateEmptyRatingId();
        }

        /// <summary>
        /// ReferenceEquals handles two nulls, or the same instance, first. The casts to object stop
        /// the null test from calling this operator again.
        /// </summary>
        public static bool operator ==(RatingId a, RatingId b)
        {
            if (object.ReferenceEquals(a, b))
            {
                return true;
            }

            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            return a.Equals(b);
        }

        public static bool operator !=(RatingId a, RatingId b)
        {
            if (object.ReferenceEquals(a, b))
            {
                return false;
            }

            if (((object)a == null) || ((object)b == null))
            {
                return true;
            }

            return !a.Equals(b);
        }

        /// <summary>
        /// Compares only the Id values. A StatisticsId with the same string is never equal, because
        /// the as-cast yields null.
        /// </summary>
        public override bool Equals(object obj)
        {
            RatingId id = obj as RatingId;

            return (id != null) && this.Id.Equals(id.Id);
        }

        /// <summary>
        /// Formats the base hash and the type-name hash into a string such as "A-B" and hashes that
        /// string.
        /// </summary>
        public override int GetHashCode()
        {
            return string.Format("{0}-{1}", base.GetHashCode(), typeof(RatingId).FullName.GetHashCode()).GetHashCode();
        }

        /// <summary>
        /// Builds a new instance on every read. Compare with == or IsNullOrEmpty, since
        /// ReferenceEquals against Empty is always false.
        /// </summary>
        public static RatingId Empty
        {
            get
            {
                return CreateEmptyRatingId();
            }
        }

        static RatingId CreateEmptyRatingId()
        {
            return new RatingId(string.Empty);
        }
    }

    public class RatingSortFields
    {
        /// <summary>
        /// Assigned once in the static constructor, so every read of a property below returns the
        /// same SortField.
        /// </summary>
        static readonly SortField idField;
        static readonly SortField createdField;
        static readonly SortField modifiedField;
        static readonly SortField raterField;
        static readonly SortField targetField;
        static readonly SortField valueField;

        static RatingSortFields()
        {
            // Each lambda names a Rating property, so the field follows a property rename at
            // compile time.
            idField = new SortField(FieldExpressionBuilder<Rating>.Create(w => w.Id));
            createdField = new SortField(FieldExpressionBuilder<Rating>.Create(w => w.Created));
            modifiedField = new SortField(FieldExpressionBuilder<Rating>.Create(w => w.Modified));
            raterField = new SortField(FieldExpressionBuilder<Rating>.Create(w => w.Rater));
            targetField = new SortField(FieldExpressionBuilder<Rating>.Create(w => w.Target));
            valueField = new SortField(FieldExpressionBuilder<Rating>.Create(w => w.Value));
        }

        public static SortField Id
        {
            get
            {
                return idField;
            }
        }

        public static SortField Rater
        {
            get
            {
                return raterField;
            }
        }

        public static SortField Target
        {
            get
            {
                return targetField;
            }
        }

        public static SortField Created
        {
            get
            {
                return createdField;
            }
        }

        public static SortField Modified
        {
            get
            {
                return modifiedField;
            }
        }

        public static SortField Value
        {
            get
            {
                return valueField;
            }
        }
    }

    public class RatingStatistics
    {
        /// <summary>
        /// Mean is computed once here. For example, Sum 7 and count 2 give 3.5. A count of 0 leaves
        /// Mean at 0 instead of dividing by zero.
        /// </summary>
        public RatingStatistics(StatisticsId id, Reference target, long sum = 0, long count = 0) 
        {
            this.Id = id;
            this.Target = target;
            this.Sum = sum;
            this.TotalCount = count;

            var mean = 0d;
            if (this.TotalCount != 0)
            {
                // Both values are converted to double before dividing, which keeps the fraction.
                // Integer division of 7 by 2 would give 3.
                mean = System.Convert.ToDouble(this.Sum) / System.Convert.ToDouble(this.TotalCount);
            }
            this.Mean = mean;
        }

        public StatisticsId Id { get; private set; }

        public Reference Target { get; private set; }

        public long Sum { get; private set; }

        public long TotalCount { get; private set; }

        /// <summary>
        /// Fixed at construction. It does not follow any later values, because Sum and TotalCount
        /// also have private setters.
        /// </summary>
        public double Mean { get; private set; }
    }

    public class RatingStatisticsFilter
    {
        /// <summary>
        /// Targets starts as an empty list rather than null.
        /// </summary>
        public RatingStatisticsFilter()
        {
            this.Targets = new System.Collections.Generic.List<Reference>();
        }
        public System.Collections.Generic.IEnumerable<Reference> Targets { get; set; }
    }

    public class RatingStatisticsSortFields
    {
        /// <summary>
        /// Built once in the static constructor and shared by every read of the properties below.
        /// </summary>
        static readonly SortField targetField;
        static readonly SortField totalCountField;
        static readonly SortField sumField;
        static readonly SortField meanField;

        static RatingStatisticsSortFields()
        {
            targetField = new SortField(FieldExpressionBuilder<RatingStatistics>.Create(w => w.Target));
            totalCountField = new SortField(FieldExpressionBuilder<RatingStatistics>.Create(w => w.TotalCount));
            sumField = new SortField(FieldExpressionBuilder<RatingStatistics>.Create(w => w.Sum));
            meanField = new SortField(FieldExpressionBuilder<RatingStatistics>.Create(w => w.Mean));
        }

        public static SortField Target
        {
            get
            {
                return targetField;
            }
        }

        public static SortField TotalCount
        {
            get
            {
                return totalCountField;
            }
        }

        public static SortField Sum
        {
            get
            {
                return sumField;
            }
        }

        public static SortField Mean
        {
            get
            {
                return meanField;
            }
        }
    }

    /// <summary>
    /// Wraps any int with no range check, including negatives. The parameterless constructor gives
    /// 0.
    /// </summary>
    public class RatingValue
    {
        public RatingValue()
        {
            this.Value = 0;
        }

        public RatingValue(int value)
        {
            this.Value = value;
        }

        public int Value { get; private set; }

        /// <summary>
        /// Returns the bare integer, for example "4" for new RatingValue(4).
        /// </summary>
        public override string ToString()
        {
            return this.Value.ToString();
        }
    }

    /// <summary>
    /// Follows the same empty, equality and hashing rules as RatingId.
    /// </summary>
    public class StatisticsId : Identifier
    {
        public StatisticsId(string id) : base(id) { }

        public static bool IsNullOrEmpty(StatisticsId id)
        {
            // Uses the overloaded ==, so a fresh Empty instance still matches through Equals.
            return id == null || id == Empty;
        }

        public static StatisticsId Create(string id)
        {
            // Rejects whitespace-only input, although the public constructor accepts it.
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new System.ArgumentException("A value that is not null or empty is required to create a StatisticsId.");
            }

            return new StatisticsId(id);
        }

        public static StatisticsId Create()
        {
            return CreateEmptyStatisticsId();
        }

        public static bool operator ==(StatisticsId a, StatisticsId b)
        {
            if (object.ReferenceEquals(a, b))
            {
                return true;
            }

            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            return a.Equals(b);
        }

        public static bool operator !=(StatisticsId a, StatisticsId b)
        {
            if (object.ReferenceEquals(a, b))
            {
                return false;
            }

            if (((object)a == null) || ((object)b == null))
            {
                return true;
            }

            return !a.Equals(b);
        }

        public override bool Equals(object obj)
        {
            var id = obj as StatisticsId;

            // A RatingId with the same string is not equal here, because the as-cast yields null.
            return (id != null) && this.Id.Equals(id.Id);
        }

        public override int GetHashCode()
        {
            return string.Format("{0}-{1}", base.GetHashCode(), typeof(StatisticsId).FullName.GetHashCode()).GetHashCode();
        }

        /// <summary>
        /// A new instance on every read, so test for emptiness with IsNullOrEmpty or ==.
        /// </summary>
        public static StatisticsId Empty
        {
            get
            {
                return CreateEmptyStatisticsId();
            }
        }

        static StatisticsId CreateEmptyStatisticsId()
        {
            return new StatisticsId(string.Empty);
        }
    }
}
