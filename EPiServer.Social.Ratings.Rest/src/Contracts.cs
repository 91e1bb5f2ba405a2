/*
 * The bodies and query criteria that the HTTP repositories exchange with the ratings service, and
 * the request factories that turn them into HTTP messages.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using EPiServer.Social.Common;
using EPiServer.Social.Common.Rest.Contracts;

namespace EPiServer.Social.Ratings.Rest.Contracts
{
    /// <summary>
    /// Body for adding a rating. Rater and Target are plain id strings, Value is the score, and
    /// Extension carries optional data that is stored with the rating.
    /// </summary>
    public class AddRequest
    {
        public string Rater { get; set; }

        public string Target { get; set; }

        public int Value { get; set; }

        public ExtensionRequest Extension { get; set; }
    }

    /// <summary>
    /// The id of the rating is not part of this body. IRatingRequestFactory.Update takes it as a
    /// separate argument. CurrentValue is the value the caller expects to be stored and NewValue is
    /// the value that replaces it. For example, the sample program adds a rating of 2, then updates
    /// it with CurrentValue 2 and NewValue 3.
    /// </summary>
    public class UpdateRequest
    {
        public int CurrentValue { get; set; }

        public int NewValue { get; set; }

        public ExtensionRequest Extension { get; set; }
    }

    public class RatingResponse
    {
        public string Id { get; set; }

        public string Rater { get; set; }

        public string Target { get; set; }

        public int Value { get; set; }

        public DateTime Created { get; set; }

        public DateTime Modified { get; set; }

        public ExtensionResponse Extension { get; set; }
    }

    /// <summary>
    /// Query criteria for ratings. Offset and Size select one page of results, Sort holds the
    /// ordering as text, and ExtensionType, ExtensionFilter and IncludeSubclasses narrow the
    /// results by their extension data.
    /// </summary>
    public class GetByCriteriaRequest
    {
        public string Rater { get; set; }

        public List<string> Targets { get; set; }

        public int Offset { get; set; }

        public int Size { get; set; }

        public bool CalculateTotalCount { get; set; }

        public string Sort { get; set; }

        public string ExtensionType { get; set; }

        public FilterExpressionContract ExtensionFilter { get; set; }

        public bool IncludeSubclasses { get; set; }
    }

    /// <summary>
    /// These are the same criteria as GetByCriteriaRequest but without Rater, because
    /// RatingStatisticsResponse is kept per target rather than per rater.
    /// </summary>
    public class GetStatisticsByCriteriaRequest
    {
        public List<string> Targets { get; set; }

        public int Offset { get; set; }

        public int Size { get; set; }

        public bool CalculateTotalCount { get; set; }

        public string Sort { get; set; }

        public string ExtensionType { get; set; }

        public FilterExpressionContract ExtensionFilter { get; set; }

        public bool IncludeSubclasses { get; set; }
    }

    /// <summary>
    /// Carries only extension data. The target whose statistics it updates is passed to
    /// IRatingStatisticsRequestFactory.Update separately.
    /// </summary>
    public class UpdateRatingStatisticsRequest
    {
        public ExtensionRequest Extension { get; set; }
    }

    /// <summary>
    /// Sum and TotalCount are longs, and a mean is their quotient. For example, values 4, 3 and 5
    /// give Sum 12 and TotalCount 3, so the mean is 4.
    /// </summary>
    public class RatingStatisticsResponse
    {
        public string Id { get; set; }

        public string Target { get; set; }

        public long Sum { get; set; }

        public long TotalCount { get; set; }

        public ExtensionResponse Extension { get; set; }
    }

    /// <summary>
    /// Each method returns an HttpRequestMessage, not a response. Sending the request and reading
    /// the answer happen in the caller.
    /// </summary>
    public interface IRatingRequestFactory
    {
        HttpRequestMessage Add(AddRequest addRequest);

        HttpRequestMessage Update(string id, UpdateRequest updateRequest);

        /// <summary>
        /// extensionType is optional. It is left null when the caller does not ask to read
        /// extension data.
        /// </summary>
        HttpRequestMessage Get(string id, string extensionType = null);

        HttpRequestMessage Remove(string id);

        HttpRequestMessage GetByCriteria(GetByCriteriaRequest request);

        /// <summary>
        /// The same signature appears on IRatingStatisticsRequestFactory, so a class implementing
        /// both interfaces satisfies both with one method.
        /// </summary>
        HttpRequestMessage GetStatisticsByCriteria(GetStatisticsByCriteriaRequest request);
    }

    public interface IRatingStatisticsRequestFactory
    {
        HttpRequestMessage GetStatisticsByCriteria(GetStatisticsByCriteriaRequest request);

        /// <summary>
        /// Statistics are addressed by their target Reference, whereas ratings are addressed by an
        /// id string.
        /// </summary>
        HttpRequestMessage Update(Reference target, UpdateRatingStatisticsRequest request);
    }
}
