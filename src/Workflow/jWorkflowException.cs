/*
 * Fault detail carried by FaultException<jWorkflowException>, so WCF clients receive the message.
 * ThrowNew stores a LastError cookie through ServerHelper before throwing the fault. Domain
 * service errors take a separate path marked by error code 5243, which IsjWorkflowException
 * checks.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace solbeBex.Service.Workflow
{
    [Serializable]
    [DataContract]
    public class jWorkflowException
    {
        public jWorkflowException()
        {
        }

        public jWorkflowException(string message)
        {
            Message = message;
        }

        [DataMember]
        public string Message { get; set; }

        internal static FaultException<jWorkflowException> CreateNew(string message)
        {
            return new FaultException<jWorkflowException>(new jWorkflowException(message), message);
        }

        public static void ThrowNew(string message)
        {
            // Adding a new GUID before the message gives the cookie a distinct value on each
            // error.
            ServerHelper.SetCookie("LastError", "idis"+Guid.NewGuid()+message, true);
            throw CreateNew(message);
        }

        public static void ThrowNewDomainException(string message)
        {
            throw new System.ServiceModel.DomainServices.Server.DomainException(message, 5243);
        }

        public static bool IsjWorkflowException(System.ServiceModel.DomainServices.Server.DomainException exception)
        {
            return exception.ErrorCode == 5243;
        }
    }
}
