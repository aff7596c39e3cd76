/*
 * A serializable exception with no added state. It provides the standard empty, message,
 * inner-exception and serialization constructors, and each forwards directly to the base class.
 */
using System;
using System.Runtime.Serialization;

namespace Siemens.eaSieClient.Exceptions
{
    [Serializable]
    public class EaSieClientDataExeptions : Exception
    {
        public EaSieClientDataExeptions() { }
        public EaSieClientDataExeptions(string message) : base(message) { }
        public EaSieClientDataExeptions(string message, Exception inner) : base(message, inner) { }
        protected EaSieClientDataExeptions(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }
}
