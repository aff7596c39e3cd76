/*
 * Checks the logging layer end to end. Configuration becomes a Serilog pipeline, loggers are
 * handed out by the service provider by type or by category, and the state objects passed to the
 * Microsoft logging calls reach Serilog as properties such as Category, Method, LogSequence,
 * Source and UtcTimestamp. Most tests route events into an in-memory sink and render them with an
 * output template, so the expected text can be compared exactly. The first test writes to a real
 * file in a temporary folder instead. The class is in the Serilog collection, so xunit does not
 * run it in parallel with other classes of that collection.
 */
namespace eaSie.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Logging;

    using selnoVik;

    using Serilog;
    using Serilog.Core;
    using Serilog.Events;
    using Serilog.Extensions.Logging;
    using Serilog.Formatting.Display;

    using Xunit;

    using ILogger = Microsoft.Extensions.Logging.ILogger;

    [Collection("Serilog")]
    public class LoggingTests
    {
        /// <summary>
        /// Keeps each event Serilog emits to it, in emission order, so assertions can index and
        /// render them after the logger has been disposed.
        /// </summary>
        private sealed class CollectingSink : ILogEventSink
        {
            public List<LogEvent> Events { get; } = new List<LogEvent>();

            public void Emit(LogEvent logEvent) => Events.Add(logEvent);
        }

        /// <summary>
        /// Formats one event with Serilog's text formatter and the given output template. For
        /// example, "{Message:l} {SourceContext:l}" gives plain text, because the :l format drops
        /// the quotes Serilog puts around string values.
        /// </summary>
        private static string Render(LogEvent logEvent, string template)
        {
            var writer = new StringWriter();
            new MessageTemplateTextFormatter(template, SerilogFormatProvider.FormatProvider).Format(logEvent, writer);
            return writer.ToString();
        }

        [Fact]
        public void LOG_SETUP_BuildsSerilogFromConfiguration()
        {
            // A folder with a random name under the temp path keeps repeated runs from sharing a
            // log file. The finally block removes it even when an assertion fails.
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var logFile = Path.Combine(dir, "app.log");
            // Serilog settings laid out as configuration sections. The Using entry names the sink
            // assembly, and a MinimumLevel of Warning should let the warning through and drop the
            // information entry.
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["Serilog:Using:0"] = "Serilog.Sinks.File",
                ["Serilog:MinimumLevel"] = "Warning",
                ["Serilog:WriteTo:0:Name"] = "File",
                ["Serilog:WriteTo:0:Args:path"] = logFile,
            }).Build();
            try
            {
                // The file is read only after the provider's using block has ended, which gives
                // the pipeline the provider owns the chance to flush and close the file.
                using (var provider = new ServiceCollection().AddLogging(LogBuilder.GetBuilder(configuration)).BuildServiceProvider())
                {
                    var logger = provider.GetRequiredService<ILogger<LoggingTests>>();
                    logger.LogWarning(new EaSieLogState("disk almost full", LogCategory.Telemetry));
                    logger.LogInformation(new EaSieLogState("below the minimum level", LogCategory.Telemetry));
                }

                var written = File.ReadAllText(logFile);
                // Contains and DoesNotContain together show that the configured level filter took
                // effect, not only that something was written.
                Assert.Contains("disk almost full", written);
                Assert.DoesNotContain("below the minimum level", written);
            }
            finally
            {
                // The recursive delete also removes the log file inside the folder.
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void LOG_ADAPTER_GivesLoggersByTypeAndCategory()
        {
            var sink = new CollectingSink();
            // Passing true to AddSerilog hands the disposal of the Serilog logger to the provider.
            // The factory is written as selnoVik.LoggerFactory because
            // Microsoft.Extensions.Logging, which is also in scope, has a LoggerFactory class too.
            // Its delegate builds a LoggingAdapter from a factory and a category.
            var services = new ServiceCollection()
                .AddLogging(builder => builder.AddSerilog(new LoggerConfiguration().WriteTo.Sink(sink).CreateLogger(), true))
                .AddSingleton<ILoggingAdapterFactory>(new selnoVik.LoggerFactory((factory, category) => new LoggingAdapter(factory, category)));
            using (var provider = services.BuildServiceProvider())
            {
                // GetLogger with a type argument and GetLogger with a string are two of the three
                // routes whose SourceContext is asserted below.
                provider.GetLogger<LoggingTests>().LogInformation(new EaSieLogState("by type"));
                provider.GetLogger("Chat").LogInformation(new EaSieLogState("by category"));
                new LoggingAdapter<LoggingTests>(provider.GetRequiredService<ILoggerFactory>()).LogInformation(new EaSieLogState("by adapter"));
            }

            // The sink keeps events in the order they were logged, so the expected array follows
            // the call order. Both type-based routes are expected to give the full type name
            // eaSie.Tests.LoggingTests.
            Assert.Equal(
                new[] { "by type eaSie.Tests.LoggingTests", "by category Chat", "by adapter eaSie.Tests.LoggingTests" },
                sink.Events.Select(e => Render(e, "{Message:l} {SourceContext:l}")));
        }

        [Fact]
        public void LOG_STATE_WritesCategoryMethodAndSequenceThroughSerilog()
        {
            var sink = new CollectingSink();
            // MinimumLevel.Debug is needed because Serilog's default minimum level is Information,
            // which would drop the two LogDebug calls.
            using (var factory = new SerilogLoggerFactory(new LoggerConfiguration().MinimumLevel.Debug().WriteTo.Sink(sink).CreateLogger(), true))
            {
                ILogger logger = factory.CreateLogger("Chat");
                // According to the expectation below, the entry state renders "<" and the exit
                // state ">" in LogSequence, both under the Diagnostic category. A plain state
                // leaves LogSequence empty, which is why that line has two spaces.
                logger.LogDebug(new EaSieEntryLog("send"));
                logger.LogWarning(new EaSieLogState("slow", LogCategory.Performance));
                logger.LogDebug(new EaSieExitLog("sent"));
                // The exception is expected to appear under the Exception category, with its
                // message as the event's message.
                logger.LogException(new InvalidOperationException("broken"));
            }

            // Method is expected to be this test's name in every line, although no call passes it,
            // so renaming the test changes the expected text.
            Assert.Equal(
                new[]
                {
                    "Diagnostic LOG_STATE_WritesCategoryMethodAndSequenceThroughSerilog < send",
                    "Performance LOG_STATE_WritesCategoryMethodAndSequenceThroughSerilog  slow",
                    "Diagnostic LOG_STATE_WritesCategoryMethodAndSequenceThroughSerilog > sent",
                    "Exception LOG_STATE_WritesCategoryMethodAndSequenceThroughSerilog  broken",
                },
                sink.Events.Select(e => Render(e, "{Category} {Method} {LogSequence} {Message:l}")));
            // The exception object itself must travel on the event, not just its message.
            Assert.IsType<InvalidOperationException>(sink.Events.Last().Exception);
        }

        [Fact]
        public void FormatArgumentsAreWrittenAsStructuredPropertiesAndAStateWithoutThemHasNone()
        {
            var sink = new CollectingSink();
            using (var factory = new SerilogLoggerFactory(new LoggerConfiguration().WriteTo.Sink(sink).CreateLogger(), true))
            {
                // The arguments are given by position. The expectation shows them named arg0 and
                // arg1 in order, with the number bare and the string quoted, as Serilog renders
                // structured values.
                factory.CreateLogger("Chat").LogInformation(new EaSieLogState("sent", args: new object[] { 3, "hello" }));
            }

            Assert.Equal("sent [(\"arg0\": 3), (\"arg1\": \"hello\")]", Render(sink.Events[0], "{Message:l}"));
            // A state without arguments is expected to have a null Properties, not an empty
            // collection.
            Assert.Null(new EaSieLogState("slow", LogCategory.Performance).Properties);
        }

        [Fact]
        public void LOG_ENRICH_AddsUtcTimestampAndSourceLocation()
        {
            var sink = new CollectingSink();
            // Both enrichers run for every event from this logger, including the direct Serilog
            // call below, which bypasses the Microsoft logging layer.
            var serilogLogger = new LoggerConfiguration().Enrich.WithUtcTimestamp().Enrich.WithSourceLocation().WriteTo.Sink(sink).CreateLogger();
            using (var factory = new SerilogLoggerFactory(serilogLogger, true))
            {
                factory.CreateLogger("Chat").LogInformation(new EaSieLogState("enriched"));
                serilogLogger.Information("plain");
            }

            var enriched = sink.Events[0];
            // UtcTimestamp must equal the event's own timestamp converted to UTC, so it has to
            // come from the event and not from a separate clock reading.
            Assert.Equal(enriched.Timestamp.UtcDateTime, (DateTime)((ScalarValue)enriched.Properties["UtcTimestamp"]).Value);
            // Source joins the logger's category and the calling method with "::".
            Assert.Equal("Chat::LOG_ENRICH_AddsUtcTimestampAndSourceLocation", ((ScalarValue)enriched.Properties["Source"]).Value);
            // An event written straight to Serilog has neither a category nor a method, so both
            // halves fall back to the placeholder texts.
            Assert.Equal("<unknownCtx>::<unknownMethod>", ((ScalarValue)sink.Events[1].Properties["Source"]).Value);
        }
    }
}
