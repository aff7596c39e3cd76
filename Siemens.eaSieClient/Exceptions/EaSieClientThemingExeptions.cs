/*
 * An exception type adding no data to Exception. It has the conventional parameterless, message,
 * message-plus-inner and protected serialization constructors, each simply handing its arguments
 * to the base class.
 */
using System;
using System.Runtime.Serialization;

namespace Siemens.eaSieClient.Exceptions
{
    [Serializable]
    public class EaSieClientThemingExeptions : Exception
    {
        public EaSieClientThemingExeptions() {}
        public EaSieClientThemingExeptions(string message) : base(message) {}
        public EaSieClientThemingExeptions(string message, Exception inner) : base(message, inner){}
        protected EaSieClientThemingExeptions(
         SerializationInfo info,
         StreamingContext context) : base(info, context){}
    }
}
