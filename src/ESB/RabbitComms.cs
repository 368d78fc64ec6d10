using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using MelreLio.JsonLib;
using MelreLio.Logging;

namespace MelreLio.ESB
{
    /// <summary>
    /// Each ActiveMessageQueue and the DirectoryUpdateMessageQueue is given this instance when it
    /// is built; MessageArrived switches on the same queue names that the constructor passes to
    /// them.
    /// </summary>
    internal class RabbitComms : DirectoryUpdateProcessor, QueuedMessage
    {
        /// <summary>
        /// Fanout exchange that carries requests to the directory; DoRequest publishes to it with
        /// the routing key "system".
        /// </summary>
        private const string dirExchange = "directoryEx";
        /// <summary>
        /// Topic exchange that the directory update queue binds to with
        /// "directoryUpdate.*.&lt;service&gt;" and "configPublished.#", so it receives provider
        /// changes and configuration publications.
        /// </summary>
        private const string updateExchange = "updateExTopic";

        private LoginDetails loginDetails;
        /// <summary>
        /// Set only through SetSubId; every subscriber-side queue name and every control message
        /// sender comes from it.
        /// </summary>
        private string subscriberId;
        /// <summary>
        /// GetServiceProvider sets this on a subscriber, SetupProvider sets it on a provider, and
        /// ProcessDirectoryUpdate replaces it when the directory reports a new active provider;
        /// exchange and queue names are rebuilt from it on the next connect.
        /// </summary>
        private string providerId;
        /// <summary>
        /// Compared against the serviceId of each directory update; when it is non-null at the
        /// moment the system channel connects, it also narrows the update queue binding to that
        /// service.
        /// </summary>
        private string serviceId;

        /// <summary>
        /// Milliseconds per TryTake wait in DoRequest.
        /// </summary>
        private const int timeout = 2000;
        /// <summary>
        /// With the loop in DoRequest this allows 16 waits of 2000 ms, so a request gives up after
        /// about 32 seconds.
        /// </summary>
        private const int timeoutLoops = 15;
        /// <summary>
        /// Used as the handshake continuation timeout on every connection factory, so a slow broker
        /// handshake fails after 30 seconds.
        /// </summary>
        private const int handshakeTimeout = 30000;

        /// <summary>
        /// Each channel is paired with the connection below it; its Connect method creates both and
        /// its Disconnect method closes both and sets both to null.
        /// </summary>
        private IModel subscriberChannel;
        private IModel providerChannel;
        private IModel systemChannel;

        private IConnection subscriberConnection;
        private IConnection providerConnection;
        private IConnection systemConnection;

        private IBasicConsumer subscriberConsumer;    // on subscriber channel, gets status messages and puts in the queue
        private IBasicConsumer updateConsumer;        // on update channel, gets directory updates and puts in the queue
        private IBasicConsumer providerConsumer;      // on provider control channel, gets control messages

        /// <summary>
        /// Used only on a provider; it turns each control request taken from proIncomingMessages
        /// into the reply that is sent back.
        /// </summary>
        private ControlProcessor controlProcessor;
        /// <summary>
        /// Used only on a subscriber; when it is null, status messages are taken from the queue and
        /// dropped.
        /// </summary>
        private StatusProcessor statusProcessor;

        /// <summary>
        /// Each reply consumer writes into the matching collection below; DoRequest reads one
        /// collection at a time while it holds the lock.
        /// </summary>
        private IBasicConsumer subscriberReplyConsumer;
        private IBasicConsumer systemReplyConsumer;
        /// <summary>
        /// One collection per channel kind, so replies left over from earlier requests stay here
        /// until a later DoRequest skips them by their sequence number.
        /// </summary>
        private BlockingCollection<EsbMessage> subscriberReplyMessages;
        private BlockingCollection<EsbMessage> systemReplyMessages;

        /// <summary>
        /// Called from ProcessDirectoryUpdate only when a published configuration has a version
        /// different from currentConfigVersion.
        /// </summary>
        private ConfigUpdatedHandler configUpdatedHandler;

        /// <summary>
        /// Fixed in the constructor; it decides which ActiveMessageQueues exist, whether NextHost
        /// moves to another host, and which channel a provider change rebuilds.
        /// </summary>
        private bool providerMode;

        /// <summary>
        /// Set to true only by SetupProvider; until then ConnectProviderChannel returns true
        /// without opening anything.
        /// </summary>
        private bool providerChannelRequired = false;
        /// <summary>
        /// Starts true so that the first StateChanged call reports a change; StateChanged clears it
        /// and ProcessDirectoryUpdate sets it again.
        /// </summary>
        private bool statusChanged = true;
        /// <summary>
        /// True after the directory reports a provider for the service as active or online;
        /// IsSubscriberConnected needs it as well as an open connection.
        /// </summary>
        private bool subHasProvider = false;

        /// <summary>
        /// Starts at -1, so the first configuration published with any other version reaches the
        /// handler.
        /// </summary>
        long currentConfigVersion = -1;

        /// <summary>
        /// Provider mode creates the first three queues and subscriber mode creates only
        /// subStatusMessages; the others stay null.
        /// </summary>
        ActiveMessageQueue proIncomingMessages = null;
        ActiveMessageQueue proOutgoingMessages = null;
        ActiveMessageQueue proStatusMessages = null;
        ActiveMessageQueue subStatusMessages = null;

        /// <summary>
        /// Called with true after every successful ConnectSubscriberChannel, including when the
        /// channel was already open, and with false after a clean subscriber disconnect.
        /// </summary>
        OnSubscriberActiveDelegate OnSubscriberActive;

        internal DirectoryUpdateMessageQueue directoryUpdateMessageQueue;

        /// <summary>
        /// Stays null until SetConfigName is called; while it is null, configPublished messages are
        /// ignored.
        /// </summary>
        string configName;

        /// <summary>
        /// Holds the id last passed to ConnectSystemChannel, so ProcessDirectoryUpdate can
        /// reconnect the system channel under the same queue names.
        /// </summary>
        string systemChannelId;

        /// <summary>
        /// Every queue here is non-durable, exclusive and auto-delete, so the broker removes it
        /// when its connection closes and a reconnect declares it again.
        /// </summary>
        private const bool qDurable = false;
        private const bool qExclusive = true;
        private const bool qAutoDelete = true;
        private const bool xDurable = false;
        /// <summary>
        /// AMQP delivery mode 1 means non-persistent: the broker does not write these messages to
        /// disk.
        /// </summary>
        private const int deliveryMode = 1;

