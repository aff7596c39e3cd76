/*
 * A separate exception type with no extra state. It adds only the usual parameterless, message,
 * message-plus-inner and protected serialization constructors, and each passes its arguments
 * straight to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Siemens.eaSieClient.Exceptions
{
    [Serializable]
    public class EaSieClientCommunicationExeptions : Exception
    {
        public EaSieClientCommunicationExeptions() {}
        public EaSieClientCommunicationExeptions(string message) : base(message) {}
        public EaSieClientCommunicationExeptions(string message, Exception inner) : base(message, inner){}
        protected EaSieClientCommunicationExeptions(
         SerializationInfo info,
         StreamingContext context) : base(info, context){}
    }
}
