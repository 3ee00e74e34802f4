/*
 * Exception for database-service failures, optionally carrying the underlying cause as its inner
 * exception.
 */
using System;

namespace ObvaRo.ModuleApi.Db
{
    public class ObvaRoDbServiceException : Exception
    {
        public ObvaRoDbServiceException(string msg)
            : base(msg)
        {
        }
        public ObvaRoDbServiceException(string msg, Exception ex)
            : base(msg, ex)
        {
        }
    }
}
