/*
 * Connects to one named ESB service through RabbitComms to send control messages, read this
 * provider's configuration and receive status messages. Connect resolves the service and sets up
 * the subscriber link, and also sets shouldBeConnected, which Execute on the interval thread
 * started in Setup checks to rebuild a dropped link; Disconnect clears it and stops those retries.
 * Connect, the synchronous send, config reads and reconnects share lock(this), so they run one at
 * a time per instance. Status messages arrive from RabbitComms through Status and go on to the
 * function or processor given to the constructor.
 */
using Newtonsoft.Json.Linq;
using MelreLio.JsonLib;
using MelreLio.Logging;
using MelreLio.Subscribers;
using MelreLio.Threads;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace MelreLio.ESB
{
    public class Subscriber : IntervalThread, StatusProcessor
    {
        private RabbitComms rabbit;
        private string serviceName;
        private string subscriberId;
        private string configId;
        /// <summary>
        /// Set by Connect even when it fails and cleared by Disconnect; while set, Execute keeps
        /// retrying.
        /// </summary>
        private bool shouldBeConnected;
        private StatusProcessor statusProcessor;
        private Action<EsbMessage> statusFunction;
        /// <summary>
        /// Last reported active state, so the connect and disconnect callbacks fire only on a
        /// change.
        /// </summary>
        private bool subscriberActive;
        private SubscriberOptions subscriberOptions;

        public static EsbMessage SingleSend(string service, string messageName, JsonObject parameters)
        {
            return SingleSend<JsonObject>(service, messageName, parameters);
        }
        public static EsbMessage SingleSend(string service, string messageName, JObject parameters)
        {
            return SingleSend<JObject>(service, messageName, parameters);
        }
        public static EsbMessage SingleSend(string service, string messageName, object parameters)
        {
            return SingleSend<object>(service, messageName, parameters);
        }

        /// <summary>
        /// Uses a throwaway subscriber, which starts its own interval thread, for one request and
        /// then disconnects and tidies it; returns null when no reply arrives or the connection
        /// fails, since the synchronous send does not throw.
        /// </summary>
        private static EsbMessage SingleSend<T>(string service, string messageName, T parameters)
        {
            EsbMessage reply;
            // The cast picks the options constructor, since a bare null would match all three
            // constructors.
            Subscriber sub = new Subscriber((SubscriberOptions)null);
            sub.SetServiceName(service);
            reply = sub.SendControl<T>(messageName, parameters);
            sub.Disconnect();
            sub.TidyUp();
            return reply;
        }

        public Subscriber(StatusProcessor statusProcessor, SubscriberOptions subscriberOptions = null) : base("reconnectSub")
        {
            Setup(statusProcessor, null, subscriberOptions);
        }
        public Subscriber(Action<EsbMessage> statusFunction, SubscriberOptions subscriberOptions = null) : base("reconnectSub")
        {
            Setup(null, statusFunction, subscriberOptions);
        }
        public Subscriber(SubscriberOptions subscriberOptions = null) : base("reconnectSub")
        {
            Setup(null, null, subscriberOptions);
        }

        private void Setup(StatusProcessor statusProcessor = null, Action<EsbMessage> statusFunction = null, SubscriberOptions subscriberOptions = null)
        {
            Log.LogESB("create subscriber");
            subscriberActive = false;
            shouldBeConnected = false;
            rabbit = new RabbitComms(false, LoginDetails.Get());

            // The subscriber id joins the provider id and a new GUID with "_", so every instance
            // gets its own id, while configId stays the bare provider id.
            subscriberId = LoginDetails.Get().GetProviderId() + "_" + Guid.NewGuid().ToString();

            configId = LoginDetails.Get().GetProviderId();

            serviceName = "";
            this.statusProcessor = statusProcessor;
            this.statusFunction = statusFunction;
            this.subscriberOptions = subscriberOptions;

            // Registering this as status processor routes incoming status messages through Status;
            // StartThread comes after every field is set, so the first Execute finds them ready.
            rabbit.SetSubId(subscriberId);
            rabbit.SetStatusProcessor(this);
            rabbit.SetOnSubscriberActive(OnSubscriberActive);
            SetInterval(5000);
            StartThread();
        }

        public void SetServiceName(string serviceName)
        {
            this.serviceName = serviceName;
        }
        public string GetServiceName()
        {
            return serviceName;
        }

        public string GetSubscriberId()
        {
            return subscriberId;
        }

        public void SetConfigUpdateHandler(ConfigUpdatedHandler configUpdatedHandler)
        {
            rabbit.SetConfigUpdatedHandler(configUpdatedHandler);
        }

        /// <summary>
        /// Returns true at once when the subscriber link is already up; otherwise it resolves the
        /// service provider and then sets up the link. A null name skips everything and returns
        /// false, but the initial "" does not, so the service name needs setting before connecting.
        /// </summary>
        public bool Connect()
        {
            bool success = false;

            if (serviceName != null)
            {
                lock (this)
                {
                    if (rabbit.IsSubscriberConnected())
                    {
                        success = true;
                    }
                    else
                    {
                        if (rabbit.GetServiceProvider(serviceName))
                        {
                            success = rabbit.SetupSubscriber();
                        }
                    }
                    // Set even on failure, so the interval thread keeps retrying until Disconnect.
                    shouldBeConnected = true;
                }
            }

            return success;
        }

        public bool Connected()
        {
            return rabbit.IsSubscriberConnected();
        }

        public Task<EsbMessage> SendControlAsync(string messageName, JObject parameters)
        {
            return SendControlAsync<JObject>(messageName, parameters);
        }
        private Task<EsbMessage> SendControlAsync(string messageName, object parameters)
        {
            return SendControlAsync<object>(messageName, parameters);
        }
        public Task<EsbMessage> SendControlAsync(string messageName, JsonObject parameters)
        {
            return SendControlAsync<JsonObject>(messageName, parameters);
        }
        /// <summary>
        /// Connect runs on the caller's thread and only the send runs on the thread pool; unlike
        /// SendControl, a failed connect throws IOException and a missing reply disconnects and
        /// throws TimeoutException.
        /// </summary>
        public async Task<EsbMessage> SendControlAsync<T>(string messageName, T parameters)
        {
            EsbMessage reply;

            if (Connect())
            {
                reply = await Task.Run(() => { return rabbit.SendControl(messageName, parameters); });
                if (reply == null)
                {
                    Disconnect();
                    throw new TimeoutException("timeout waiting for serice to reply");
                }
            }
            else
            {
                throw new IOException("Error connecting to service");
            }

            return reply;
        }

        public EsbMessage SendControl(string messageName, JsonObject parameters)
        {
            return SendControl<JsonObject>(messageName, parameters);
        }
        public EsbMessage SendControl(string messageName, JObject parameters)
        {
            return SendControl<JObject>(messageName, parameters);
        }
        private EsbMessage SendControl(string messageName, object parameters)
        {
            return SendControl<object>(messageName, parameters);
        }
        /// <summary>
        /// The lock is held across connect and send, so sends on one instance run one at a time and
        /// Execute cannot reconnect mid-send; Monitor locks are reentrant, so the nested lock in
        /// Connect does not block.
        /// </summary>
        private EsbMessage SendControl<T>(string messageName, T parameters)
        {
            EsbMessage reply = null;
            lock(this)
            {
                if (Connect())
                {
                    reply = rabbit.SendControl(messageName, parameters);
                    if (reply == null)
                    {
                        Log.LogError("No reply from control message {0} to {1}", messageName, serviceName);
                        // Disconnect clears shouldBeConnected, so after a missing reply the link
                        // stays down until the next Connect or send.
                        Disconnect();
                    }
                }
            }
            return reply;
        }

        public Configuration GetConfig()
        {
            Configuration config;

            lock (this)
            {
                // Fetches the configuration keyed by this provider's id, then records that id and
                // the fetched version in RabbitComms inside the same lock.
                config = rabbit.GetConfiguration(configId);
                rabbit.SetConfigName(configId);
                rabbit.SetCurrentConfigVersion(config.GetVersion());
            }

            return config;
        }

        private void OnSubscriberActive(bool active, string location)
        {
            // Example: two active=true reports in a row fire OnConnected once; null options or
            // callbacks are skipped by the ?. operators.
            if (subscriberActive != active)
            {
                subscriberActive = active;
                if(active)
                {
                    subscriberOptions?.OnConnected?.Invoke(false);
                }
                else
                {
                    subscriberOptions?.OnDisconnected?.Invoke(false);
                }
            }
        }

        public void Disconnect()
        {
            Log.LogESB("Disconnect Subscriber");
            // The flag is cleared before connections drop, so a later Execute leaves them down.
            shouldBeConnected = false;
            rabbit.DisconnectAll();
        }

        public override void Execute()
        {
            lock (this)
            {
                if (shouldBeConnected)
                {
                    // Either the system link or the subscriber link being down triggers a full
                    // teardown and a fresh Connect.
                    if (!rabbit.IsSystemConnected() || !rabbit.IsSubscriberConnected())
                    {
                        Log.LogError("ESB {0} not connected, attempting reconnect", subscriberId);
                        rabbit.DisconnectAll();
                        Connect();
                    }
                }
            }
        }

        /// <summary>
        /// Makes one Connect call and then only polls every 5000 ms; reconnects come from Execute,
        /// since shouldBeConnected is now set. It loops until connected and only ever returns true.
        /// Logging is throttled: attempts 1 to 9 each log, attempt 10 logs the suppression notice,
        /// then only multiples of 100 such as 100 and 200 log.
        /// </summary>
        public async Task<bool> WaitUntilConnectedAsync()
        {
            if (!Connected())
            {
                Connect();
                shouldBeConnected = true;
                int reconnects = 0;
                while (!Connected())
                {
                    reconnects++;
                    if (reconnects < 10)
                    {
                        Log.LogError("Could not connect " + serviceName + ", waiting to re-try");
                    }
                    else if (reconnects == 10)
                    {
                        Log.LogError("Could not connect " + serviceName + ", waiting to re-try, suppressing errors to every 100 attempts");
                    }
                    else if (reconnects % 100 == 0)
                    {
                        Log.LogError($"Could not connect {serviceName}, waiting to re-try, attempts {reconnects}");
                    }
                    await Task.Delay(5000);
                }
            }

            return true;
        }
        /// <summary>
        /// Same as WaitUntilConnectedAsync but blocks the calling thread with Thread.Sleep between
        /// polls.
        /// </summary>
        public bool WaitUntilConnected()
        {
            if (!Connected())
            {
                Connect();
                shouldBeConnected = true;
                int reconnects = 0;
                while (!Connected())
                {
                    reconnects++;
                    if (reconnects < 10)
                    {
                        Log.LogError("Could not connect " + serviceName + ", waiting to re-try");
                    }
                    else if (reconnects == 10)
                    {
                        Log.LogError("Could not connect " + serviceName + ", waiting to re-try, suppressing errors to every 100 attempts");
                    }
                    else if (reconnects % 100 == 0)
                    {
                        Log.LogError($"Could not connect {serviceName}, waiting to re-try, attempts {reconnects}");
                    }
                    Thread.Sleep(5000);
                }
            }

            return true;
        }

        public override void TidyUp()
        {
            // Releases the RabbitComms resources before the base thread cleanup.
            rabbit.TidyUp();
            base.TidyUp();
        }

        public void Status(string service, EsbMessage msg)
        {
            // The constructors set at most one of statusFunction and statusProcessor, so at most
            // one of them sees each message.
            statusFunction?.Invoke(msg);
            if(statusProcessor != null)
            {
                statusProcessor.Status(service, msg);
            }
        }
    }
}
