/*
 * A serializable exception with no extra members. It supplies the four conventional constructors,
 * covering none, message, message with inner exception and deserialization, and all forward to
 * Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Siemens.eaSieClient.Exceptions
{
    [Serializable]
    public class EaSieSseReadDataException : Exception
    {
        public EaSieSseReadDataException() {}
        public EaSieSseReadDataException(string message) : base(message) {}
        public EaSieSseReadDataException(string message, Exception inner) : base(message, inner){}
        protected EaSieSseReadDataException(
         SerializationInfo info,
         StreamingContext context) : base(info, context){}
    }
}
