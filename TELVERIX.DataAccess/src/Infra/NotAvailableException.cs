/*
 * A separate exception type that callers can catch apart from others, holding a message and,
 * optionally, the exception that caused it.
 */
using System;

namespace TELVERIX.DataAccess.Infra
{
    public class NotAvailableException : Exception
    {
        public NotAvailableException(string message) : base(message)
        {
        }

        public NotAvailableException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
