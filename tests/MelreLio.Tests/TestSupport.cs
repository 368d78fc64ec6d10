using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using MelreLio.ESB;
using RabbitMQ.Client;
using Xunit;

namespace MelreLio.Tests
{
    /// <summary>
    /// Tests that touch process-wide state (LoginDetails, CliParser, the log writer) or the bus
    /// run one at a time in this collection.
    /// </summary>
    [CollectionDefinition("bus", DisableParallelization = true)]
    public class BusCollection
    {
    }

    internal static class TestSupport
    {
        /// <summary>
        /// Login details before anything logs, so the log writer's folder is /var/log/examplecorp.
        /// </summary>
        [ModuleInitializer]
        internal static void SetLoginDetails()
        {
            LoginDetails.Set("localhost", "guest", "guest", "testProvider");
        }

        public static bool WaitFor(Func<bool> condition, int milliseconds = 20000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            return true;
        }

        public static IConnection ConnectToBroker()
        {
            return new ConnectionFactory { HostName = "localhost", VirtualHost = "/squared" }.CreateConnection();
        }

        /// <summary>
        /// The stand-ins' data file, stubs/EsbServices/services.json.
        /// </summary>
        public static string DataFile()
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "EsbServices", "services.json")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return Path.Combine(dir, "stubs", "EsbServices", "services.json");
        }
    }
}
