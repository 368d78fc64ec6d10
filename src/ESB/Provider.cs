using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using MelreLio.JsonLib;
using MelreLio.Logging;
using MelreLio.Time;
using MelreLio.CLI;

namespace MelreLio.ESB
{
    public class Provider : ConfigUpdatedHandler, ControlProcessor, ProviderCli
    {
        private RabbitComms rabbit;
        private ControlProcessor controlProcessor;
        private Func<EsbMessage, EsbMessage> controlFunction;
        private string       providerId;
        private ProviderState providerState;
        private ConfigUpdatedHandler configUpdatedHandler;
        private string serviceId = "";
        private string messageLoggingBigDataService;
        private BigData bigData;

        // Construct a provider with a control processing method to implement
        // the control interface.
        public Provider(ControlProcessor controlProcessor)
        {
            providerState = ProviderState.offline;
            // LoginDetails must be set before construction, or Get ends the process.
            rabbit        = new RabbitComms(true, LoginDetails.Get());
            providerId    = LoginDetails.Get().GetProviderId();
            // Only a provider with a non-empty id becomes the CLI target; otherwise qqCli commands
            // have no provider to reach.
            if (providerId != null && providerId != string.Empty)
            {
                CliParser.Get().Provider = this;
            }
            this.controlProcessor         = controlProcessor;
            this.controlFunction          = null;
            this.messageLoggingBigDataService = "";
            serviceId = "";
            this.bigData = null;
            // Config updates from the comms layer come back through ConfigUpdated here, which
            // forwards only after SetConfigUpdatedHandler.
            rabbit.SetConfigUpdatedHandler(this);
        }

        // Same as above but only with the lambda function to replace the interface
        public Provider(Func<EsbMessage, EsbMessage> controlFunction)
        {
            providerState = ProviderState.offline;
            rabbit        = new RabbitComms(true, LoginDetails.Get());
            providerId    = LoginDetails.Get().GetProviderId();
            if (providerId != null && providerId != string.Empty)
            {
                CliParser.Get().Provider = this;
            }
            this.controlProcessor         = null;
            this.controlFunction          = controlFunction;
            this.messageLoggingBigDataService = "";
            rabbit.SetConfigUpdatedHandler(this);
        }


        #region Control Interface

        // Drive the provider state machine.
        public bool Connect()
        {
            // Either link being down forces a full disconnect and a fresh setup, so the two links
            // are always rebuilt together.
            if (!rabbit.IsSystemConnected() ||
                !rabbit.IsProviderConnected())
            {
                Log.LogError("Provider {0} not connected, attempting connect", providerId);
                rabbit.DisconnectAll();
                rabbit.SetupProvider(providerId, this);
                // Stores the service id on the shared login details once set-up has run, so other
                // users of LoginDetails can read it.
                LoginDetails.Get().SetServiceId(GetServiceId());
            }
            return (rabbit.IsProviderConnected());
        }

        public ProviderState GetProviderState()
        {
            return (providerState);
        }

        public bool TryActive()
        {
            bool isActive = false;
            // Locks the provider so connect, the active claim and the state change happen as one
            // step against status sends and GetConfig.
            lock (this)
            {
                if (Connect())
                {
                    // Succeeding here means this provider holds the active role; failing leaves it
                    // standby but still connected.
                    if (rabbit.TryActive(providerId))
                    {
                        if (providerState != ProviderState.active)
                        {
                            Log.LogESB("Provider going active");
                            providerState = ProviderState.active;
                        }

                        isActive = true;
                    }
                    else
                    {
                        if (providerState != ProviderState.standby)
                        {
                            Log.LogESB("Provider going standby");
                            providerState = ProviderState.standby;
                        }
                    }
                }
            }

            return (isActive);
        }

        public void SendStatusEvent(string messageName, JsonObject parameters)
        {
            lock (this)
            {
                rabbit.SendStatus(messageName, parameters);
            }
        }

        public void SendStatusEvent(string messageName, JObject parameters)
        {
            lock (this)
            {
                rabbit.SendStatus(messageName, parameters);
            }
        }

        public void SendStatusEvent(string messageName, object parameters)
        {
            lock (this)
            {
                rabbit.SendStatus(messageName, parameters);
            }

        }

        // New way to send status is with a pre-formatted EsbMessage; this
        // provides more room for expansion of the header data in future.
        // This works for either control replies or status messages.
        public void SendStatusEvent(EsbMessage esbMessage)
        {
            lock(this)
            {
                rabbit.SendStatus(esbMessage);
            }
            
            // Logging to the big data service happens outside the lock, after the send.
            if (messageLoggingBigDataService != "")
            {
                // Log this to bigdata as well
                JsonObject j = esbMessage.GetBigDataLogMessage(providerId);
                GetBigData().Insert("esbMessage", GetServiceId(), j, 2, TimeFunctions.GetAsIso(esbMessage.GetTimestamp()));
            }
        }

        #endregion

