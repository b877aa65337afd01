// Stand-in for WCF RIA Services' DomainException (System.ServiceModel.DomainServices.Server),
// which no registry here serves: only the members that Security calls.
using System;

namespace System.ServiceModel.DomainServices.Server
{
    public class DomainException : Exception
    {
        public DomainException(string message, int errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; set; }
    }
}