        /// <summary>
        /// Starts at 1 and is replaced from the directory each time the system channel connects.
        /// Version 1 uses a fanout status exchange with the routing key "status"; above 1 the
        /// exchange is a topic and the routing key is the message name.
        /// </summary>
        private int cyrorexEsbProtocolVersion = 1;

        /// <summary>
        /// Only the queues that the chosen mode uses are created; no connection is opened until one
        /// of the Setup or request methods runs.
        /// </summary>
        public RabbitComms(bool providerMode, LoginDetails loginDetails)
        {
            // Static setting of the client library, so it makes every connection in the process
            // resolve hosts to IPv4 addresses.
            ConnectionFactory.DefaultAddressFamily = AddressFamily.InterNetwork;

            if (providerMode)
            {
                proIncomingMessages = new ActiveMessageQueue("proIncomingMessages", this);
                proOutgoingMessages = new ActiveMessageQueue("proOutgoingMessages", this);
                proStatusMessages = new ActiveMessageQueue("proStatusMessages", this);
            }
            else
            {
                subStatusMessages = new ActiveMessageQueue("subStatusMessages", this);
            }

            // The reply collections exist in both modes because the system channel is used by
            // subscribers and by providers.
            subscriberReplyMessages = new BlockingCollection<EsbMessage>();
            systemReplyMessages = new BlockingCollection<EsbMessage>();

            directoryUpdateMessageQueue = new DirectoryUpdateMessageQueue(this);

            this.loginDetails = loginDetails;

            this.providerMode = providerMode;

            subscriberId = null;
            providerId = null;

            subscriberChannel = null;
            providerChannel = null;
            systemChannel = null;
        }

        /// <summary>
        /// Disconnects first so no consumer keeps feeding a queue that is being torn down.
        /// </summary>
        public void TidyUp()
        {
            // Runs first so no consumer can add to the queues while they are torn down.
            DisconnectAll();

            if (proIncomingMessages != null)
            {
                proIncomingMessages.TidyUp();
            }

            if (proOutgoingMessages != null)
            {
                proOutgoingMessages.TidyUp();
            }

            if (proStatusMessages != null)
            {
                proStatusMessages.TidyUp();
            }

            if (subStatusMessages != null)
            {
                subStatusMessages.TidyUp();
            }

            // Stops the directory update worker after the message queues have stopped.
            directoryUpdateMessageQueue.TidyUp();

            // A directory update or status taken from a queue before it stopped may have
            // connected again, so disconnect once more now that none of them runs.
            DisconnectAll();
        }

        /// <summary>
        /// Holding the lock across all three steps means no request or connect can run between
        /// them; the order system, provider, subscriber has no dependency between the steps.
        /// </summary>
        public void DisconnectAll()
        {
            lock (this)
            {
                DisconnectSystemChannel();
                DisconnectProviderChannel();
                DisconnectSubscriberChannel();
            }
        }

        /// <summary>
        /// Returns the version last read from the directory, or 1 if the system channel has not yet
        /// connected.
        /// </summary>
        public int currentProtocolVersion()
        {
            return cyrorexEsbProtocolVersion;
        }

        /// <summary>
        /// Must be called before GetServiceProvider or SendControl, which log an error and do
        /// nothing while the id is null.
        /// </summary>
        public void SetSubId(string subId)
        {
            subscriberId = subId;
        }

        bool HasProviderId()
        {
            return providerId != null;
        }

        bool HasSubscriberId()
        {
            return subscriberId != null;
        }

        /// <summary>
        /// Example: under version 1 a status named "temperature" is published with the key
        /// "status"; under version 2 it is published with "temperature"; any other version falls
        /// back to "status".
        /// </summary>
        private string getStatusRoutingKey(string messageName)
        {
            switch (cyrorexEsbProtocolVersion)
            {
                case 1:
                    return "status";

                case 2:
                    return messageName;
            }

            return "status";
        }

        /// <summary>
        /// With providerId "p1" this gives "p1_controlEx"; a null providerId concatenates as empty
        /// and gives "_controlEx".
        /// </summary>
        private string GetProviderControlExchangeName()
        {
            return providerId + "_controlEx";
        }

        private string GetProviderStatusExchangeName()
        {
            return providerId + "_statusEx";
        }

        private string GetProviderControlQueueName()
        {
            return providerId + "_controlQ";
        }

        /// <summary>
        /// With subscriberId "s1" and providerId "p1" this gives "s1_p1_statusQ", so each
        /// subscriber has its own status queue per provider.
        /// </summary>
        private string GetSubscriberStatusQueueName()
        {
            return subscriberId + "_" + providerId + "_statusQ";
        }

        /// <summary>
        /// The id is either a subscriber id, a provider id or a config name, depending on which
        /// call opened the system channel.
        /// </summary>
        private string GetDirReplyQueueName(string id)
        {
            return id + "_dirReplyQ";
        }

        private string GetDirUpdateQueueName(string id)
        {
            return id + "_dirUpdateQ";
        }

        /// <summary>
        /// Gives "s1_p1_replyQ" for the example ids; the provider sends its replies straight to
        /// this name through the default exchange.
        /// </summary>
        private string GetSubscriberReplyQueueName()
        {
            return subscriberId + "_" + providerId + "_replyQ";
        }

        // synchronous call to directory, ask for provider of service
        public bool GetServiceProvider(string service)
        {
            Log.LogESB("Setting service id " + service);

            // Set before the system channel connects, so a connection opened here binds the update
            // queue to this service only; an already open channel keeps its earlier binding.
            serviceId = service;

            bool ret = false;

            if (HasSubscriberId())
            {
                var parameters = new JsonObject();
                parameters.AddString("serviceId", service);

                EsbMessage toSend = EsbMessage.MakeSystemMessage(subscriberId, "getProvider", parameters);

                lock (this)
                {
                    if (ConnectSystemChannel(subscriberId))
                    {
                        // A null reply means no matching reply arrived or the channel was closed,
                        // so the system channel is dropped and the next request reconnects.
                        EsbMessage reply = DoRequest(dirExchange, systemChannel, toSend, "system", GetDirReplyQueueName(subscriberId), systemReplyMessages);
                        if (reply != null)
                        {
                            if (!reply.IsError())
                            {
                                if (reply.GetParams().HasKey("providerId"))
                                {
                                    // From here on the subscriber's exchange and queue names use
                                    // this provider, but an already open subscriber channel keeps
                                    // its old names until it reconnects.
                                    providerId = reply.GetParams().GetString("providerId");
                                    subHasProvider = true;
                                    ret = true;
                                }
                                else
                                {
                                    subHasProvider = false;
                                    Log.LogError("No provider for service {0}", service);
                                }
                            }
                            else
                            {
                                Log.LogError("message error {0}", reply.GetParams().GetString("reason"));
                            }
                        }
                        else
                        {
                            Log.LogError("disconnecting system channel due to error");
                            DisconnectSystemChannel();
                        }
                    }
                }
            }
            else
            {
                Log.LogError("Trying to get service provider without setting subscriberId");
            }

            return ret;
        }

