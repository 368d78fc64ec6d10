/*
 * Drives providers and subscribers over a live message broker. A provider goes active for its
 * service, answers control requests with the Echo handler and sends status events. Once tidied up,
 * it hands over to a standby or to a successor with the same id. It reads its configuration and
 * updates from the directory, and logs messages to a big-data file when its configuration names a
 * big-data service. The tests share the broker, the static login details and the directory's data
 * file, so they sit in the "bus" collection and restore what they change. Each provider is tidied
 * up at the end, because a later provider with the same id cannot connect while the earlier one
 * holds its queues.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MelreLio.ESB;
using MelreLio.JsonLib;
using Newtonsoft.Json.Linq;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using Xunit;

namespace MelreLio.Tests
{
    [Collection("bus")]
    public class ProviderTests
    {
        /// <summary>
        /// Copies the request's "text" into "echo" and its message type into "requestType". It
        /// replies as whichever provider the login details currently name.
        /// </summary>
        private static EsbMessage Echo(EsbMessage request)
        {
            JsonObject reply = new JsonObject();
            reply.AddString("echo", request.GetParams().GetString("text"));
            reply.AddString("requestType", request.GetMessageType().ToString());
            return EsbMessage.MakeControlReply(LoginDetails.Get().GetProviderId(), request, reply);
        }

        [Fact]
        public void ProviderGoesActiveAnswersRequestsAndSendsStatus()
        {
            LoginDetails.Set("localhost", "guest", "guest", "testProvider");
            Provider provider = new Provider(Echo);
            // The service this provider serves, "testService", is not passed in; it is looked up
            // for the provider id.
            Assert.True(provider.TryActive());
            Assert.Equal(ProviderState.active, provider.GetProviderState());
            Assert.Equal("testService", provider.GetServiceId());

            var statuses = new BlockingCollection<EsbMessage>();
            // Each status event the subscriber receives is queued in statuses for the test to
            // take.
            Subscriber subscriber = new Subscriber(statuses.Add);
            subscriber.SetServiceName("testService");
            Assert.True(subscriber.Connect());

            JsonObject request = new JsonObject();
            request.AddString("text", "hi");
            // Sends a control request and blocks for the reply. The echoed text and the "Control"
            // type show the handler saw the request as sent.
            EsbMessage reply = subscriber.SendControl("echo", request);
            Assert.Equal("hi", reply.GetParams().GetString("echo"));
            Assert.Equal("Control", reply.GetParams().GetString("requestType"));
            Assert.Equal(MessageType.ControlReply, reply.GetMessageType());

            // A plain object as the payload reaches the subscriber with its fields.
            provider.SendStatusEvent("testStatus", (object)new { count = 3 });
            // Waits up to 10 seconds for the status to arrive.
            Assert.True(statuses.TryTake(out EsbMessage status, 10000));
            Assert.Equal("testStatus", status.GetMessageName());
            Assert.Equal(3, status.GetParams().GetInt("count"));
            Assert.Contains("\"count\":3", status.ToString());
            // A status message built without the bus also carries the anonymous object's fields,
            // both as parameters and in its printed form.
            Assert.Equal(3, (int)EsbMessage.MakeStatusMessage("testProvider", "testStatus", (object)new { count = 3 }).GetParamsAsJObject()["count"]);
            Assert.Contains("\"count\":3", EsbMessage.MakeStatusMessage("testProvider", "testStatus", (object)new { count = 3 }).ToString());

            subscriber.TidyUp();
            provider.TidyUp();
        }

        [Fact]
        public void ProviderTidiesUpWithoutEverReceivingARequest()
        {
            LoginDetails.Set("localhost", "guest", "guest", "testProvider");
            Provider provider = new Provider(Echo);
            Assert.True(provider.TryActive());
            // Runs on a task so that a hang in TidyUp fails after 15 seconds instead of blocking
            // the test run.
            Assert.True(Task.Run(provider.TidyUp).Wait(15000));
        }

        [Fact]
        public void StatusIsRoutedByItsNameUnderProtocolVersion2()
        {
            LoginDetails.Set("localhost", "guest", "guest", "testProvider");
            Provider provider = new Provider(Echo);
            Assert.True(provider.TryActive());

            using IConnection connection = TestSupport.ConnectToBroker();
            using IModel channel = connection.CreateModel();
            // Declaring without a name gives a server-named queue, which is bound to the
            // provider's status exchange with the routing key "namedStatus".
            string queue = channel.QueueDeclare().QueueName;
            channel.QueueBind(queue, "testProvider_statusEx", "namedStatus");
            var names = new BlockingCollection<string>();
            var consumer = new EventingBasicConsumer(channel);
            // Records the name of every message that reaches the queue.
            consumer.Received += (sender, ea) => names.Add(EsbMessage.MakeFromBytes(ea.Body.ToArray()).GetMessageName());
            channel.BasicConsume(queue, true, consumer);

            // otherStatus is sent first. If its name didn't keep it off this queue, it would be
            // the first one taken, so taking "namedStatus" first shows that status is routed by
            // name.
            provider.SendStatusEvent("otherStatus", new JsonObject());
            provider.SendStatusEvent("namedStatus", new JsonObject());
            Assert.True(names.TryTake(out string name, 10000));
            Assert.Equal("namedStatus", name);
            provider.TidyUp();
        }

        [Fact]
        public void SecondProviderOfAServiceStaysStandbyUntilTheActiveOneGoes()
        {
            LoginDetails.Set("localhost", "guest", "guest", "testProvider");
            Provider active = new Provider(Echo);
            Assert.True(active.TryActive());

            // A different provider id for the same service, so this provider finds the service
            // already active.
            LoginDetails.Set("localhost", "guest", "guest", "testStandby");
            Provider standby = new Provider(Echo);
            Assert.False(standby.TryActive());
            Assert.Equal(ProviderState.standby, standby.GetProviderState());

            active.TidyUp();
            // WaitFor retries TryActive until the standby takes over.
            Assert.True(TestSupport.WaitFor(standby.TryActive));
            Assert.Equal(ProviderState.active, standby.GetProviderState());
            standby.TidyUp();
            // Nothing of the tidied provider stays on the broker, though the directory update
            // that its going active brought may still have been on its way.
            Assert.False(QueueExists("testStandby_dirUpdateQ"));
            Assert.False(QueueExists("testStandby_controlQ"));
        }

        [Fact]
        public void ASecondProviderWithTheSameIdConnectsOnceTheFirstHasGone()
        {
            LoginDetails.Set("localhost", "guest", "guest", "testProvider");
            Provider first = new Provider(Echo);
            Assert.True(first.TryActive());
            // Its queues are held by the first, so it cannot connect yet.
            Provider second = new Provider(Echo);
            Assert.False(second.TryActive());

            first.TidyUp();
            // Retried until the first provider's queues are gone.
            Assert.True(TestSupport.WaitFor(second.TryActive));
            second.TidyUp();
        }

        [Fact]
        public void ConfigurationComesFromTheDirectoryAndItsChangesReachTheHandler()
        {
            LoginDetails.Set("localhost", "guest", "guest", "testProvider");
            Provider provider = new Provider(Echo);
            Assert.True(provider.TryActive());
            Configuration config = provider.GetConfig();
            Assert.Equal("hello", config.GetConfigData().GetString("greeting"));

            var updates = new BlockingCollection<Configuration>();
            provider.SetConfigUpdatedHandler(new ConfigHandler(updates));
            // The directory's data file; the test expects an edit to it to reach the handler.
            string dataFile = TestSupport.DataFile();
            string original = File.ReadAllText(dataFile);
            try
            {
                JObject data = JObject.Parse(original);
                // Only the version of this provider's configuration is raised, by one.
                data["configurations"]["testProvider"]["version"] = config.GetVersion() + 1;
                File.WriteAllText(dataFile, data.ToString());
                // Waits up to 20 seconds for the handler to receive the new configuration.
                Assert.True(updates.TryTake(out Configuration updated, 20000));
                Assert.Equal(config.GetVersion() + 1, updated.GetVersion());
            }
            finally
            {
                // Restored in finally, so later tests read the original data.
                File.WriteAllText(dataFile, original);
            }
            provider.TidyUp();
        }

        [Fact]
        public void ProviderAndSubscriberReadConfigurationsInOneProcess()
        {
            LoginDetails.Set("localhost", "guest", "guest", "testProvider");
            Provider provider = new Provider(Echo);
            Assert.True(provider.TryActive());
            Assert.NotNull(provider.GetConfig());

            Subscriber first = new Subscriber();
            first.SetServiceName("testService");
            // A subscriber can read the service's configuration before it connects.
            Assert.Equal("hello", first.GetConfig().GetConfigData().GetString("greeting"));
            Assert.True(first.Connect());
            Subscriber second = new Subscriber();
            second.SetServiceName("testService");
            Assert.True(second.Connect());
            // The version in the unedited data file is 1.
            Assert.Equal(1, second.GetConfig().GetVersion());

            first.TidyUp();
            second.TidyUp();
            provider.TidyUp();
        }

        [Fact]
        public void ProviderWhoseConfigurationNamesBigDataLogsRequestAndReply()
        {
            LoginDetails.Set("localhost", "guest", "guest", "loggingProvider");
            // Acknowledges every request with an empty reply.
            Provider provider = new Provider(request => EsbMessage.MakeControlReplyAck("loggingProvider", request));
            Assert.True(provider.TryActive());
            Assert.Equal("bigDataService", provider.GetConfig().GetConfigData().GetString("messageLoggingBigDataService"));

            string name = "ping" + Guid.NewGuid().ToString("N");
            // SingleSend sends one request and returns the reply, which must not be an error.
            Assert.False(Subscriber.SingleSend("loggingService", name, new JsonObject()).IsError());

            // The big-data file's path is read from the same data file.
            string file = JObject.Parse(File.ReadAllText(TestSupport.DataFile()))["bigDataFile"].ToString();
            // True when the file has a line whose JSON is an "esbMessage" record with this message
            // name, the given type and this provider. The unique name keeps records from earlier
            // runs from matching.
            Func<string, bool> logged = type => File.Exists(file) && File.ReadLines(file)
                .Select(line => JObject.Parse(line)).Any(r => (string)r["table"] == "esbMessage"
                    && (string)r["data"]["messageName"] == name && (string)r["data"]["messageType"] == type
                    && (string)r["data"]["providerId"] == "loggingProvider");
            // The request and the reply may be logged after the reply returns, so this polls for
            // both.
            Assert.True(TestSupport.WaitFor(() => logged("control") && logged("controlReply")));
            provider.TidyUp();
        }

        /// <summary>
        /// A passive declare of an absent queue throws with reply code 404, and any other failure
        /// counts as the queue existing.
        /// </summary>
        private static bool QueueExists(string queue)
        {
            using IConnection connection = TestSupport.ConnectToBroker();
            using IModel channel = connection.CreateModel();
            try
            {
                channel.QueueDeclarePassive(queue);
                return true;
            }
            catch (RabbitMQ.Client.Exceptions.OperationInterruptedException e)
            {
                return e.ShutdownReason.ReplyCode != 404;
            }
        }

        /// <summary>
        /// Passes each updated configuration on to the test's queue.
        /// </summary>
        private class ConfigHandler : ConfigUpdatedHandler
        {
            private readonly BlockingCollection<Configuration> updates;

            public ConfigHandler(BlockingCollection<Configuration> updates)
            {
                this.updates = updates;
            }

            public void ConfigUpdated(Configuration config)
            {
                updates.Add(config);
            }
        }
    }
}
