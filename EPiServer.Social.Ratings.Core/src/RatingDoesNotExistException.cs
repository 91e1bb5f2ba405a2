/*
 * Exception for a requested rating that was not found, with a default message.
 */
namespace EPiServer.Social.Ratings.Core
{
    using System;

    public class RatingDoesNotExistException : Exception
    {
        public RatingDoesNotExistException(string message = "Specified rating was not found.") : base(message)
        {
        }
    }
}
