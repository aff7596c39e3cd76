/*
 * A distinct, serializable exception type with no fields of its own. Callers can catch it
 * separately, and its four standard constructors only forward message, inner exception or
 * serialization data to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Siemens.eaSieClient.Exceptions
{
    [Serializable]
    public class EaSieClientTelegramErrorExeptions : Exception
    {
        public EaSieClientTelegramErrorExeptions() {}
        public EaSieClientTelegramErrorExeptions(string message) : base(message) {}
        public EaSieClientTelegramErrorExeptions(string message, Exception inner) : base(message, inner){}
        protected EaSieClientTelegramErrorExeptions(
         SerializationInfo info,
         StreamingContext context) : base(info, context){}
    }
}
