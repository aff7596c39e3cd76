/*
 * A serializable exception type with no added members. Its four constructors cover no arguments, a
 * message, a message with an inner exception, and deserialization, each delegating to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Siemens.eaSieClient.Exceptions
{
    [Serializable]
    public class EaSieClientConnectionExeptions : Exception
    {
        public EaSieClientConnectionExeptions() { }
        public EaSieClientConnectionExeptions(string message) : base(message) { }
        public EaSieClientConnectionExeptions(string message, Exception inner) : base(message, inner) { }
        protected EaSieClientConnectionExeptions(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }
}
