using selnoVik;
using Serilog;
using Serilog.Configuration;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace selnoVik {
	/// <summary>
	/// Serilog extension.
	/// </summary>
	public static class SerilogExtension {

		/// <summary>
		/// Specifies that a UTC timestamp should be attached to each log message
		/// as a log event property.
		/// </summary>
		/// <returns>Configuration object allowing method chaining.</returns>
		public static LoggerConfiguration WithUtcTimestamp(this LoggerEnrichmentConfiguration enrich) {

			// An extension method can be called on a null receiver, hence the explicit check.
			if (enrich == null)
				throw new ArgumentNullException(nameof(enrich));

			// With<T> builds one enricher instance that every event of the logger shares.
			return enrich.With<UtcTimestampEnricher>();
		}

		/// <summary>
		/// Specifies that the source (source context and method) should be attached
		/// to each log message as a log event property.
		/// </summary>
		/// <returns>Configuration object allowing method chaining.</returns>
		public static LoggerConfiguration WithSourceLocation(this LoggerEnrichmentConfiguration enrich) {

			if (enrich == null)
				throw new ArgumentNullException(nameof(enrich));

			// Reads only properties already on the event when it runs; absent ones render as
			// placeholders.
			return enrich.With<SourceLocationEnricher>();
		}
	}
}
