/*
 * Exception for a failed attempt to open a company file connection, keeping the original failure
 * as its inner exception.
 */
using System;

namespace VALNEVIK.Huxley.Library.FileMetaData
{
    public class ConnectionFailedException : Exception
    {
        public ConnectionFailedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
