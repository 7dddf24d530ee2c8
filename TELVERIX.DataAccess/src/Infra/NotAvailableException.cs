using System;

namespace TELVERIX.DataAccess.Infra
{
    public class NotAvailableException : Exception
    {
        public NotAvailableException(string messsage) : base(messsage)
        {
        }

        /// <summary>
        /// Wrap the underlying exception so callers keep the cause of unavailability.
        /// </summary>
        public NotAvailableException(string messsage, Exception innerException) : base(messsage, innerException)
        {
        }
    }
}
