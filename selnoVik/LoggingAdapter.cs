/*
 * Wraps a logger made by an ILoggerFactory and forwards each ILogger call to it unchanged. The
 * generic subclass takes its category name from its type argument, so it can serve wherever
 * ILogger<T> is expected.
 */
using Microsoft.Extensions.Logging;
using System;

namespace selnoVik
{


    public class LoggingAdapter<T> : LoggingAdapter, ILogger<T>
    {
        /// <summary>
        /// The category is typeof(T).ToString(), the namespace-qualified type name.
        /// </summary>
        public LoggingAdapter(ILoggerFactory factory)
            : base(factory, typeof(T).ToString())
        { }
    }


    // Adapter pattern to wrap the ILogger
    public class LoggingAdapter : ILogger
    {
        protected readonly ILogger adaptee;

        public LoggingAdapter(ILoggerFactory factory, string categoryName)
        {
            // With a null factory no logger is created and adaptee stays null, so the forwarding
            // methods below would dereference null.
            if (factory != null)
            {
                adaptee = factory.CreateLogger(categoryName);
            }
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            return adaptee.BeginScope(state);
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            return adaptee.IsEnabled(logLevel);
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            adaptee.Log(logLevel, eventId, state, exception, formatter);
        }
    }
}
