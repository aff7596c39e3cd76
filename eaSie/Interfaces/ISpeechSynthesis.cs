namespace eaSie.Interfaces
{
    /// <summary>
    ///     Text to speech of the platform.
    /// </summary>
    public interface ISpeechSynthesis
    {
        /// <summary>
        /// Reads the given text aloud.
        /// </summary>
        void Speak(string text);
    }
}