        // synchronous call to directory, ask for service of provider
        public string GetServiceId(string providerId)
        {
            string ret = "";
            var parameters = new JsonObject();
            parameters.AddString("providerId", providerId);

            EsbMessage toSend = EsbMessage.MakeSystemMessage(providerId, "getService", parameters);

            lock (this)
            {
                // The system channel's queues are named after the provider id, so on a provider
                // this call is usually the one that opens the system channel.
                if (ConnectSystemChannel(providerId))
                {
                    Log.LogESB("system channel connected getting service Id");

                    EsbMessage reply = DoRequest(dirExchange, systemChannel, toSend, "system", GetDirReplyQueueName(providerId), systemReplyMessages);
                    if (reply != null)
                    {
                        if (!reply.IsError())
                        {
                            ret = reply.GetParams().GetString("serviceId");
                            Log.LogESB("service id is {0}", ret);
                        }
                        else
                        {
                            Log.LogError("message error {0}", reply.GetParams().GetString("reason"));
                        }
                    }
                    else
                    {
                        Log.LogError("disconnecting system channel due to error");
                        DisconnectSystemChannel();
                    }
                }
            }

            return ret;
        }

        // synchronous call to directory to get configuration
        public Configuration GetConfiguration(string configName)
        {
            // Returns null if the channel cannot connect or no reply arrives; an error reply is
            // still parsed as a configuration.
            Configuration config = null;

            var parameters = new JsonObject();
            parameters.AddString("configName", configName);

            // The system channel's queues are named after one id: the subscriber's where there is
            // one, else the config name, which a provider gives as its own id.
            string id = HasSubscriberId() ? subscriberId : configName;

            EsbMessage toSend = EsbMessage.MakeSystemMessage(id, "getConfiguration", parameters);

            lock (this)
            {
                if (ConnectSystemChannel(id))
                {
                    EsbMessage reply = DoRequest(dirExchange, systemChannel, toSend, "system", GetDirReplyQueueName(id), systemReplyMessages);
                    if (reply != null)
                    {
                        config = Configuration.MakeFromJson(reply.GetParams());

                        // call log setter functions if these values appear in the configuration
                        // not sure if I like this, seems arbitrary

                        JsonObject logMasks = config.GetConfigData().GetObject("logLevels");

                        // Log masks are applied only when the configuration has a non-empty
                        // logLevels object.
                        if (!logMasks.IsEmpty())
                        {
                            Log.SetLogMask(logMasks);
                        }

                        // Missing values fall back to 30 days and 7 days, so every fetched
                        // configuration resets these two settings.
                        Log.SetKeepDays(config.GetConfigData().GetIntDefault("logKeepDays", 30));
                        Log.SetZipAfter(config.GetConfigData().GetIntDefault("logZipAfter", 7));
                    }
                    else
                    {
                        Log.LogError("disconnecting system channel");
                        DisconnectSystemChannel();
                    }
                }
            }

            return config;
        }

        public void SetCurrentConfigVersion(long version)
        {
            currentConfigVersion = version;
        }

        public void SetConfigName(string configName)
        {
            this.configName = configName;
        }

        public void SetStatusProcessor(StatusProcessor statusProcessor)
        {
            this.statusProcessor = statusProcessor;
        }

        public void SetOnSubscriberActive(OnSubscriberActiveDelegate OnSubscriberActive)
        {
            this.OnSubscriberActive = OnSubscriberActive;
        }

        public void SetConfigUpdatedHandler(ConfigUpdatedHandler configUpdatedHandler)
        {
            this.configUpdatedHandler = configUpdatedHandler;
        }

        /// <summary>
        /// Opens the subscriber channel under the current subscriberId and providerId and returns
        /// whether it is open.
        /// </summary>
        public bool SetupSubscriber()
        {
            return ConnectSubscriberChannel();
        }

        /// <summary>
        /// Returns false if the directory gives no service id or the provider channel cannot open.
        /// If serviceId is still null when GetServiceId opens the system channel, the update queue
        /// binds to "directoryUpdate.*.*", all services.
        /// </summary>
        public bool SetupProvider(string providerId, ControlProcessor controlProcessor)
        {
            bool ret = false;
            // Must be set before ConnectProviderChannel, which does nothing while this is false.
            providerChannelRequired = true;

            this.providerId = providerId;

            this.controlProcessor = controlProcessor;

            // Opening the system channel here also reads the protocol version, which
            // ConnectProviderChannel then needs to choose the status exchange type.
            serviceId = GetServiceId(providerId);
            if (serviceId != "")
            {
                lock (this)
                {
                    ret = ConnectProviderChannel();
                }
            }

            return ret;
        }

        /// <summary>
        /// JsonObject and JObject parameters are used as they are; any other object is serialised
        /// when the message is sent.
        /// </summary>
        public EsbMessage SendControl<T>(string messageName, T parameters)
        {
            EsbMessage toSend;

            if (parameters is JsonObject)
            {
                var jo = parameters as JsonObject;
                toSend = EsbMessage.MakeControlMessage(subscriberId, messageName, jo);
            }
            else if (parameters is JObject)
            {
                var jo = parameters as JObject;
                toSend = EsbMessage.MakeControlMessage(subscriberId, messageName, jo);
            }
            else
            {
                toSend = EsbMessage.MakeControlMessage(subscriberId, messageName, (object)parameters);
            }

            // All three forms of the parameters end in the same request path below.
            return SendControl(toSend);
        }

        // control messages are sent by a subscriber, and received by the provider of a service
        public EsbMessage SendControl(EsbMessage toSend)
        {
            EsbMessage reply = null;

            if (HasSubscriberId())
            {
                lock (this)
                {
                    if (ConnectSubscriberChannel())
                    {
                        reply = DoRequest(GetProviderControlExchangeName(), subscriberChannel, toSend, "control", GetSubscriberReplyQueueName(), subscriberReplyMessages);
                        if (reply == null)
                        {
                            Log.LogError("disconnecting subscriber channel due to error");
                            // Dropping the channel after a missing reply also calls
                            // OnSubscriberActive with false, and the next send reconnects.
                            DisconnectSubscriberChannel();
                        }
                    }
                    else
                    {
                        Log.LogError("cannot connect to {0} to send control message {1}", subscriberId, toSend.GetMessageName());
                    }
                }
            }
            else
            {
                Log.LogError("trying to send control message without setting subscriberId");
            }

            return reply;
        }

