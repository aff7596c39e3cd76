namespace eaSie.Tests
{
    using Microsoft.Extensions.Logging.Abstractions;

    using Siemens.Welrator.eaSie.Core;
    using Siemens.Welrator.eaSie.Core.Contracts;

    using Xunit;

    public class CoreTests
    {
        [Fact]
        public void HttpClientFactoryGivesOneClientPerBaseAddress()
        {
            var factory = new EasieHttpClientFactory(NullLogger<IEasieHttpClientFactory>.Instance);

            var first = factory.GetClient("https://localhost:5001/");

            Assert.Same(first, factory.GetClient("https://localhost:5001/"));
            Assert.NotSame(first, factory.GetClient("https://localhost:5002/"));
        }
    }
}
