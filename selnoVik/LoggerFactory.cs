using Microsoft.Extensions.Logging;
using System;

namespace selnoVik {
	/// <summary>
	/// Creates and configures instances of ILogger
	/// </summary>
	public class LoggerFactory : ILoggingAdapterFactory {

		/// <summary>
		/// Set once in the constructor; this class only forwards to it.
		/// </summary>
		readonly Func<ILoggerFactory, string, ILogger> createLogger;

		/// <summary>
		/// Initializes a new instance of the <see cref="LoggerFactory"/> class.
		/// </summary>
		/// <param name="createLogger">The create logger.</param>
		public LoggerFactory(Func<ILoggerFactory, string, ILogger> createLogger) {

			this.createLogger = createLogger;
		}

		/// <summary>
		/// Calls the createLogger delegate.
		/// </summary>
		/// <param name="loggerFactory">The logger factory.</param>
		/// <param name="categoryName">Name of the category.</param>
		/// <returns>The logger</returns>
		public ILogger GetILogger(ILoggerFactory loggerFactory, string categoryName) {

			// Arguments pass through unchanged; the delegate alone decides which logger each
			// category gets.
			return createLogger(loggerFactory, categoryName);
		}
	}
}
