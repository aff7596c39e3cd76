namespace eaSie.Interfaces
{
    /// <summary>
    ///     Speech to text of the platform.
    /// </summary>
    public interface ISpeechRecognition
    {
        /// <summary>
        /// Starts recognition. This call returns no recognized text.
        /// </summary>
        void StartSpeechRecognition();
    }
}
