using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Serilog;
using System;
using System.Runtime.CompilerServices;

namespace selnoVik {
	/// <summary>
	/// Builder class used to build an Action delegate instance.
	/// </summary>
	public static class LogBuilder {

		/// <summary>
		/// Gets the builder.
		/// </summary>
		/// <param name="configRoot">The configuration root.</param>
		/// <returns></returns>
		public static Action<ILoggingBuilder> GetBuilder(IConfiguration configRoot) {

            // Enabled first so Serilog's own errors while reading configuration reach stderr.
            Serilog.Debugging.SelfLog.Enable(Console.Error);

			Serilog.Log.Logger = new LoggerConfiguration()
						   .ReadFrom.Configuration(configRoot)
						   .CreateLogger();

			// True makes the provider dispose this logger together with the logging factory.
			return builder => builder.AddSerilog(Serilog.Log.Logger, true);
		}
	}
}
