/*
 * An exception type that carries nothing beyond Exception itself. It offers the standard empty,
 * message, message-with-inner and protected deserialization constructors, and all of them simply
 * forward to the base class.
 */
using System;
using System.Runtime.Serialization;

namespace Siemens.eaSieClient.Exceptions
{
    [Serializable]
    public class EaSieClientConfigurationExeptions : Exception
    {
        public EaSieClientConfigurationExeptions() {}
        public EaSieClientConfigurationExeptions(string message) : base(message) {}
        public EaSieClientConfigurationExeptions(string message, Exception inner) : base(message, inner){}
        protected EaSieClientConfigurationExeptions(
         SerializationInfo info,
         StreamingContext context) : base(info, context){}
    }
}
