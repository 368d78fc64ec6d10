// Stand-in for the directory service (see Program.cs). It answers the system requests that
// RabbitComms publishes on the "directoryEx" fanout exchange, one reply each to the ReplyTo
// queue, and publishes "directoryUpdate" and "configPublished" on the "updateExTopic" exchange.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using MelreLio.ESB;
using MelreLio.JsonLib;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using RabbitMQ.Client.Exceptions;

namespace EsbServices
{
    internal class DirectoryService
    {
        private const string from = "directory";

        private readonly string dataFile;
        private JsonObject data;
        private DateTime dataChanged;
        // service id -> provider id of its active provider
        private readonly Dictionary<string, string> activeProviders = new Dictionary<string, string>();
        private IConnection connection;
        private IModel channel;

        public DirectoryService(string dataFile)
        {
            this.dataFile = dataFile;
            data = JsonObject.MakeFromFile(dataFile);
            dataChanged = File.GetLastWriteTimeUtc(dataFile);
        }

        /// <summary>
        /// Requests are handled one at a time on this thread, which also checks the data file
        /// every second.
        /// </summary>
        public void Run()
        {
            connection = Program.MakeFactory().CreateConnection();
            channel = connection.CreateModel();
            // Declared exactly as RabbitComms declares them, or the broker refuses one of the two.
            channel.ExchangeDeclare("directoryEx", "fanout");
            channel.ExchangeDeclare("updateExTopic", "topic");
            channel.QueueDeclare("directoryService", false, true, true);
            channel.QueueBind("directoryService", "directoryEx", "system");

            var requests = new BlockingCollection<(EsbMessage, string)>();
            var consumer = new EventingBasicConsumer(channel);
            // The body is only valid inside the handler, so it is decoded there.
            consumer.Received += (sender, ea) =>
                requests.Add((EsbMessage.MakeFromBytes(ea.Body.ToArray()), ea.BasicProperties.ReplyTo));
            channel.BasicConsume("directoryService", true, consumer);

            while (true)
            {
                if (requests.TryTake(out var request, 1000))
                {
                    Answer(request.Item1, request.Item2);
                }
                CheckDataFile();
            }
        }

        private void Answer(EsbMessage request, string replyTo)
        {
            JsonObject p = request.GetParams();
            JsonObject reply = new JsonObject();
            string error = null;
            string providerId = p.GetString("providerId");
            string serviceId = ServiceOf(providerId);

            switch (request.GetMessageName())
            {
                case "getProtocolVersion":
                    reply.AddInteger("protocolVersion", data.GetInt("protocolVersion"));
                    break;
                case "getService":
                    if (serviceId == "")
                    {
                        error = "unknown provider " + providerId;
                    }
                    reply.AddString("serviceId", serviceId);
                    break;
                case "getProvider":
                    string active = LiveActiveProvider(p.GetString("serviceId"));
                    if (active != null)
                    {
                        reply.AddString("providerId", active);
                    }
                    break;
                case "tryActive":
                    if (serviceId == "")
                    {
                        error = "unknown provider " + providerId;
                        break;
                    }
                    string current = LiveActiveProvider(serviceId);
                    if (current == null)
                    {
                        activeProviders[serviceId] = providerId;
                        PublishUpdate(serviceId, providerId, "active");
                    }
                    reply.AddBoolean("isActive", current == null || current == providerId);
                    break;
                case "setServiceAvailability":
                    if (serviceId == "")
                    {
                        error = "unknown provider " + providerId;
                        break;
                    }
                    string state = p.GetString("providerState");
                    if (state == "active")
                    {
                        activeProviders[serviceId] = providerId;
                    }
                    else if (activeProviders.TryGetValue(serviceId, out string was) && was == providerId)
                    {
                        activeProviders.Remove(serviceId);
                    }
                    PublishUpdate(serviceId, providerId, state);
                    reply.AddString("status", "ok");
                    break;
                case "getConfiguration":
                    string configName = p.GetString("configName");
                    reply = data.GetObject("configurations").GetObject(configName);
                    if (reply.IsEmpty())
                    {
                        error = "unknown configuration " + configName;
                    }
                    break;
                default:
                    error = "unknown request " + request.GetMessageName();
                    break;
            }

            if (error != null)
            {
                reply = new JsonObject();
                reply.AddString("status", "error");
                reply.AddString("reason", error);
            }
            Publish("", replyTo, EsbMessage.MakeSystemReply(from, request, reply));
        }

        private string ServiceOf(string providerId)
        {
            return data.GetObject("providers").GetString(providerId);
        }

        /// <summary>
        /// The recorded active provider of a service while its control queue is still on the
        /// broker, else null. A provider rebuilds its channels when its own "active" update reaches
        /// it, so it counts as gone only when its queue stays away for two seconds.
        /// </summary>
        private string LiveActiveProvider(string serviceId)
        {
            if (activeProviders.TryGetValue(serviceId, out string providerId))
            {
                for (int tries = 0; tries < 20; tries++)
                {
                    if (QueueExists(providerId + "_controlQ"))
                    {
                        return providerId;
                    }
                    Thread.Sleep(100);
                }
                activeProviders.Remove(serviceId);
            }
            return null;
        }

        /// <summary>
        /// A passive declare on a throwaway channel: the broker closes it with 404 when the queue
        /// is gone (405 means it is there, held by its owner).
        /// </summary>
        private bool QueueExists(string queue)
        {
            try
            {
                using (IModel probe = connection.CreateModel())
                {
                    probe.QueueDeclarePassive(queue);
                }
                return true;
            }
            catch (OperationInterruptedException e)
            {
                return e.ShutdownReason.ReplyCode != 404;
            }
        }

        private void PublishUpdate(string serviceId, string providerId, string providerState)
        {
            var p = new JsonObject();
            p.AddString("serviceId", serviceId);
            p.AddString("providerId", providerId);
            p.AddString("providerState", providerState);
            Publish("updateExTopic", "directoryUpdate." + providerId + "." + serviceId,
                EsbMessage.MakeSystemMessage(from, "directoryUpdate", p));
        }

        /// <summary>
        /// Reloads the data file when it has changed and publishes "configPublished" for every
        /// configuration whose version changed.
        /// </summary>
        private void CheckDataFile()
        {
            DateTime changed = File.GetLastWriteTimeUtc(dataFile);
            JsonObject newData = changed != dataChanged ? JsonObject.MakeFromFile(dataFile) : null;
            if (newData == null)
            {
                return;
            }
            dataChanged = changed;
            JsonObject oldConfigs = data.GetObject("configurations");
            data = newData;
            JsonObject configs = data.GetObject("configurations");
            foreach (string configName in configs.GetKeys())
            {
                if (configs.GetObject(configName).GetLong("version") != oldConfigs.GetObject(configName).GetLong("version"))
                {
                    var p = new JsonObject();
                    p.AddString("configName", configName);
                    Publish("updateExTopic", "configPublished." + configName, EsbMessage.MakeSystemMessage(from, "configPublished", p));
                }
            }
        }

        private void Publish(string exchange, string routingKey, EsbMessage message)
        {
            IBasicProperties properties = channel.CreateBasicProperties();
            properties.Type = "system";
            properties.ContentType = "application/json";
            properties.DeliveryMode = 1;
            channel.BasicPublish(exchange, routingKey, properties, message.GetBytes());
        }
    }
}
