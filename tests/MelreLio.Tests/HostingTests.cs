/*
 * Checks the UseStartup host-builder extension. It builds a startup class and runs its
 * ConfigureServices, so whatever the startup registers can be resolved from the built host. One
 * startup takes no arguments; the other takes IConfiguration in its constructor and reads a value
 * the host configuration supplies from memory.
 */
using MelreLio.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace MelreLio.Tests
{
    public class HostingTests
    {
        public class Greeting
        {
            public string Text;
        }

        public class PlainStartup
        {
            public void ConfigureServices(IServiceCollection services)
            {
                services.AddSingleton(new Greeting { Text = "plain" });
            }
        }

        public class ConfiguredStartup
        {
            private readonly IConfiguration configuration;

            /// <summary>
            /// The host's configuration is handed in here, before ConfigureServices runs.
            /// </summary>
            public ConfiguredStartup(IConfiguration configuration)
            {
                this.configuration = configuration;
            }

            public void ConfigureServices(IServiceCollection services)
            {
                // The in-memory "greeting" key set on the host builder arrives here, which shows
                // host configuration reaches startup constructors.
                services.AddSingleton(new Greeting { Text = configuration["greeting"] });
            }
        }

        [Fact]
        public void UseStartupRegistersWhatTheStartupAdds()
        {
            using IHost plain = Host.CreateDefaultBuilder().UseStartup<PlainStartup>().Build();
            Assert.Equal("plain", plain.Services.GetRequiredService<Greeting>().Text);

            using IHost configured = Host.CreateDefaultBuilder()
                .ConfigureHostConfiguration(config => config.AddInMemoryCollection(new[] { new System.Collections.Generic.KeyValuePair<string, string>("greeting", "configured") }))
                .UseStartup<ConfiguredStartup>().Build();
            Assert.Equal("configured", configured.Services.GetRequiredService<Greeting>().Text);
        }
    }
}
