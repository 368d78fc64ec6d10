// Stand-ins for the three services that MelreLio's bus talks to and this project cannot have:
// the directory, the resource-group service and the big-data service. They are written only
// from what the library sends and expects, and read their data from the JSON file given as the
// second argument (services.json beside this file). Run one per process:
//   dotnet EsbServices.dll directory|resourcegroup|bigdata services.json
using System;
using System.IO;
using System.Threading;
using MelreLio.ESB;
using MelreLio.JsonLib;
using RabbitMQ.Client;

namespace EsbServices
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string dataFile = Path.GetFullPath(args.Length > 1 ? args[1] : "services.json");
            switch (args.Length > 0 ? args[0] : "")
            {
                case "directory":
                    new DirectoryService(dataFile).Run();
                    return 0;
                case "resourcegroup":
                    RunProvider("resourceGroupService1", new ResourceGroupService(JsonObject.MakeFromFile(dataFile)).Process);
                    return 0;
                case "bigdata":
                    RunProvider("bigDataService1", new BigDataService(JsonObject.MakeFromFile(dataFile)).Process);
                    return 0;
            }
            Console.Error.WriteLine("usage: EsbServices directory|resourcegroup|bigdata <data file>");
            return 2;
        }

        public static ConnectionFactory MakeFactory()
        {
            return new ConnectionFactory
            {
                HostName = "localhost",
                UserName = "guest",
                Password = "guest",
                VirtualHost = "/squared"
            };
        }

        /// <summary>
        /// A provider on the bus through the library's own Provider, claiming the active role every
        /// few seconds so that it comes back after the directory restarts.
        /// </summary>
        private static void RunProvider(string providerId, Func<EsbMessage, EsbMessage> process)
        {
            LoginDetails.Set("localhost", "guest", "guest", providerId);
            Provider provider = new Provider(process);
            while (true)
            {
                provider.TryActive();
                Thread.Sleep(3000);
            }
        }
    }

    /// <summary>
    /// Big-data stand-in: each "insertData" request's params become one JSON line in the file
    /// that the data file names under "bigDataFile".
    /// </summary>
    internal class BigDataService
    {
        private readonly string file;

        public BigDataService(JsonObject data)
        {
            file = data.GetString("bigDataFile");
        }

        public EsbMessage Process(EsbMessage incoming)
        {
            if (incoming.GetMessageName() != "insertData")
            {
                return EsbMessage.MakeControlReplyNak("bigDataService1", incoming, "unknown request " + incoming.GetMessageName());
            }
            lock (this)
            {
                File.AppendAllText(file, incoming.GetParams().ToString() + "\n");
            }
            return EsbMessage.MakeControlReplyAck("bigDataService1", incoming);
        }
    }
}
