/*
 * A distinct exception type that callers can catch on its own, carrying a message and, optionally,
 * the wrapped inner exception.
 */
using System;

namespace TELVERIX.DataAccess.Infra
{
    public class NotAuthorizedException : Exception
    {
        public NotAuthorizedException(string message) : base(message)
        {
        }

        public NotAuthorizedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
