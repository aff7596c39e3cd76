/*
 * Wraps a configuration builder so that each RetrieveConfiguration call builds a fresh
 * IConfiguration from the sources registered on it so far.
 */
namespace Siemens.Welrator.eaSie.Core
{
    using Microsoft.Extensions.Configuration;

    public class ConfigurationFactory
    {
        private readonly IConfigurationBuilder confBuilder;

        public ConfigurationFactory(IConfigurationBuilder confBuilder)
        {
            this.confBuilder = confBuilder;
        }

        public IConfiguration RetrieveConfiguration()
        {
            return confBuilder.Build();
        }
    }
}
