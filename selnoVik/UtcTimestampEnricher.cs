using Serilog.Core;
using Serilog.Events;

namespace selnoVik {
	/// <summary>
	/// This class implements the Serilog Enricher interface to add the UTC timestamp
	/// of the log event as a log property.
	/// </summary>
	public class UtcTimestampEnricher : ILogEventEnricher {

		/// <summary>
		/// Enrich the log event.
		/// </summary>
		/// <param name="logEvent">The log event to enrich.</param>
		/// <param name="propertyFactory">Factory for creating new properties to add to the event.</param>
		public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory) {

			// Timestamp keeps its offset; UtcDateTime converts it, e.g. 10:00+02:00 becomes 08:00
			// UTC. Null arguments are ignored; an existing UtcTimestamp property wins.
			if (logEvent != null && propertyFactory != null)
				logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("UtcTimestamp", logEvent.Timestamp.UtcDateTime));
		}
	}
}
