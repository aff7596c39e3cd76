using System;

namespace eaSieAppPlatforms.Exceptions
{
    /// <summary>
    /// The device has no microphone for speech recognition.
    /// </summary>
    public class MicNotFoundException : Exception
    {
        /// <summary>
        /// Carries only a message, with no inner exception.
        /// </summary>
        public MicNotFoundException(string message) : base(message)
        {
        }
    }
}
