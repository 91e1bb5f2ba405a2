/*
 * Stand-in for the REST contracts of the maker's common social library
 * (EPiServer.Social.Common.Rest.Contracts): the bodies that travel between the client library and
 * the ratings service.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace EPiServer.Social.Common.Rest.Contracts
{
    public class ErrorResponse
    {
        public string Code { get; set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// Extension data sent to the service: the full name of its type, the names of that type's
    /// base classes (so that a query may include subclasses) and the data itself.
    /// </summary>
    public class ExtensionRequest
    {
        public string Type { get; set; }

        public List<string> BaseTypes { get; set; }

        public object Data { get; set; }
    }

    public class ExtensionResponse
    {
        public string Type { get; set; }

        public JToken Data { get; set; }
    }

    /// <summary>
    /// An extension filter: the path of a field of the extension data and the value it must hold.
    /// </summary>
    public class FilterExpressionContract
    {
        public string Field { get; set; }

        public string Value { get; set; }
    }
}

namespace EPiServer.Social.Common.Rest
{
    /// <summary>
    /// One page of results from the service, with the total count when it was asked for.
    /// </summary>
    public class PagedResponse<T>
    {
        public List<T> Results { get; set; }

        public long TotalCount { get; set; }

        public bool HasMore { get; set; }
    }
}
