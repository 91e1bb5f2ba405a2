/*
 * Stand-in for the core types of the maker's common social library (EPiServer.Social.Common),
 * which no registry serves here. Only the members that the ratings parts call are written.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace EPiServer.Social.Common
{
    /// <summary>
    /// An entity id held as a string. Two identifiers of one type are equal when their ids are.
    /// </summary>
    public abstract class Identifier
    {
        protected Identifier(string id)
        {
            this.Id = id;
        }

        public string Id { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as Identifier;
            return other != null && other.GetType() == this.GetType() && string.Equals(this.Id, other.Id);
        }

        public override int GetHashCode()
        {
            return this.Id == null ? 0 : this.Id.GetHashCode();
        }

        public override string ToString()
        {
            return this.Id;
        }
    }

    /// <summary>
    /// Refers to a user or a resource, such as the rater or the target of a rating.
    /// </summary>
    public class Reference : Identifier
    {
        private Reference(string id) : base(id) { }

        public static Reference Empty
        {
            get { return new Reference(string.Empty); }
        }

        public static Reference Create(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("A value that is not null or empty is required to create a Reference.");
            }

            return new Reference(id);
        }

        public static bool IsNullOrEmpty(Reference reference)
        {
            return reference == null || string.IsNullOrEmpty(reference.Id);
        }
    }

    /// <summary>
    /// A stored item together with the extension data saved beside it.
    /// </summary>
    public class Composite<TData, TExtension>
    {
        public Composite(TData data, TExtension extension)
        {
            this.Data = data;
            this.Extension = extension;
        }

        public TData Data { get; private set; }

        public TExtension Extension { get; private set; }
    }

    public class PageInfo
    {
        public PageInfo()
        {
            this.PageSize = 10;
        }

        public int PageSize { get; set; }

        public int PageOffset { get; set; }

        public bool CalculateTotalCount { get; set; }
    }

    public class ResultPage<T>
    {
        public ResultPage(IEnumerable<T> results, long totalCount, PageInfo pageInfo, bool hasMore)
        {
            this.Results = results;
            this.TotalCount = totalCount;
            this.PageInfo = pageInfo;
            this.HasMore = hasMore;
        }

        public IEnumerable<T> Results { get; private set; }

        public long TotalCount { get; private set; }

        public PageInfo PageInfo { get; private set; }

        public bool HasMore { get; private set; }
    }

    public class Criteria<TFilter> where TFilter : new()
    {
        public Criteria()
        {
            this.Filter = new TFilter();
            this.PageInfo = new PageInfo();
        }

        public TFilter Filter { get; set; }

        public PageInfo PageInfo { get; set; }

        public IEnumerable<SortInfo> OrderBy { get; set; }
    }

    /// <summary>
    /// Criteria that also select items by the type of their extension data and, optionally, by a
    /// field of it.
    /// </summary>
    public class CompositeCriteria<TFilter, TExtension> : Criteria<TFilter> where TFilter : new()
    {
        public FilterExpression ExtensionFilter { get; set; }

        public bool IncludeSubclasses { get; set; }
    }

    /// <summary>
    /// Names a field, or a path of fields, of a type.
    /// </summary>
    public class FieldExpression
    {
        public FieldExpression(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }
    }

    public static class FieldExpressionBuilder<T>
    {
        public static FieldExpression Create(Expression<Func<T, object>> field)
        {
            var body = field.Body;
            if (body is UnaryExpression unary)
            {
                body = unary.Operand;
            }

            var names = new List<string>();
            for (var member = body as MemberExpression; member != null; member = member.Expression as MemberExpression)
            {
                names.Insert(0, member.Member.Name);
            }

            if (names.Count == 0)
            {
                throw new ArgumentException("The expression must name a field.", "field");
            }

            return new FieldExpression(string.Join(".", names));
        }
    }

    /// <summary>
    /// Matches items whose field holds the given value.
    /// </summary>
    public class FilterExpression
    {
        public FilterExpression(FieldExpression field, object value)
        {
            this.Field = field;
            this.Value = value;
        }

        public FieldExpression Field { get; private set; }

        public object Value { get; private set; }
    }

    public class SortField
    {
        public SortField(FieldExpression field)
        {
            this.Field = field;
        }

        public FieldExpression Field { get; private set; }
    }

    public class SortInfo
    {
        public SortInfo(SortField field, bool ascending)
        {
            this.Field = field;
            this.Ascending = ascending;
        }

        public SortField Field { get; private set; }

        public bool Ascending { get; private set; }
    }

    public class SocialException : Exception
    {
        public SocialException(string message) : base(message) { }

        public SocialException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// The service could not be reached, or did not answer in time.
    /// </summary>
    public class SocialCommunicationException : SocialException
    {
        public SocialCommunicationException(Exception innerException)
            : base("The social service could not be reached: " + innerException.Message, innerException) { }
    }

    public class InvalidPageInfoException : SocialException
    {
        public InvalidPageInfoException(string message) : base(message) { }
    }
}
