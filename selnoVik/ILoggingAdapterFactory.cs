/*
 * Contract for getting an ILogger for a category name from a supplied ILoggerFactory.
 */
using Microsoft.Extensions.Logging;

namespace selnoVik
{
    public interface ILoggingAdapterFactory
    {
        ILogger GetILogger(ILoggerFactory loggerFactory, string categoryName);
    }    
}