        // status messages are sent by a provider, and can be received by many subscribers
        public void SendStatus(string messageName, JsonObject parameters)
        {
            // The message is stamped with this instance's providerId, so status sent before
            // SetupProvider carries a null provider.
            EsbMessage toSend = EsbMessage.MakeStatusMessage(providerId, messageName, parameters);
            SendStatus(toSend);
        }

        public void SendStatus(string messageName, JObject parameters)
        {
            EsbMessage toSend = EsbMessage.MakeStatusMessage(providerId, messageName, parameters);
            SendStatus(toSend);
        }

        public void SendStatus(string messageName, Object parameters)
        {
            EsbMessage toSend = EsbMessage.MakeStatusMessage(providerId, messageName, parameters);
            SendStatus(toSend);
        }

        // status messages are sent by the provider of a service
        public void SendStatus(EsbMessage toSend)
        {
            // Only queues the message; DoStatus publishes it later from the queue's worker, so the
            // caller does not wait on the broker.
            proStatusMessages.Add(new MessageAndProperties(toSend, null));
        }

        /// <summary>
        /// Runs from MessageArrived; it reconnects the provider channel if needed and sends one
        /// message without waiting for any reply.
        /// </summary>
        private void DoStatus(EsbMessage toSend)
        {
            if (HasProviderId())
            {
                lock (this)
                {
                    if (ConnectProviderChannel())
                    {
                        DoPublish(GetProviderStatusExchangeName(), providerChannel, toSend, getStatusRoutingKey(toSend.GetMessageName()));
                    }
                    else
                    {
                        Log.LogError("cannot connect to {0} send status message {1}", providerId, toSend.GetMessageName());
                    }
                }
            }
            else
            {
                Log.LogError("trying to send status message without setting providerId");
            }
        }

        /// <summary>
        /// The providerState is sent as its ToString text. Only a null reply, meaning no matching
        /// answer in time, disconnects the system channel; an error reply is not examined.
        /// </summary>
        public void SetServiceAvailability(string providerId, ProviderState providerState)
        {
            Log.LogESB("Set service availability {0} {1}", providerId, providerState);
            lock (this)
            {
                if (ConnectSystemChannel(providerId))
                {
                    var parameters = new JsonObject();
                    parameters.AddString("providerId", providerId);
                    parameters.AddString("providerState", providerState.ToString());

                    EsbMessage toSend = EsbMessage.MakeSystemMessage(providerId, "setServiceAvailability", parameters);

                    EsbMessage reply = DoRequest(dirExchange, systemChannel, toSend, "system", GetDirReplyQueueName(providerId), systemReplyMessages);
                    if (reply == null)
                    {
                        Log.LogESB("failed to set service availability, disconnecting system channel");
                        DisconnectSystemChannel();
                    }
                }
            }
        }

        // ask if can become active
        public bool TryActive(string providerId)
        {
            bool res = false;
            lock (this)
            {
                if (ConnectSystemChannel(providerId))
                {
                    var parameters = new JsonObject();
                    parameters.AddString("providerId", providerId);

                    EsbMessage toSend = EsbMessage.MakeSystemMessage(providerId, "tryActive", parameters);

                    EsbMessage reply = DoRequest(dirExchange, systemChannel, toSend, "system", GetDirReplyQueueName(providerId), systemReplyMessages);

                    if (reply != null)
                    {
                        if (reply.IsError())
                        {
                            Log.LogError("error in trying to go active {0}", reply.GetParams().GetString("reason"));
                        }
                        else
                        {
                            res = reply.GetParams().GetBoolean("isActive");
                        }
                    }
                    else
                    {
                        Log.LogError("disconnecting system channel due to error");
                        DisconnectSystemChannel();
                    }
                }
            }
            return res;
        }

        // get system channel state - is used by monitor
        public bool IsSystemConnected()
        {
            bool ret;
            lock (this)
            {
                ret = ConnectTest();
            }

            return ret;
        }

        /// <summary>
        /// Has a side effect: a connection that is no longer open is set to null, so the next
        /// ConnectSystemChannel builds a new one. The caller must hold the lock.
        /// </summary>
        private bool ConnectTest()
        {
            bool ret = false;

            if (systemConnection != null)
            {
                if (systemConnection.IsOpen)
                {
                    ret = true;
                }
                else
                {
                    systemConnection = null; // clear it out of ram, because not working
                }
            }
            return ret;
        }

        // send synchronous request to get protocol version
        // only used by subscriber
        public int GetProtocolVersion(string id)
        {
            int ret = 1;

            var parameters = new JsonObject();

            EsbMessage toSend = EsbMessage.MakeSystemMessage(id, "getProtocolVersion", parameters);

            lock (this)
            {
                Log.LogESB("system channel connected getting protocol version");

                EsbMessage reply = DoRequest(dirExchange, systemChannel, toSend, "system", GetDirReplyQueueName(id), systemReplyMessages);
                if (reply != null)
                {
                    if (!reply.IsError())
                    {
                        ret = reply.GetParams().GetIntDefault("protocolVersion", 1);
                        Log.LogESB("protocol version is {0}", ret);
                    }
                    else
                    {
                        Log.LogError("message error {0}", reply.GetErrorMessage());
                    }
                }
            }

            return ret;
        }

