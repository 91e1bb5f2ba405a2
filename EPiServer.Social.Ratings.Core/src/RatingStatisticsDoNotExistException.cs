/*
 * Exception for missing rating statistics; its parameterless constructor leaves the base default
 * message.
 */
namespace EPiServer.Social.Ratings.Core
{
    using System;

    public class RatingStatisticsDoNotExistException : Exception
    {
        public RatingStatisticsDoNotExistException()
        {
        }

        public RatingStatisticsDoNotExistException(string message)
            : base(message)
        {
        }
    }
}
