// The stand-in for the eaSie backend: builds the server, and starts and stops it in-process on a loopback port.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace EaSieServer
{
    public static class EaSieServerHost
    {
        private static readonly ConcurrentDictionary<string, WebApplication> Servers = new ConcurrentDictionary<string, WebApplication>();
        private static readonly ConcurrentDictionary<int, bool> PortsCuttingDownloads = new ConcurrentDictionary<int, bool>();

        /// <summary>
        /// Starts a server on https://localhost:<paramref name="port"/> (a free port when 0) and returns its base address
        /// (ending in '/'). Settings are given as command line arguments, e.g. "--EaSieServer:Clients:adapter=secret".
        /// </summary>
        public static async Task<string> StartAsync(int port = 0, params string[] settings)
        {
            if (port == 0)
            {
                port = FreeLoopbackPort();
            }

            var baseAddress = $"https://localhost:{port}/";
            var app = Build(new[] { "--urls", $"https://localhost:{port}", "--Logging:LogLevel:Default=Warning" }.Concat(settings).ToArray());
            await app.StartAsync();
            Servers[baseAddress] = app;
            return baseAddress;
        }

        /// <summary>
        /// Stops the server started at this base address; requests still open after a second (message streams) are cut.
        /// </summary>
        public static async Task StopAsync(string baseAddress)
        {
            if (Servers.TryRemove(baseAddress, out var app))
            {
                using var grace = new CancellationTokenSource(TimeSpan.FromSeconds(1));
                await app.StopAsync(grace.Token);
                await app.DisposeAsync();
            }
        }

        /// <summary>
        /// Ends the open message streams of the server started at this base address, as a lost connection does.
        /// </summary>
        public static void DropStreams(string baseAddress)
        {
            if (Servers.TryGetValue(baseAddress, out var app))
            {
                foreach (var session in app.Services.GetRequiredService<ChatService>().Sessions.Values)
                {
                    session.StopStream();
                }
            }
        }

        /// <summary>
        /// While set, the server started at this base address cuts the connection of each document download, as a
        /// lost connection does.
        /// </summary>
        public static void CutDownloads(string baseAddress, bool cut)
        {
            if (cut)
            {
                PortsCuttingDownloads[new Uri(baseAddress).Port] = true;
            }
            else
            {
                PortsCuttingDownloads.TryRemove(new Uri(baseAddress).Port, out _);
            }
        }

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ApplicationName = typeof(EaSieServerHost).Assembly.GetName().Name,
                ContentRootPath = AppContext.BaseDirectory
            });
            var certificate = ServerCertificate.GetOrCreate();
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.ConfigureHttpsDefaults(https => https.ServerCertificate = certificate));
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.Services.AddSingleton<SignInService>();
            builder.Services.AddSingleton<ChatService>();

            var app = builder.Build();
            app.Use(async (context, next) =>
            {
                if (PortsCuttingDownloads.ContainsKey(context.Connection.LocalPort) && context.Request.Path.Value.Contains("/documents/", StringComparison.Ordinal))
                {
                    context.Abort();
                    return;
                }

                await next();
            });
            SignInEndpoints.Map(app);
            ChatEndpoints.Map(app);
            return app;
        }

        /// <summary>
        /// A loopback port free at the moment.
        /// </summary>
        public static int FreeLoopbackPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
