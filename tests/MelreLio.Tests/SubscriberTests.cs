/*
 * Exercises the plain Subscriber against a Provider started in the same process, whose handler
 * doubles the "value" parameter of each control request. One test covers connecting, ignoring a
 * stray reply, blocking, async and JObject sends, reading configuration, status delivery, and
 * TidyUp stopping the status thread. The others cover the static SingleSend and a service nobody
 * provides.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelreLio.ESB;
using MelreLio.JsonLib;
using MelreLio.Threads;
using Newtonsoft.Json.Linq;
using RabbitMQ.Client;
using Xunit;

namespace MelreLio.Tests
{
    [Collection("bus")]
    public class SubscriberTests
    {
        /// <summary>
        /// Sets the login details before building the provider. The handler reads "value" and
        /// replies with twice it, so 2 gives 4, and TryActive must succeed or the test fails here.
        /// </summary>
        private static Provider StartProvider()
        {
            LoginDetails.Set("localhost", "guest", "guest", "testProvider");
            Provider provider = new Provider(request =>
            {
                JsonObject reply = new JsonObject();
                reply.AddInteger("doubled", request.GetParams().GetInt("value") * 2);
                return EsbMessage.MakeControlReply("testProvider", request, reply);
            });
            Assert.True(provider.TryActive());
            return provider;
        }

        private static JsonObject Value(int value)
        {
            JsonObject parameters = new JsonObject();
            parameters.AddInteger("value", value);
            return parameters;
        }

        /// <summary>
        /// Counts ThreadMonitor lines for threads of that name that are not stopped; the trailing
        /// space keeps longer names that share the prefix out of the count.
        /// </summary>
        private static int RunningThreads(string name)
        {
            return ThreadMonitor.Get().GetStats().Count(line => line.StartsWith(name + " ") && !line.Contains("Stopped"));
        }

        [Fact]
        public async Task SubscriberConnectsSendsReceivesStatusAndReadsItsConfiguration()
        {
            Provider provider = StartProvider();
            // Taken before connecting, so the check after TidyUp compares with this baseline
            // rather than with zero.
            int statusThreads = RunningThreads("subStatusMessages");
            var statuses = new BlockingCollection<EsbMessage>();
            Subscriber subscriber = new Subscriber(statuses.Add);
            subscriber.SetServiceName("testService");

            Assert.True(subscriber.Connect());
            Assert.True(subscriber.Connected());
            // A reply that came too late for an earlier request is not taken for the next one's.
            using (IConnection connection = TestSupport.ConnectToBroker())
            using (IModel channel = connection.CreateModel())
            {
                EsbMessage late = EsbMessage.MakeControlReply("testProvider", EsbMessage.MakeControlMessage("x", "double"), Value(0));
                // The empty exchange routes straight to the queue named by the routing key, here
                // the subscriber's reply queue; the half-second sleep lets this reply land before
                // the first real request.
                channel.BasicPublish("", subscriber.GetSubscriberId() + "_testProvider_replyQ", null, late.GetBytes());
            }
            Thread.Sleep(500);
            // Each answer is twice its own input (2, 3 and 5 give 4, 6 and 10), never the stray
            // reply built from 0.
            Assert.Equal(4, subscriber.SendControl("double", Value(2)).GetParams().GetInt("doubled"));
            Assert.Equal(6, (await subscriber.SendControlAsync("double", Value(3))).GetParams().GetInt("doubled"));
            Assert.Equal(10, subscriber.SendControl("double", JObject.Parse("{\"value\":5}")).GetParams().GetInt("doubled"));
            Assert.Equal("hello", subscriber.GetConfig().GetConfigData().GetString("greeting"));

            provider.SendStatusEvent("tick", Value(1));
            // Waits up to ten seconds for the status callback given to the constructor.
            Assert.True(statuses.TryTake(out EsbMessage status, 10000));
            Assert.Equal("tick", status.GetMessageName());

            subscriber.TidyUp();
            Assert.True(TestSupport.WaitFor(() => RunningThreads("subStatusMessages") == statusThreads, 5000));
            provider.TidyUp();
        }

        [Fact]
        public void SingleSendTakesAPlainObject()
        {
            Provider provider = StartProvider();
            // The object cast selects the overload that takes any object; 21 comes back doubled as
            // 42.
            EsbMessage reply = Subscriber.SingleSend("testService", "double", (object)new { value = 21 });
            Assert.Equal(42, reply.GetParams().GetInt("doubled"));
            provider.TidyUp();
        }

        [Fact]
        public async Task AServiceWithNoProviderGivesANullReplyAndTheAsyncSendThrows()
        {
            Subscriber subscriber = new Subscriber();
            subscriber.SetServiceName("nobodyService");
            // With nothing serving this name, Connect fails, the blocking send returns null and
            // the async one throws IOException instead.
            Assert.False(subscriber.Connect());
            Assert.Null(subscriber.SendControl("double", Value(1)));
            await Assert.ThrowsAsync<IOException>(() => subscriber.SendControlAsync("double", Value(1)));
            subscriber.TidyUp();
        }
    }
}
