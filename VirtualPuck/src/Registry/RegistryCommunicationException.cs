/*
 * Raised when a registry call fails or returns an unusable reply. The two-argument form keeps the
 * underlying transport exception.
 */
using System;
namespace VirtualPuck.Registry
{
    public class RegistryCommunicationException : ApplicationException
    {
        public RegistryCommunicationException(string message, Exception innerException) : base(message, innerException)
        {
        }


        public RegistryCommunicationException(string message) : base(message)
        {
        }
    }
}
