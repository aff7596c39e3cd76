using System.IO;

namespace eaSieAppPlatforms.Interfaces
{
    /// <summary>
    /// AbstractBaseServiceContainer writes the Serilog file log to LogFilePathBaseName.
    /// </summary>
    public interface IAppAnalysis
    {
        /// <summary>
        /// Path of the app's log file (the logger adds its roll date to the name).
        /// </summary>
        string LogFilePathBaseName { get; }

        /// <summary>
        /// Stream of the current log file, null when there is none.
        /// </summary>
        Stream DebugLogStream { get; }
    }
}
