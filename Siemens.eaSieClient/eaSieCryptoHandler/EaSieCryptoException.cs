/*
 * An exception type with no state beyond Exception, offering the standard four constructors. The
 * hashing methods in CryptoHandler throw it when the input cannot be combined with the salt or the
 * hash computation fails.
 */
using System;

namespace Siemens.eaSieCryptoHandler
{
    [Serializable]
    public class EaSieCryptoException : Exception
    {

        public EaSieCryptoException() { }
        public EaSieCryptoException(string message) : base(message) { }
        public EaSieCryptoException(string message, Exception innerException) : base(message, innerException) { }
        protected EaSieCryptoException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