        // connect to directory, including creating queues etc for directory updates
        private bool ConnectSystemChannel(string id)
        {
            bool ret = false;

            systemChannelId = id;

            lock (this)
            {
                if (!ConnectTest())
                {
                    Log.LogESB("Connect system channel: {0}", id);

                    var connectionFactory = new ConnectionFactory();
                    connectionFactory.HandshakeContinuationTimeout = TimeSpan.FromMilliseconds(handshakeTimeout);

                    connectionFactory.HostName = loginDetails.GetHost();
                    connectionFactory.UserName = loginDetails.GetUsername();
                    connectionFactory.Password = loginDetails.GetPassword();
                    // 5672 is the standard AMQP port without TLS.
                    connectionFactory.Port = 5672;
                    connectionFactory.VirtualHost = "/squared";
                    // The client library reconnects this connection by itself after a network
                    // failure and restores its channels and consumers.
                    connectionFactory.AutomaticRecoveryEnabled = true;

                    try
                    {
                        systemConnection = connectionFactory.CreateConnection();
                        systemChannel = systemConnection.CreateModel();

                        // Declaring an exchange that already exists with the same type has no
                        // effect, so each client can declare both exchanges.
                        systemChannel.ExchangeDeclare(dirExchange, "fanout");
                        systemChannel.ExchangeDeclare(updateExchange, "topic");

                        // subscribe to updates
                        var args = new Dictionary<string, object>();
                        // Limits each queue to 1000 messages; the broker drops the oldest ones
                        // beyond that.
                        args["x-max-length"] = 1000;

                        // queues for directory services directory updates, and for requests
                        systemChannel.QueueDeclare(GetDirUpdateQueueName(id), qDurable, qExclusive, qAutoDelete, args);
                        systemChannel.QueueDeclare(GetDirReplyQueueName(id), qDurable, qExclusive, qAutoDelete, args);

                        string serviceName;
                        // Example: with serviceId "svcA" the binding key is
                        // "directoryUpdate.*.svcA"; with null it is "directoryUpdate.*.*", which
                        // matches any service, since "*" stands for exactly one word.
                        if (serviceId != null)
                        {
                            serviceName = serviceId;
                        }
                        else
                        {
                            serviceName = "*";
                        }

                        // bind to messages about providers of my service and config changes
                        systemChannel.QueueBind(GetDirUpdateQueueName(id), updateExchange, "directoryUpdate.*." + serviceName);
                        // "#" matches any number of words, so every configuration publication
                        // reaches this queue whatever its name.
                        systemChannel.QueueBind(GetDirUpdateQueueName(id), updateExchange, "configPublished.#");

                        // Both consumers are registered before GetProtocolVersion runs, since its
                        // reply can only arrive through systemReplyConsumer.
                        updateConsumer = new UpdateConsumer(directoryUpdateMessageQueue);
                        systemChannel.BasicConsume(GetDirUpdateQueueName(id), autoAck: true, updateConsumer);

                        systemReplyConsumer = new ReplyConsumer(systemReplyMessages);
                        systemChannel.BasicConsume(GetDirReplyQueueName(id), autoAck: true, systemReplyConsumer);

                        Log.LogESB("system reply consumer is {0}", systemReplyConsumer == null ? "NULL" : "OK");

                        //
                        // retrieve protocol version to use
                        //
                        cyrorexEsbProtocolVersion = GetProtocolVersion(id);

                        ret = true;
                    }
                    catch (TimeoutException e)
                    {
                        Log.LogException("timeout creating system channel", e);
                        NextHost();
                        systemChannel = null;
                        // A connection made before the failure is closed, so the next try makes a
                        // new one rather than finding it open with no channel.
                        systemConnection?.Abort();
                        systemConnection = null;
                    }
                    catch (Exception ex)
                    {
                        Log.LogException("unable to create system channel", ex);
                        NextHost();
                        systemChannel = null;
                        systemConnection?.Abort();
                        systemConnection = null;
                    }
                }
                else
                {
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Every path in the loop sets systemChannel to null, so it runs once. After an exception
        /// only the channel is cleared; systemConnection keeps its value, and ConnectTest decides
        /// from IsOpen whether the next connect builds a new one.
        /// </summary>
        private void DisconnectSystemChannel()
        {
            lock (this)
            {
                while (systemChannel != null)
                {
                    try
                    {
                        Log.LogESB("disconnecting system channel subscriberId={0}", subscriberId);
                        if (systemChannel.IsOpen)
                        {
                            systemChannel.Close();
                        }
                        if (systemConnection.IsOpen)
                        {
                            systemConnection.Close();
                        }
                        systemChannel = null;
                        systemConnection = null;
                    }
                    catch (TimeoutException e)
                    {
                        Log.LogException("timeout disconnecting system channel", e);
                        systemChannel = null;
                    }
                    catch (Exception ex)
                    {
                        Log.LogException("unable to disconnect system channel", ex);
                        systemChannel = null;
                    }
                }
            }
        }

        // get provider channel state - used by provider monitor
        public bool IsProviderConnected()
        {
            bool ret;
            lock (this)
            {
                ret = ProviderConnectTest();
            }
            return ret;
        }

        /// <summary>
        /// Public, but callers are expected to hold the lock; like ConnectTest, it sets the
        /// connection to null once it is found closed.
        /// </summary>
        public bool ProviderConnectTest()
        {
            bool ret = false;

            if (providerConnection != null)
            {
                if (providerConnection.IsOpen)
                {
                    ret = true;
                }
                else
                {
                    providerConnection = null; // clear it out of ram, because not working
                }
            }
            return ret;
        }

        /// <summary>
        /// Acts on the object returned by LoginDetails.Get(); the next connect reads its host from
        /// the loginDetails field given to the constructor.
        /// </summary>
        public void NextHost()
        {
            if (providerMode)
            {
                LoginDetails.Get().NextHost();
            }
        }

        // used only by provider
        private bool ConnectProviderChannel()
        {
            bool ret = false;

            lock (this)
            {
                if ((providerChannelRequired) && (!ProviderConnectTest()))
                {
                    Log.LogESB("Connect provider channel");

                    var connectionFactory = new ConnectionFactory();
                    connectionFactory.HandshakeContinuationTimeout = TimeSpan.FromMilliseconds(handshakeTimeout);

                    connectionFactory.HostName = loginDetails.GetHost();
                    connectionFactory.UserName = loginDetails.GetUsername();
                    connectionFactory.Password = loginDetails.GetPassword();
                    connectionFactory.Port = 5672;
                    connectionFactory.VirtualHost = "/squared";
                    connectionFactory.AutomaticRecoveryEnabled = true;

                    try
                    {
                        var args = new Dictionary<string, object>();
                        args["x-max-length"] = 1000;

                        providerConnection = connectionFactory.CreateConnection();
                        providerChannel = providerConnection.CreateModel();

                        //
                        // exchange for control messages
                        //
                        providerChannel.ExchangeDeclare(GetProviderControlExchangeName(), "topic");

                        //
                        // exchange for status messages
                        //
                        providerChannel.ExchangeDeclare(GetProviderStatusExchangeName(), cyrorexEsbProtocolVersion > 1 ? "topic" : "fanout");

                        //
                        // control message receive queue, bind to control messages
                        //
                        providerChannel.QueueDeclare(GetProviderControlQueueName(), qDurable, qExclusive, qAutoDelete, args);
                        // The routing key matches the "control" key that DoRequest gives
                        // SendControl requests, so each control request reaches this provider's
                        // queue.
                        providerChannel.QueueBind(GetProviderControlQueueName(), GetProviderControlExchangeName(), "control");

                        //
                        // start consuming
                        //
                        providerConsumer = new ProviderConsumer(proIncomingMessages);
                        // Received requests are queued rather than processed here, so the client's
                        // delivery thread is not held while ControlProcessor runs.
                        providerChannel.BasicConsume(GetProviderControlQueueName(), autoAck: true, providerConsumer);

                        ret = true;
                    }
                    catch (TimeoutException e)
                    {
                        Log.LogException("timeout creating provider channel", e);
                        NextHost();
                        providerChannel = null;
                        providerConnection?.Abort();
                        providerConnection = null;
                    }
                    catch (Exception ex)
                    {
                        Log.LogException("unable to create provider channel", ex);
                        NextHost();
                        providerChannel = null;
                        providerConnection?.Abort();
                        providerConnection = null;
                    }

                }
                else
                {
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Has no lock of its own; its callers, DisconnectAll and ProcessDirectoryUpdate, hold it.
        /// It runs once, because each path sets providerChannel to null.
        /// </summary>
        private void DisconnectProviderChannel()
        {
            while (providerChannel != null)
            {
                Log.LogESB("disconnecting provider channel");
                try
                {
                    if (providerChannel.IsOpen)
                    {
                        providerChannel.Close();
                    }
                    if (providerConnection.IsOpen)
                    {
                        providerConnection.Close();
                    }
                    providerChannel = null;
                    providerConnection = null;
                }
                catch (TimeoutException e)
                {
                    Log.LogException("timeout disconnecting provider channel", e);
                    providerChannel = null;
                }
                catch (Exception ex)
                {
                    Log.LogException("unable to disconnectprovider channel", ex);
                    providerChannel = null;
                }
            }
        }

        // get subscriber channel state - is used by monitor
        public bool IsSubscriberConnected()
        {
            bool ret;
            lock (this)
            {
                ret = SubscriberConnectedTest() && subHasProvider;
            }
            return ret;
        }

        private bool SubscriberConnectedTest()
        {
            bool ret = false;

            if (subscriberConnection != null)
            {
                if (subscriberConnection.IsOpen)
                {
                    ret = true;
                }
                else
                {
                    subscriberConnection = null; // clear it out of ram, because not working
                }
            }
            return ret;
        }

        // used only by subscriber
        private bool ConnectSubscriberChannel()
        {
            bool ret = false;

            lock (this)
            {
                if (!SubscriberConnectedTest())
                {
                    Log.LogESB("Connect subscriber channel");

                    var connectionFactory = new ConnectionFactory();
                    connectionFactory.HandshakeContinuationTimeout = TimeSpan.FromMilliseconds(handshakeTimeout);

                    connectionFactory.HostName = loginDetails.GetHost();
                    connectionFactory.UserName = loginDetails.GetUsername();
                    connectionFactory.Password = loginDetails.GetPassword();
                    connectionFactory.Port = 5672;
                    connectionFactory.VirtualHost = "/squared";
                    connectionFactory.AutomaticRecoveryEnabled = true;

                    try
                    {
                        var args = new Dictionary<string, object>();
                        args["x-max-length"] = 1000;

                        subscriberConnection = connectionFactory.CreateConnection();
                        subscriberChannel = subscriberConnection.CreateModel();

                        subscriberChannel.ExchangeDeclare(GetProviderControlExchangeName(), "topic");
                        subscriberChannel.ExchangeDeclare(GetProviderStatusExchangeName(), cyrorexEsbProtocolVersion > 1 ? "topic" : "fanout");

                        //
                        // for status messages
                        //
                        subscriberChannel.QueueDeclare(GetSubscriberStatusQueueName(), qDurable, qExclusive, qAutoDelete, args);
                        // On a topic exchange "*" matches any routing key of one word, such as
                        // "status" or "temperature", but not "a.b"; on a fanout exchange the key
                        // is ignored.
                        subscriberChannel.QueueBind(GetSubscriberStatusQueueName(), GetProviderStatusExchangeName(), "*");


                        //
                        // queue for replies to requests
                        //
                        subscriberChannel.QueueDeclare(GetSubscriberReplyQueueName(), qDurable, qExclusive, qAutoDelete, args);

                        //
                        // asynchronous consume for status messages
                        //
                        subscriberConsumer = new SubscriberConsumer(subStatusMessages);
                        subscriberChannel.BasicConsume(GetSubscriberStatusQueueName(), autoAck: true, subscriberConsumer);

                        //
                        // reply consume for request/reply
                        //
                        subscriberReplyConsumer = new ReplyConsumer(subscriberReplyMessages);
                        subscriberChannel.BasicConsume(GetSubscriberReplyQueueName(), autoAck: true, subscriberReplyConsumer);

                        ret = true;
                    }
                    catch (TimeoutException e)
                    {
                        Log.LogException("timeout creating subscriber channel", e);
                        NextHost();
                        subscriberChannel = null;
                        subscriberConnection?.Abort();
                        subscriberConnection = null;
                    }
                    catch (System.Exception ex)
                    {
                        Log.LogException("unable to create subscriber channel", ex);
                        NextHost();
                        subscriberChannel = null;
                        subscriberConnection?.Abort();
                        subscriberConnection = null;
                    }
                }
                else
                {
                    ret = true;
                }
            }

            // Called on every successful call, including when the channel was already open, so
            // each SendControl reports the subscriber as active again.
            if (ret)
            {
                OnSubscriberActive?.Invoke(ret, "subscriber setup");
            }

            return ret;
        }

        /// <summary>
        /// OnSubscriberActive gets false only on a clean close; an exception clears the channel
        /// without calling it.
        /// </summary>
        private void DisconnectSubscriberChannel()
        {
            while (subscriberChannel != null)
            {
                Log.LogESB("disconnecting subscriber channel");
                try
                {
                    if (subscriberChannel.IsOpen)
                    {
                        subscriberChannel.Close();
                    }
                    if (subscriberConnection.IsOpen)
                    {
                        subscriberConnection.Close();
                    }
                    subscriberChannel = null;
                    subscriberConnection = null;
                    OnSubscriberActive?.Invoke(false, "disconnect subscriber channel");
                }
                catch (TimeoutException e)
                {
                    Log.LogException("timeout disconnecting subscriber channel", e);
                    subscriberChannel = null;
                }
                catch (System.Exception ex)
                {
                    Log.LogException("unable to disconnectprovider channel", ex);
                    subscriberChannel = null;
                }
            }
        }

        /// <summary>
        /// Removes every message still waiting on the broker for this queue, one BasicGet at a
        /// time, until the queue is empty. Replies already handed to the consumer are not touched
        /// here.
        /// </summary>
        private void ClearQueue(IModel channel, string queue)
        {
            if (channel != null)
            {
                while (channel.BasicGet(queue, autoAck: true) != null)
                {

                }
            }
        }

        // send request/reply type of message to a queue
        // used by system channel and subscriber channel
        private EsbMessage DoRequest(string exchangeName, IModel dc, EsbMessage request, string messageType, string replyQueue,
            BlockingCollection<EsbMessage> replyMessages)
        {
            EsbMessage ret = null;

            lock (this)
            {
                if ((dc != null) && (dc.IsOpen))
                {
                    ClearQueue(dc, replyQueue);

                    // MessageId and CorrelationId are both new GUIDs, but neither is used to match
                    // the reply; matching relies on the sequence number inside the message.
                    string corrId = Guid.NewGuid().ToString();

                    var properties = new Dictionary<string, object>();

                    var basicProperties = dc.CreateBasicProperties();
                    basicProperties.MessageId = corrId;
                    basicProperties.ReplyTo = replyQueue;
                    basicProperties.Type = messageType;
                    basicProperties.ContentType = "application/json";
                    basicProperties.DeliveryMode = deliveryMode;
                    basicProperties.Headers = properties;
                    basicProperties.ContentEncoding = "utf8";
                    // not sure what to use for this
                    basicProperties.CorrelationId = Guid.NewGuid().ToString();

                    byte[] encoded = request.GetBytes();

                    // publish request message
                    dc.BasicPublish(exchangeName, messageType, basicProperties, encoded);

                    int numTries = 0;

                    // TryTake runs before the counter check, so numTries from 0 to 15 gives 16
                    // waits of 2000 ms each. When it times out, ret is left null by TryTake. A
                    // reply with another sequence number came late for an earlier request and is
                    // passed over.
                    while ((!replyMessages.TryTake(out ret, timeout) || (ret != null && ret.GetSequenceNumber() != request.GetSequenceNumber())) && (numTries < timeoutLoops))
                    {
                        numTries++;
                    }
                    // The loop can end on its last wait holding a reply with another sequence
                    // number; this check makes that case return null rather than the late reply.
                    if (ret != null && ret.GetSequenceNumber() != request.GetSequenceNumber())
                    {
                        ret = null;
                    }
                }
                else
                {
                    Log.LogError("attempt to communicate on ESB with a closed channel");
                }
            }

            return ret;
        }

        // send non request/reply type message to a queue
        // used by provider channel
        private bool DoPublish(string exchangeName, IModel dc, EsbMessage toSend, string messageType)
        {
            string corrId = Guid.NewGuid().ToString();

            var properties = new Dictionary<string, object>();

            var basicProperties = dc.CreateBasicProperties();
            basicProperties.MessageId = corrId;
            basicProperties.ReplyTo = ""; // not sure about this
            basicProperties.Type = messageType;
            basicProperties.ContentType = "application/json";
            basicProperties.DeliveryMode = deliveryMode;
            basicProperties.Headers = properties;
            basicProperties.ContentEncoding = "utf8";
            // not sure what to use for this
            basicProperties.CorrelationId = Guid.NewGuid().ToString();

            byte[] encoded = toSend.GetBytes();

            dc.BasicPublish(exchangeName, messageType, basicProperties, encoded);

            return true;
        }

        // received on system channel
        public void ProcessDirectoryUpdate(EsbMessage msg)
        {
            if (msg.GetMessageName() == "directoryUpdate")
            {
                // service id
                string updateServiceId = msg.GetParams().GetString("serviceId");
                Log.LogESB("Directory update ({0},{1}) {2}", serviceId, updateServiceId, msg.GetAsJsonString());
                // A null serviceId matches only updates without a serviceId.
                if (updateServiceId == serviceId)
                {
                    Log.LogESB("Process directory update {0}", msg.GetAsJsonString());

                    if (msg.GetParams().GetString("providerState") == "active")
                    {
                        providerId = msg.GetParams().GetString("providerId");
                        Log.LogESB("active provider of service {0} change to {1}", serviceId, providerId);
                        lock (this)
                        {
                            // Reconnecting after the disconnect is what makes the exchange and
                            // queue names use the providerId set just above.
                            if (providerMode)
                            {
                                DisconnectProviderChannel();
                                ConnectProviderChannel();
                            }
                            else
                            {
                                DisconnectSubscriberChannel();
                                ConnectSubscriberChannel();
                            }

                            // and reconnect system channel
                            // otherwise it connects to wrong host in VM case
                            DisconnectSystemChannel();
                            ConnectSystemChannel(systemChannelId);
                        }
                        subHasProvider = true;
                    }
                    else if (msg.GetParams().GetString("providerState") == "online")
                    {
                        subHasProvider = true;
                    }
                    else
                    {
                        subHasProvider = false;
                    }

                    // Set for every state of this service, so StateChanged reports true even when
                    // the state has not changed.
                    statusChanged = true;
                }
            }
            else if (msg.GetMessageName() == "configPublished")
            {
                // Example: with currentConfigVersion -1 a publication with version 4 calls the
                // handler and stores 4; a second publication of version 4 is then ignored.
                if (configName != null)
                {
                    Configuration c = GetConfiguration(configName);

                    if (c != null)
                    {
                        if (c.GetVersion() != currentConfigVersion)
                        {
                            if (configUpdatedHandler != null)
                            {
                                configUpdatedHandler.ConfigUpdated(c);
                            }

                            SetCurrentConfigVersion(c.GetVersion());
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Returns true once after each change and then false until ProcessDirectoryUpdate sets it
        /// again.
        /// </summary>
        public bool StateChanged()
        {
            bool ret = statusChanged;
            statusChanged = false;
            return ret;
        }

        /// <summary>
        /// The empty exchange is the broker's default exchange, which routes straight to the queue
        /// named by the routing key, here the request's ReplyTo. MessageId and CorrelationId are
        /// copied from the request. Exceptions are logged and not rethrown, so the outgoing queue
        /// keeps running.
        /// </summary>
        private void SendReply(EsbMessage reply, IBasicProperties basicProperties)
        {
            try
            {
                string address = basicProperties.ReplyTo;

                var headers = new Dictionary<string, object>();
                headers["sequence_end"] = true;

                var replyProperties = providerChannel.CreateBasicProperties();
                replyProperties.CorrelationId = basicProperties.CorrelationId;
                replyProperties.MessageId = basicProperties.MessageId;
                replyProperties.Type = "control.reply";
                replyProperties.ContentType = "application/json";
                replyProperties.DeliveryMode = deliveryMode;
                replyProperties.Headers = headers;
                replyProperties.ContentEncoding = "utf8";

                providerChannel.BasicPublish(exchange: "", routingKey: address,
             basicProperties: replyProperties, body: reply.GetBytes());
            }
            catch (Exception e)
            {
                Log.LogException("exception sending control reply", e);
            }
        }

        /// <summary>
        /// Called by each ActiveMessageQueue with its own name; an unknown name does nothing.
        /// </summary>
        public void MessageArrived(string queueId, MessageAndProperties message)
        {
            switch (queueId)
            {
                case "proIncomingMessages":
                    // A null reply sends nothing, so the subscriber waits out its timeout.
                    EsbMessage reply = controlProcessor.Process(message.GetMessage());

                    if (reply != null)
                    {
                        // The request's properties travel with the reply so that SendReply can
                        // read ReplyTo and the ids.
                        proOutgoingMessages.Add(new MessageAndProperties(reply, message.GetBasicProperties()));
                    }
                    break;

                case "proOutgoingMessages":
                    SendReply(message.GetMessage(), message.GetBasicProperties());
                    break;

                case "proStatusMessages":
                    DoStatus(message.GetMessage());
                    break;

                case "subStatusMessages":
                    if (statusProcessor != null)
                    {
                        statusProcessor.Status(serviceId, message.GetMessage());
                    }
                    break;
            }
        }


        // used to receive directory updates
        private class UpdateConsumer : DefaultBasicConsumer
        {
            private DirectoryUpdateMessageQueue directoryUpdateMessageQueue;

            public UpdateConsumer(DirectoryUpdateMessageQueue directoryUpdateMessageQueue)
            {
                this.directoryUpdateMessageQueue = directoryUpdateMessageQueue;
            }
            public override void HandleBasicCancel(string consumerTag)
            {
                Log.LogESB("updateConsumer cancel");
            }

            public override void HandleBasicCancelOk(string consumerTag)
            {
                Log.LogESB("updateConsumer cancel OK");
            }

            public override void HandleBasicConsumeOk(string consumerTag)
            {
                Log.LogESB("updateConsumer consume OK");
            }

            public override void HandleBasicDeliver(string consumerTag, ulong deliveryTag, bool redelivered, string exchange, string routingKey, IBasicProperties properties, ReadOnlyMemory<byte> body)
            {
                EsbMessage msg = EsbMessage.MakeFromBytes(body.ToArray());
                Log.LogESB("system message {0}", msg.ToString());
                directoryUpdateMessageQueue.process(msg);
            }

            public override void HandleModelShutdown(object model, ShutdownEventArgs reason)
            {
                Log.LogESB("updateConsumer shutdown");
            }

            public override void OnCancel(params string[] consumerTags)
            {
                Log.LogESB("updateConsumer cancel");
            }
        }

        // used by subscriber when receiving status messages
        private class SubscriberConsumer : DefaultBasicConsumer
        {
            ActiveMessageQueue statusMessages;

            public SubscriberConsumer(ActiveMessageQueue statusMessages)
            {
                this.statusMessages = statusMessages;
            }
            public override void HandleBasicCancel(string consumerTag)
            {
                Log.LogESB("subscriberConsumer cancel");
            }

            public override void HandleBasicCancelOk(string consumerTag)
            {
                Log.LogESB("subscriberConsumer cancel OK");
            }

            public override void HandleBasicConsumeOk(string consumerTag)
            {
                Log.LogESB("subscriberConsumer consume OK");
            }

            public override void HandleBasicDeliver(string consumerTag, ulong deliveryTag, bool redelivered, string exchange, string routingKey, IBasicProperties properties, ReadOnlyMemory<byte> body)
            {
                EsbMessage msg = EsbMessage.MakeFromBytes(body.ToArray());
                statusMessages.Add(new MessageAndProperties(msg, properties));
            }

            public override void HandleModelShutdown(object model, ShutdownEventArgs reason)
            {
                Log.LogESB("subscriberConsumer shutdown");
            }

            public override void OnCancel(params string[] consumerTags)
            {
                Log.LogESB("subscriberConsumer cancel");
            }
        }

        // for consuming control messages, used by provider consumer
        // don't think it needs to be async
        private class ProviderConsumer : DefaultBasicConsumer
        {
            ActiveMessageQueue proIncomingMessages;

            public ProviderConsumer(ActiveMessageQueue proIncomingMessages)
            {
                this.proIncomingMessages = proIncomingMessages;
            }
            public override void HandleBasicCancel(string consumerTag)
            {
                Log.LogESB("providerConsumer cancel");
            }

            public override void HandleBasicCancelOk(string consumerTag)
            {
                Log.LogESB("providerConsumer cancel OK");
            }

            public override void HandleBasicConsumeOk(string consumerTag)
            {
                Log.LogESB("providerConsumer consume OK");
            }

            public override void HandleBasicDeliver(string consumerTag, ulong deliveryTag, bool redelivered, string exchange, string routingKey, IBasicProperties properties, ReadOnlyMemory<byte> body)
            {
                EsbMessage msg = EsbMessage.MakeFromBytes(body.ToArray());

                proIncomingMessages.Add(new MessageAndProperties(msg, properties));
            }

            public override void HandleModelShutdown(object model, ShutdownEventArgs reason)
            {
                Log.LogESB("providerConsumer shutdown");
            }

            public override void OnCancel(params string[] consumerTags)
            {
                Log.LogESB("providerConsumer cancel");
            }
        }

        // used by subscriber, needs to be added to blocking collection
        private class ReplyConsumer : DefaultBasicConsumer
        {
            private BlockingCollection<EsbMessage> replyMessages;
            public ReplyConsumer(BlockingCollection<EsbMessage> replyMessages)
            {
                this.replyMessages = replyMessages;
            }

            public override void HandleBasicCancel(string consumerTag)
            {
                Log.LogESB("replyConsumer cancel");
            }

            public override void HandleBasicCancelOk(string consumerTag)
            {
                Log.LogESB("replyConsumer cancel OK");
            }

            public override void HandleBasicConsumeOk(string consumerTag)
            {
                Log.LogESB("replyConsumer consume OK");
            }

            public override void HandleBasicDeliver(string consumerTag, ulong deliveryTag, bool redelivered, string exchange, string routingKey, IBasicProperties properties, ReadOnlyMemory<byte> body)
            {
                EsbMessage msg = EsbMessage.MakeFromBytes(body.ToArray());
                replyMessages.Add(msg);
            }

            public override void HandleModelShutdown(object model, ShutdownEventArgs reason)
            {
                Log.LogESB("replyConsumer shutdown");
            }

            public override void OnCancel(params string[] consumerTags)
            {
                Log.LogESB("replyConsumer cancel");
            }
        }
    }
}
