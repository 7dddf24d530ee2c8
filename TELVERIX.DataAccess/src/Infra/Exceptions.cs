/*
 * Two exception types with no data of their own, so callers can tell the failure apart only by its
 * type.
 */
using System;

namespace TELVERIX.DataAccess.Infra
{
    public class AuthentException : Exception
    {
        #region

        public AuthentException() { }

        #endregion
    }

    public class NotFoundException : Exception
    {
        #region

        public NotFoundException() { }

        #endregion
    }
}
