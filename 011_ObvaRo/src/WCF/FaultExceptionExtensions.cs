using System;
using System.Linq;
using System.ServiceModel;

namespace ObvaRo.WCF
{
    /// <summary>
    /// Rebuilds on the client the exception a service sent back as ExceptionDetail.
    /// </summary>
    public static class FaultExceptionExtensions
    {
        public static Exception RemoteException(this FaultException<ExceptionDetail> fault)
        {
            return fault.Detail.ExtractException();
        }

        /// <summary>
        /// An exception of the type named in the detail when this side knows the type and can make
        /// one from a message and an inner exception; otherwise a plain Exception with the message.
        /// </summary>
        public static Exception ExtractException(this ExceptionDetail detail)
        {
            Exception inner = detail.InnerException == null ? null : detail.InnerException.ExtractException();
            Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(detail.Type)).FirstOrDefault(t => t != null);
            try
            {
                return (Exception)Activator.CreateInstance(type, detail.Message, inner);
            }
            catch (Exception)
            {
                return new Exception(detail.Message, inner);
            }
        }
    }
}
