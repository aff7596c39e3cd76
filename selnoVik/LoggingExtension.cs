using selnoVik;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace selnoVik {
	/// <summary>
	/// Provides convenience methods for creating instances of <see cref = "ILogger" /> with the given type parameter
	/// and the closed Category and LogState categories set as parameters.
	/// </summary>
	public static class LoggingExtension {

		/// <summary>
		/// Creates a new <see cref = "ILogger" />.
		/// </summary>
		/// <param name="serviceProvider">serviceProvider used to resolve the provider used to generate new service instances.</param>
		/// <returns>The <see cref="ILogger" />.</returns>
		public static ILogger<T> GetLogger<T>(this IServiceProvider serviceProvider) {

			// ILogger<T> resolves only when logging is registered in the container; otherwise
			// GetRequiredService throws InvalidOperationException. Its category name is the full
			// name of T.
			return serviceProvider.GetRequiredService<ILogger<T>>();
		}

		/// <summary>
		/// Creates a new <see cref = "ILogger" />.
		/// </summary>
		/// <param name="serviceProviderContext">serviceProvider used to resolve the provider used to generate new service instances.</param>
		/// <param name="categoryName">The category name for messages produced by the logger.</param>
		/// <returns>The <see cref="ILogger" />.</returns>
		public static ILogger GetLogger(this IServiceProvider serviceProviderContext, string categoryName) {

			// Both services are required, and either one missing throws InvalidOperationException.
			// The factory is resolved first, so a container lacking both reports the factory.
			var loggerFactory = serviceProviderContext.GetRequiredService<ILoggerFactory>();
			var loggerAdaptor = serviceProviderContext.GetRequiredService<ILoggingAdapterFactory>();
			// The returned logger comes from the adapter; the factory is only handed to it along
			// with the category name.
			return loggerAdaptor.GetILogger(loggerFactory, categoryName);
		}

		#region LogDebug

		/// <summary>
		/// Formats and writes a debug log message.
		/// </summary>
		/// <typeparam name="TState">The type of the state. Must be of type <seealso cref = "EaSieLogState"/>.</typeparam>
		/// <param name="logger">The logger.</param>
		/// <param name="state">The log state.</param>
		public static void LogDebug<TState>(this ILogger logger, TState state) where TState : EaSieLogState {

			// Every method in this class does nothing when logger is null. The EventId is the
			// default (id 0, no name) and the formatter is null, so the text travels inside the
			// EaSieLogState rather than through a formatter.
			logger?.Log(LogLevel.Debug, default(EventId), state, null, default(Func<TState, Exception, string>));
		}

		/// <summary>
		/// Formats and writes a debug log message.
		/// </summary>
		/// <typeparam name="TState">The type of the state. Must be of type <seealso cref = "EaSieLogState"/>.</typeparam>
		/// <param name="logger">The logger.</param>
		/// <param name="state">The log state.</param>
		/// <param name="ex">The exception related to this debug.</param>
		public static void LogDebug<TState>(this ILogger logger, TState state, Exception ex) where TState : EaSieLogState {

			// The exception goes to Log separately from the state. A null ex is allowed and logs
			// the state alone.
			logger?.Log(LogLevel.Debug, default(EventId), state, ex, default(Func<TState, Exception, string>));
		}

		public static void LogDebug(this ILogger logger, Exception ex, [CallerMemberName]string memberName = "") {

			// Without the null check, reading ex.Message would throw; a null ex logs nothing.
			if (logger != null && ex != null) {

				// Only ex.Message becomes the text; inner exceptions and the stack trace travel
				// with ex itself. The two-argument constructor is used, so the category is
				// whatever it sets, not Category assigned here.
				logger.Log(LogLevel.Debug, default(EventId), new EaSieLogState(ex.Message, memberName), ex, default(Func<EaSieLogState, Exception, string>));
			}
		}

		/// <summary>
		/// A second string argument fills memberName and overrides the calling member's name. It is
		/// not a format argument. It also binds here rather than to the Microsoft LogDebug(string,
		/// params object[]), because string to string is a better conversion than string to object.
		/// </summary>
		public static void LogDebug(this ILogger logger, string message, [CallerMemberName]string memberName = "") {

			if (logger != null)
				logger.Log(LogLevel.Debug, default(EventId), new EaSieLogState(message, memberName), null, default(Func<EaSieLogState, Exception, string>));
		}

		/// <summary>
		/// With a category first, a following string is the message. The member name changes only
		/// when method is passed by name.
		/// </summary>
		public static void LogDebug(this ILogger logger, LogCategory category, string message, [CallerMemberName]string method = "") {

			if (logger != null) {

				// The initializer runs after the constructor, so the Category and Method set here
				// replace whatever the constructor derived from its arguments.
				var state = new EaSieLogState(message, method) { Category = category, Method = method };
				logger.Log(LogLevel.Debug, default(EventId), state, null, default(Func<EaSieLogState, Exception, string>));
			}
		}

		/// <summary>
		/// The message is empty, so only the category and the calling member identify the entry.
		/// LogDebug(category, "x") binds to the message overload instead of this one.
		/// </summary>
		public static void LogDebug(this ILogger logger, LogCategory category, [CallerMemberName]string method = "") {

			if (logger != null) {

				var state = new EaSieLogState(string.Empty, method) { Category = category, Method = method };
				logger.Log(LogLevel.Debug, default(EventId), state, null, default(Func<EaSieLogState, Exception, string>));
			}
		}

		/// <summary>
		/// ex may be null; the entry is then the same as from the overload without an exception.
		/// </summary>
		public static void LogDebug(this ILogger logger, LogCategory category, string message, Exception ex, [CallerMemberName]string method = "") {

			if (logger != null) {

				var state = new EaSieLogState(message, method) { Category = category, Method = method };
				logger.Log(LogLevel.Debug, default(EventId), state, ex, default(Func<EaSieLogState, Exception, string>));
			}
		}

		/// <summary>
		/// The message stays empty even though ex is given, because ex is not passed to the state.
		/// Compare LogDebug(Exception), which copies ex.Message into the state.
		/// </summary>
		public static void LogDebug(this ILogger logger, LogCategory category, Exception ex, [CallerMemberName]string method = "") {

			if (logger != null) {

				var state = new EaSieLogState(string.Empty, method) { Category = category, Method = method };
				logger.Log(LogLevel.Debug, default(EventId), state, ex, default(Func<EaSieLogState, Exception, string>));
			}
		}

		#endregion

		#region LogInformation

		/// <summary>
		/// Formats and writes an information log message.
		/// </summary>
		/// <typeparam name="TState">The type of the state. Must be of type <seealso cref = "EaSieLogState"/>.</typeparam>
		/// <param name="logger">The logger.</param>
		/// <param name="state">The log state.</param>
		public static void LogInformation<TState>(this ILogger logger, TState state) where TState : EaSieLogState {

			// Same shape as the LogDebug overloads; only the level differs.
			logger?.Log(LogLevel.Information, default(EventId), state, null, default(Func<TState, Exception, string>));
		}

		/// <summary>
		/// Same null rule as LogDebug(Exception): nothing is logged for a null logger or a null ex.
		/// </summary>
		public static void LogInformation(this ILogger logger, Exception ex, [CallerMemberName]string memberName = "") {

			if (logger != null && ex != null)
				logger.Log(LogLevel.Information, default(EventId), new EaSieLogState(ex.Message, memberName), ex, default(Func<EaSieLogState, Exception, string>));
		}

		/// <summary>
		/// Formats and writes an information log message.
		/// </summary>
		/// <typeparam name="TState">The type of the state. Must be of type <seealso cref = "EaSieLogState"/>.</typeparam>
		/// <param name="logger">The logger.</param>
		/// <param name="state">The log state.</param>
		/// <param name="ex">The exception related to this information.</param>
		public static void LogInformation<TState>(this ILogger logger, TState state, Exception ex) where TState : EaSieLogState {

			logger?.Log(LogLevel.Information, default(EventId), state, ex, default(Func<TState, Exception, string>));
		}

		/// <summary>
		/// A second string argument sets memberName, not a format argument.
		/// </summary>
		public static void LogInformation(this ILogger logger, string message, [CallerMemberName]string memberName = "") {

			if (logger != null)
				logger.Log(LogLevel.Information, default(EventId), new EaSieLogState(message, memberName), null, default(Func<EaSieLogState, Exception, string>));
		}

		public static void LogInformation(this ILogger logger, LogCategory category, string message, [CallerMemberName]string method = "") {

			if (logger != null) {

				var state = new EaSieLogState(message, method) { Category = category, Method = method };
				logger.Log(LogLevel.Information, default(EventId), state, null, default(Func<EaSieLogState, Exception, string>));
			}
		}

		/// <summary>
		/// Empty message; only the category and the member identify the entry.
		/// </summary>
		public static void LogInformation(this ILogger logger, LogCategory category, [CallerMemberName]string method = "") {

			if (logger != null) {

				var state = new EaSieLogState(string.Empty, method) { Category = category, Method = method };
				logger.Log(LogLevel.Information, default(EventId), state, null, default(Func<EaSieLogState, Exception, string>));
			}
		}

		public static void LogInformation(this ILogger logger, LogCategory category, string message, Exception ex, [CallerMemberName]string method = "") {

			if (logger != null) {

				var state = new EaSieLogState(message, method) { Category = category, Method = method };
				logger.Log(LogLevel.Information, default(EventId), state, ex, default(Func<EaSieLogState, Exception, string>));
			}
		}

		/// <summary>
		/// ex is not passed to the state, so the message stays empty.
		/// </summary>
		public static void LogInformation(this ILogger logger, LogCategory category, Exception ex, [CallerMemberName]string method = "") {

			if (logger != null) {

				var state = new EaSieLogState(string.Empty, method) { Category = category, Method = method };
				logger.Log(LogLevel.Information, default(EventId), state, ex, default(Func<EaSieLogState, Exception, string>));
			}
		}

		#endregion

		#region LogWarning

		/// <summary>
		/// Formats and writes a warning log message.
		/// </summary>
		/// <typeparam name="TState">The type of the state. Must be of type <seealso cref = "EaSieLogState"/>.</typeparam>
		/// <param name="logger">The logger.</param>
		/// <param name="state">The log state.</param>
		public static void LogWarning<TState>(this ILogger logger, TState state) where TState : EaSieLogState {

			logger?.Log(LogLevel.Warning, default(EventId), state, null, default(Func<TState, Exception, string>));
		}

		/// <summary>
		/// Formats and writes a warning log message.
		/// </summary>
		/// <typeparam name="TState">The type of the state. Must be of type <seealso cref = "EaSieLogState"/>.</typeparam>
		/// <param name="logger">The logger.</param>
		/// <param name="state">The log state.</param>
		/// <param name="ex">The exception related to this warning.</param>
		public static void LogWarning<TState>(this ILogger logger, TState state, Exception ex) where TState : EaSieLogState {

			logger?.Log(LogLevel.Warning, default(EventId), state, ex, default(Func<TState, Exception, string>));
		}

		/// <summary>
		/// Nothing is logged for a null ex, since ex.Message would otherwise throw.
		/// </summary>
		public static void LogWarning(this ILogger logger, Exception ex, [CallerMemberName]string memberName = "") {

			if (logger != null && ex != null)
				logger.Log(LogLevel.Warning, default(EventId), new EaSieLogState(ex.Message, memberName), ex, default(Func<EaSieLogState, Exception, string>));
		}

		/// <summary>
		/// A second string argument sets memberName, not a format argument.
		/// </summary>
		public static void LogWarning(this ILogger logger, string message, [CallerMemberName]string memberName = "") {

			if (logger != null)
				logger.Log(LogLevel.Warning, default(EventId), new EaSieLogState(message, memberName), null, default(Func<EaSieLogState, Exception, string>));
		}

		public static void LogWarning(this ILogger logger, LogCategory category, string message, [CallerMemberName]string method = "") {

			if (logger != null) {

				var state = new EaSieLogState(message, method) { Category = category, Method = method };
				logger.Log(LogLevel.Warning, default(EventId), state, null, default(Func<EaSieLogState, Exception, string>));
			}
		}

		/// <summary>
		/// Empty message; only the category and the member identify the entry.
		/// </summary>
		public static void LogWarning(this ILogger logger, LogCategory category, [CallerMemberName]string method = "") {

			if (logger != null) {

				var state = new EaSieLogState(string.Empty, method) { Category = category, Method = method };
				logger.Log(LogLevel.Warning, default(EventId), state, null, default(Func<EaSieLogState, Exception, string>));
			}
		}

		public static void LogWarning(this ILogger logger, LogCategory category, string message, Exception ex, [CallerMemberName]string method = "") {

			if (logger != null) {

				var state = new EaSieLogState(message, method) { Category = category, Method = method };
				logger.Log(LogLevel.Warning, default(EventId), state, ex, default(Func<EaSieLogState, Exception, string>));
			}
		}

		/// <summary>
		/// ex is not passed to the state, so the message stays empty.
		/// </summary>
		public static void LogWarning(this ILogger logger, LogCategory category, Exception ex, [CallerMemberName]string method = "") {

			if (logger != null) {

				var state = new EaSieLogState(string.Empty, method) { Category = category, Method = method };
				logger.Log(LogLevel.Warning, default(EventId), state, ex, default(Func<EaSieLogState, Exception, string>));
			}
		}

		#endregion

		#region LogError

		/// <summary>
		/// Formats and writes an error log message.
		/// </summary>
		/// <typeparam name="TState">The type of the state. Must be of type <seealso cref = "EaSieLogState"/>.</typeparam>
		/// <param name="logger">The logger.</param>
		/// <param name="state">The log state.</param>
		public static void LogError<TState>(this ILogger logger, TState state) where TState : EaSieLogState {

			logger?.Log(LogLevel.Error, default(EventId), state, null, default(Func<TState, Exception, string>));
		}

		/// <summary>
		/// Formats and writes an error log message.
		/// </summary>
		/// <typeparam name="TState">The type of the state. Must be of type <seealso cref = "EaSieLogState"/>.</typeparam>
		/// <param name="logger">The logger.</param>
		/// <param name="state">The log state.</param>
		/// <param name="ex">The exception related to this error.</param>
		public static void LogError<TState>(this ILogger logger, TState state, Exception ex) where TState : EaSieLogState {

			logger?.Log(LogLevel.Error, default(EventId), state, ex, default(Func<TState, Exception, string>));
		}

		/// <summary>
		/// Unlike the string overloads for the other levels, this one passes LogCategory.Exception
		/// to the state constructor.
		/// </summary>
		public static void LogError(this ILogger logger, string message, [CallerMemberName]string memberName = "") {

			if (logger != null)
				logger.Log(LogLevel.Error, default(EventId), new EaSieLogState(message, LogCategory.Exception, memberName), null, default(Func<EaSieLogState, Exception, string>));
		}

		/// <summary>
		/// Empty message; only the category and the member identify the entry.
		/// </summary>
		public static void LogError(this ILogger logger, LogCategory category, [CallerMemberName]string method = "") {

			if (logger != null) {

				var state = new EaSieLogState(string.Empty, method) { Category = category, Method = method };
				logger.Log(LogLevel.Error, default(EventId), state, null, default(Func<EaSieLogState, Exception, string>));
			}
		}

		public static void LogError(this ILogger logger, LogCategory category, string message, [CallerMemberName]string method = "") {

			if (logger != null) {

				var state = new EaSieLogState(message, method) { Category = category, Method = method };
				logger.Log(LogLevel.Error, default(EventId), state, null, default(Func<EaSieLogState, Exception, string>));
			}
		}

		public static void LogError(this ILogger logger, LogCategory category, string message, Exception ex, [CallerMemberName]string method = "") {

			if (logger != null) {

				var state = new EaSieLogState(message, method) { Category = category, Method = method };
				logger.Log(LogLevel.Error, default(EventId), state, ex, default(Func<EaSieLogState, Exception, string>));
			}
		}

		/// <summary>
		/// ex is not passed to the state, so the message stays empty.
		/// </summary>
		public static void LogError(this ILogger logger, LogCategory category, Exception ex, [CallerMemberName]string method = "") {

			if (logger != null) {

				var state = new EaSieLogState(string.Empty, method) { Category = category, Method = method };
				logger.Log(LogLevel.Error, default(EventId), state, ex, default(Func<EaSieLogState, Exception, string>));
			}
		}

		public static void LogError(this ILogger logger, Exception ex, [CallerMemberName]string method = "") {

			if (logger != null) {

				// The state is built from the exception object itself, not from ex.Message as the
				// other exception-only overloads do.
				var state = new EaSieLogState(ex, method);
				logger.Log(LogLevel.Error, default(EventId), state, ex, default(Func<EaSieLogState, Exception, string>));
			}
		}

		#endregion

		#region LogException

		/// <summary>
		/// This logs at LogLevel.Error, with LogCategory.Exception and ex.Message as the text.
		/// Nothing is logged when logger or ex is null.
		/// </summary>
		public static void LogException(this ILogger logger, Exception ex, [CallerMemberName]string method = "") {

			if (logger != null && ex != null)
				logger.Log(LogLevel.Error, default(EventId), new EaSieLogState(ex.Message, LogCategory.Exception, method), ex, default(Func<EaSieLogState, Exception, string>));
		}

		#endregion

		#region LogCritical

		/// <summary>
		/// Formats and writes a critical log message.
		/// </summary>
		/// <typeparam name="TState">The type of the state. Must be of type <seealso cref = "EaSieLogState"/>.</typeparam>
		/// <param name="logger">The logger.</param>
		/// <param name="state">The log state.</param>
		public static void LogCritical<TState>(this ILogger logger, TState state) where TState : EaSieLogState {

			logger?.Log(LogLevel.Critical, default(EventId), state, null, default(Func<TState, Exception, string>));
		}

		/// <summary>
		/// The two-argument constructor is used, so the category is whatever that constructor sets,
		/// not Exception. A null ex logs nothing.
		/// </summary>
		public static void LogCritical(this ILogger logger, Exception ex, [CallerMemberName]string memberName = "") {

			if (logger != null && ex != null)
				logger.Log(LogLevel.Critical, default(EventId), new EaSieLogState(ex.Message, memberName), ex, default(Func<EaSieLogState, Exception, string>));
		}

		/// <summary>
		/// Formats and writes a critical log message.
		/// </summary>
		/// <typeparam name="TState">The type of the state. Must be of type <seealso cref = "EaSieLogState"/>.</typeparam>
		/// <param name="logger">The logger.</param>
		/// <param name="state">The log state.</param>
		/// <param name="ex">The exception related to this critical.</param>
		public static void LogCritical<TState>(this ILogger logger, TState state, Exception ex) where TState : EaSieLogState {

			logger?.Log(LogLevel.Critical, default(EventId), state, ex, default(Func<TState, Exception, string>));
		}

		/// <summary>
		/// A second string argument sets memberName, not a format argument.
		/// </summary>
		public static void LogCritical(this ILogger logger, string message, [CallerMemberName]string memberName = "") {

			if (logger != null)
				logger.Log(LogLevel.Critical, default(EventId), new EaSieLogState(message, memberName), null, default(Func<EaSieLogState, Exception, string>));
		}

		public static void LogCritical(this ILogger logger, LogCategory category, string message, [CallerMemberName]string method = "") {

			if (logger != null) {

				var state = new EaSieLogState(message, method) { Category = category, Method = method };
				logger.Log(LogLevel.Critical, default(EventId), state, null, default(Func<EaSieLogState, Exception, string>));
			}
		}

		/// <summary>
		/// Empty message; only the category and the member identify the entry.
		/// </summary>
		public static void LogCritical(this ILogger logger, LogCategory category, [CallerMemberName]string method = "") {

			if (logger != null) {

				var state = new EaSieLogState(string.Empty, method) { Category = category, Method = method };
				logger.Log(LogLevel.Critical, default(EventId), state, null, default(Func<EaSieLogState, Exception, string>));
			}
		}

		public static void LogCritical(this ILogger logger, LogCategory category, string message, Exception ex, [CallerMemberName]string method = "") {

			if (logger != null) {

				var state = new EaSieLogState(message, method) { Category = category, Method = method };
				logger.Log(LogLevel.Critical, default(EventId), state, ex, default(Func<EaSieLogState, Exception, string>));
			}
		}

		/// <summary>
		/// ex is not passed to the state, so the message stays empty.
		/// </summary>
		public static void LogCritical(this ILogger logger, LogCategory category, Exception ex, [CallerMemberName]string method = "") {

			if (logger != null) {

				var state = new EaSieLogState(string.Empty, method) { Category = category, Method = method };
				logger.Log(LogLevel.Critical, default(EventId), state, ex, default(Func<EaSieLogState, Exception, string>));
			}
		}

		#endregion
	}
}
