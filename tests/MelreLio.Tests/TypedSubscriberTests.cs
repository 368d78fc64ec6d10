/*
 * Tests the typed layer over the bus. SubscriberManager caches GenericSubscriber instances per
 * service name and subscriber type, sends give EsbResult values as JSON or as a mapped class, and
 * status handlers and connection callbacks are added and removed through handles. A Provider in
 * the same process answers every control request with the sum of its "a" and "b" parameters.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using MelreLio.ESB;
using MelreLio.JsonLib;
using MelreLio.Subscribers;
using MelreLio.Subscribers.ResourceGroupService;
using Xunit;

namespace MelreLio.Tests
{
    [Collection("bus")]
    public class TypedSubscriberTests
    {
        /// <summary>
        /// The field name matches the reply key "total", which Send&lt;Sum&gt; is expected to fill.
        /// </summary>
        public class Sum
        {
            public int total;
        }

        /// <summary>
        /// Replies with a plus b, so 2 and 3 give 5.
        /// </summary>
        private static Provider StartProvider()
        {
            LoginDetails.Set("localhost", "guest", "guest", "testProvider");
            Provider provider = new Provider(request =>
            {
                JsonObject reply = new JsonObject();
                reply.AddInteger("total", request.GetParams().GetInt("a") + request.GetParams().GetInt("b"));
                return EsbMessage.MakeControlReply("testProvider", request, reply);
            });
            Assert.True(provider.TryActive());
            return provider;
        }

        [Fact]
        public void ManagerCachesOneSubscriberPerServiceAndTypeAndSendsGiveResults()
        {
            Provider provider = StartProvider();
            var disconnects = new List<bool>();
            // The first argument, the connected callback, is left null; the second is the
            // disconnected callback, which has fired once with true right after Get.
            var options = new SubscriberOptions(null, initial => disconnects.Add(initial));
            GenericSubscriber subscriber = GenericSubscriber.Get("testService", (Action<EsbMessage>)(m => { }), options);
            // Get with the name alone returns the cached instance, while ResourceGroupSubscriber
            // for the same name is a different object, so the cache key includes the type.
            Assert.Same(subscriber, GenericSubscriber.Get("testService"));
            Assert.NotSame((object)subscriber, ResourceGroupSubscriber.Get("testService"));
            Assert.Equal(new List<bool> { true }, disconnects);

            // Connecting is not asserted to finish within Get, so this waits up to the default 20
            // seconds.
            Assert.True(TestSupport.WaitFor(subscriber.IsConnected));
            JsonObject parameters = new JsonObject();
            parameters.AddInteger("a", 2);
            parameters.AddInteger("b", 3);
            Assert.Equal(5, subscriber.Send("add", parameters).GetResult().GetInt("total"));
            EsbResult<Sum> sum = subscriber.Send<Sum>("add", parameters);
            Assert.False(sum.IsError());
            Assert.Equal(5, sum.GetResult().total);

            // Closes every subscriber the manager holds, this one included.
            SubscriberManager.Get().CloseAll();
            provider.TidyUp();
        }

        [Fact]
        public void StatusHandlersAndConnectionCallbacksComeAndGoThroughTheirHandles()
        {
            Provider provider = StartProvider();
            var connected = new List<bool>();
            var disconnected = new List<bool>();
            var all = new BlockingCollection<string>();
            var removable = new List<string>();
            var options = new SubscriberOptions(initial => connected.Add(initial), initial => disconnected.Add(initial));
            GenericSubscriber subscriber = new GenericSubscriber("testService", m => all.Add(m.GetMessageName()), options);
            // Three more handlers share removable: a function, a processor and one below that
            // removes itself; each returned handle undoes its own registration.
            AddProcessorResult handle = subscriber.AddStatusFunction(m => removable.Add(m.GetMessageName()));
            AddProcessorResult processorHandle = subscriber.AddStatusProcessor(new Collector(removable));
            // A handler that removes itself while a message is handed out.
            AddProcessorResult once = null;
            // once is declared first so the lambda can dispose its own handle while the message is
            // being handed out.
            once = subscriber.AddStatusFunction(m => { once.dispose(); removable.Add("once"); });

            Assert.True(subscriber.Connect());
            provider.SendStatusEvent("first", new JsonObject());
            Assert.True(all.TryTake(out _, 10000));
            // The constructor's handler may see "first" before the other handlers finish, so this
            // waits until "once" is recorded.
            Assert.True(TestSupport.WaitFor(() => removable.Contains("once")));
            handle.dispose();
            processorHandle.dispose();
            provider.SendStatusEvent("second", new JsonObject());
            Assert.True(all.TryTake(out string second, 10000));
            Assert.Equal("second", second);
            // "first" came from the function and the processor, and "once" from the handler that
            // then removed itself. With the other two disposed, "second" reached only the
            // constructor's handler, so removable did not grow.
            Assert.Equal(new List<string> { "first", "first", "once" }, removable);

            subscriber.GetSubscriber().Disconnect();
            // The connected callback got one call, with false, from Connect; the disconnected one
            // got true at construction and false from Disconnect.
            Assert.Equal(new List<bool> { false }, connected);
            Assert.Equal(new List<bool> { true, false }, disconnected);
            subscriber.Close();

            // The options reach a subscriber made with a status processor too.
            var viaProcessor = new List<bool>();
            // Built with a StatusProcessor instead of a function, the subscriber still calls the
            // connected callback once, with false, on Connect.
            GenericSubscriber withProcessor = new GenericSubscriber("testService", new Collector(removable), new SubscriberOptions(initial => viaProcessor.Add(initial)));
            Assert.True(withProcessor.Connect());
            Assert.Equal(new List<bool> { false }, viaProcessor);
            withProcessor.Close();
            provider.TidyUp();
        }

        /// <summary>
        /// Records the name of each status message into a list shared with the test.
        /// </summary>
        private class Collector : StatusProcessor
        {
            private readonly List<string> names;

            public Collector(List<string> names)
            {
                this.names = names;
            }

            public void Status(string service, EsbMessage msg)
            {
                names.Add(msg.GetMessageName());
            }
        }
    }
}
