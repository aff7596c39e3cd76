/*
 * Serializable exception that the DocumentRepresentation SetFile methods throw after resetting the
 * document, carrying the underlying I/O, format or access error as the inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace Siemens.eaSieClient.DataModel.DataStructures
{
    /// <summary>
    /// Exception type used for eaSieClient IFile/DocumentRepresentation errors which will be catched internally.
    /// </summary>
    [Serializable]
    public class EaSieFileException : Exception
    {
        public EaSieFileException()
            : base()
        {
        }

        public EaSieFileException(string message)
            : base(message)
        {
        }

        public EaSieFileException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Deserialization constructor that the Serializable attribute relies on to rebuild the
        /// exception.
        /// </summary>
        protected EaSieFileException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
