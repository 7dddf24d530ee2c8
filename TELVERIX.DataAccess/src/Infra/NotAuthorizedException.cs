using System;

namespace TELVERIX.DataAccess.Infra
{
    /// <summary>
    /// Separate type so callers can catch refused authorization apart from other failures.
    /// </summary>
    public class NotAuthorizedException : Exception
    {
        public NotAuthorizedException(string messsage) : base(messsage)
        {
        }

        public NotAuthorizedException(string messsage, Exception innerException) : base(messsage, innerException)
        {
        }
    }
}
