/*
 * Exception for a second rating on the same target by the same rater, with a default message.
 */
namespace EPiServer.Social.Ratings.Core
{
    using System;

    public class DuplicateRatingException : Exception
    {
        public DuplicateRatingException(string message = "A rating already exists for the specified combination of target and rater") : base(message)
        {
        }
    }
}
