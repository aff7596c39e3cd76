// The stand-in for the eaSie backend: `dotnet run --project stubs/EaSieServer -- --urls https://localhost:<port>`.
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;

namespace EaSieServer
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            var app = EaSieServerHost.Build(args);
            await app.RunAsync();
        }
    }
}
