using Serilog.Core;
using Serilog.Events;
using System.IO;

namespace selnoVik {
	/// <summary>
	/// This class implements the Serilog Enricher interface to add a Source log property
	/// made of the source context and the method.
	/// </summary>
	public class SourceLocationEnricher : ILogEventEnricher {

		/// <summary>
		/// Enrich the log event.
		/// </summary>
		/// <param name="logEvent">The log event to enrich.</param>
		/// <param name="propertyFactory">Factory for creating new properties to add to the event.</param>
		public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory) {

			// Null arguments leave the event untouched instead of throwing.
			if (logEvent != null && propertyFactory != null) {

				var tw = new StringWriter();
				// Builds e.g. "App.Worker::Run"; a missing property yields its placeholder, as in
				// "<unknownCtx>::Run".
				AppendRenderedProperty(logEvent, "SourceContext", tw, "<unknownCtx>");
				tw.Write("::");
				AppendRenderedProperty(logEvent, "Method", tw, "<unknownMethod>");

				// An existing Source property is kept.
				logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("Source", tw.ToString()));
			}
		}

		static void AppendRenderedProperty(LogEvent logEvent, string propName, TextWriter tw, string altValue = "") {

			// Format "l" renders string values without surrounding quotes.
			if (logEvent.Properties.ContainsKey(propName))
				logEvent.Properties[propName].Render(tw, "l");
			else
				tw.Write(altValue);
		}
	}
}
