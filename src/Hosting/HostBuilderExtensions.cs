/*
 * Lets a startup class register services with a generic host. Inside ConfigureServices it creates
 * an instance of the class, passing the host configuration when the class has a constructor that
 * takes IConfiguration and using the parameterless constructor otherwise. It then calls the
 * class's public ConfigureServices(IServiceCollection) method by reflection.
 */
using System;
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace MelreLio.Hosting
{
    public static class HostBuilderExtensions
    {
        private const string ConfigureServicesMethodName = "ConfigureServices";
        
        public static IHostBuilder UseStartup<TStartup>(this IHostBuilder hostBuilder) where TStartup : class
        {
            hostBuilder.ConfigureServices((ctx, serviceCollection) =>
            {
                MethodInfo configureServices = typeof(TStartup).GetMethod(ConfigureServicesMethodName, new Type[] { typeof(IServiceCollection) });
                TStartup? startup = typeof(TStartup).GetConstructor(new Type[] { typeof(IConfiguration) }) != null
                    ? (TStartup?)Activator.CreateInstance(typeof(TStartup), new object[] { ctx.Configuration })
                    : (TStartup?)Activator.CreateInstance(typeof(TStartup));


                // When the class has no such method, the null-conditional call skips it and the
                // instance is not used further.
                configureServices?.Invoke(startup, new object[] { serviceCollection });
            });
            return hostBuilder;
        }
    }

}