        // Configure service-specific message logging to a big data service
        public void ConfigUpdated(Configuration config)
        {
            // With no handler registered the new config is ignored entirely, including the logging
            // setting.
            if (configUpdatedHandler != null)
            {
                messageLoggingBigDataService = config.GetConfigData().GetStringDefault("messageLoggingBigDataService", "");
                if (bigData != null)
                {
                    // The old logger is tidied and dropped before a replacement is made, so a
                    // change of service never leaves two running and none is used once tidied.
                    bigData.TidyUp();
                    bigData = null;
                }
                if (messageLoggingBigDataService != "")
                {
                    bigData = new BigData(messageLoggingBigDataService);
                    bigData.StartThread();
                }

                configUpdatedHandler.ConfigUpdated(config);
            }
        }

        public Configuration GetConfig()
        {
            Configuration config = null;

            lock(this)
            {
                config = rabbit.GetConfiguration(providerId);
                // A null config leaves the config name, version and logging setting as they were.
                if (config != null)
                {
                    rabbit.SetConfigName(providerId);
                    rabbit.SetCurrentConfigVersion(config.GetVersion());

                    // It is risky calling ConfigUpdated before returning here because
                    // that is done elsewhere by the *caller* of this function, and not returning
                    // the Config to the caller runs the risk that bad things could happen.
                    messageLoggingBigDataService = config.GetConfigData().GetStringDefault("messageLoggingBigDataService", "");
                }
            }

            return (config);
        }

        public string GetProviderId()
        {
            return (providerId);
        }

        // Returns the persistent unique Id of the service container hosting this provider.
        public string GetServiceId()
        {
            // Looked up lazily once, then cached; an empty result is fetched again on the next
            // call.
            if (serviceId == "")
            {
                serviceId = rabbit.GetServiceId(providerId);
            }
            return (serviceId);
        }

        // After construction, add handler to process notifications of 
        // updated config.
        public void SetConfigUpdatedHandler(ConfigUpdatedHandler configUpdatedHandler)
        {
            this.configUpdatedHandler = configUpdatedHandler;
        }

        #region CliAndControlProcessing


        // Main entry point for the user-defined control interface processing into
        // the provider. If the command is qqCli, it is not passed to the provider
        // interface implementation.
        public EsbMessage Process(EsbMessage incoming)
        {
            EsbMessage reply = null;
            // A CLI reply takes priority; a null reply falls through to the user's processor.
            if (incoming.GetMessageName().Equals("qqCliCommand"))
            {
                reply = ProcessCli(incoming);
            }
            if (reply == null)
            {
                if (controlProcessor != null)
                {
                    reply = controlProcessor.Process(incoming);
                }
                else
                {
                    // Exactly one of controlProcessor and controlFunction is set by the
                    // constructors.
                    reply = controlFunction(incoming);
                }
            }

            if (messageLoggingBigDataService != "")
            {
                JsonObject inJ  = incoming.GetBigDataLogMessage(providerId);
                // The reply must be non-null when logging is on, since its log message is read
                // here.
                JsonObject outJ = reply.GetBigDataLogMessage(providerId);

                GetBigData().Insert("esbMessage", GetServiceId(), inJ,  2, TimeFunctions.GetAsIso(incoming.GetTimestamp()));
                GetBigData().Insert("esbMessage", GetServiceId(), outJ, 2, TimeFunctions.GetAsIso(reply.GetTimestamp()));
            }

            return (reply);
        }

        // Handle qqCli messages; the result ends with the prompt (">").
        private EsbMessage ProcessCli(EsbMessage incoming)
        {
            string commandLine = incoming.GetParams().GetString("commandLine");
            List<string> replyMessages = CliParser.Get().ProcessCommand(commandLine);
            if (replyMessages == null)
            {
                replyMessages = new List<string>();
            }
            // The prompt is always last, even when the command produced no output.
            replyMessages.Add(">");
            JsonObject j = new JsonObject();
            j.AddStringArray("result", replyMessages);
            return (EsbMessage.MakeControlReply(providerId, incoming, j));
        }
        #endregion

        private BigData GetBigData()
        {
            // Created lazily on first use if ConfigUpdated has not already made one.
            if (bigData == null && messageLoggingBigDataService != "")
            {
                bigData = new BigData(messageLoggingBigDataService);
                bigData.StartUp();
            }
            return (bigData);
        }

        public void TidyUp()
        {
            rabbit.TidyUp();
            if (bigData != null)
            {
                bigData.TidyUp();
                bigData = null;
            }
        }

        #region Evolve
        // Return some runtime status output
        public IEnumerable<string> GetStats()
        {
            List<string> stats = new List<string>();
            stats.Add( $"provider id = {providerId}");
            stats.Add( $"service id = {serviceId}");
            // An empty service name is shown as "disabled".
            stats.Add($"ESB logging to big data {(messageLoggingBigDataService.Equals(string.Empty) ? "disabled" : messageLoggingBigDataService)}");
stats.Add( $"provider state = {providerState.ToString()}");

            return (stats);
        }
        #endregion
    }
}
