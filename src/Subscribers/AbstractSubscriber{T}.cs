/*
 * Wraps one Subscriber connection to a named service and passes its events on to handlers
 * registered at run time. The static Get methods go through the SubscriberManager singleton, which
 * caches one instance per service name and type. The constructors call Setup, which creates empty
 * handler lists, adds the caller's handlers and creates the Subscriber with internal options whose
 * callbacks are OnConnected and OnDisconnected. Status is the StatusProcessor member handed to the
 * Subscriber; it counts each message and forwards it to every registered handler. The Send helpers
 * wrap SendControl replies in EsbResult objects, and Close empties every handler list before
 * calling TidyUp.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using MelreLio.JsonLib;
using MelreLio.ESB;

namespace MelreLio.Subscribers
{

    /// <summary>
    /// T is the concrete subclass itself, so the static Get methods return the derived type and the
    /// manager can build it through its constructors.
    /// </summary>
    public abstract class AbstractSubscriber<T> : StatusProcessor where T : AbstractSubscriber<T>
    {
		private Subscriber subscriber;
		private string serviceName;
		private List<StatusProcessor> statusProcessors;
        private List<Action<EsbMessage>> statusFunctions;
        private List<OnConnectedDelegate> connectedProcessors;
        private List<OnDisconnectedDelegate> disconnectedProcessors;

        /// <summary>
        /// Timestamps are local times from DateTime.Now; connectedAt and lastStatusAt keep the
        /// DateTime default until the first connection or status message.
        /// </summary>
        private DateTime createdAt;
        private DateTime disconnectedAt;
        private DateTime connectedAt;
        private DateTime lastStatusAt;
        /// <summary>
        /// Counts status messages since construction or the last Close.
        /// </summary>
        private long statusMessages;

        /*
         * 
         * Static Methods
         * 
         */
        public static T Get(string serviceName)
        {
            // Returns the cached instance for this service name and type T, creating it on the
            // first call, and returns without waiting for a connection.
            return SubscriberManager.Get().GetSubscriber<T>(serviceName);
        }
        /// <summary>
        /// The handler and options are added to the instance even when it is already cached, so
        /// calls with different handlers add to it, while a handler already present is skipped by
        /// the Add methods.
        /// </summary>
        public static T Get(string serviceName, StatusProcessor statusProcessor, SubscriberOptions subscriberOptions = null)
        {
            return SubscriberManager.Get().GetSubscriber<T>(serviceName, statusProcessor, subscriberOptions);
        }
        public static T Get(string serviceName, Action<EsbMessage> statusFunction, SubscriberOptions subscriberOptions = null)
        {
            return SubscriberManager.Get().GetSubscriber<T>(serviceName, statusFunction, subscriberOptions);
        }
        /// <summary>
        /// The task completes after the manager has awaited the connection, unless the subscriber
        /// was already connected.
        /// </summary>
        public static Task<T> GetConnectedAsync(string serviceName)
        {
            return SubscriberManager.Get().GetConnectedSubscriberAsync<T>(serviceName);
        }
        public static Task<T> GetConnectedAsync(string serviceName, StatusProcessor statusProcessor, SubscriberOptions subscriberOptions = null)
        {
            return SubscriberManager.Get().GetConnectedSubscriberAsync<T>(serviceName, statusProcessor, subscriberOptions);
        }
        public static Task<T> GetConnectedAsync(string serviceName, Action<EsbMessage> statusFunction, SubscriberOptions subscriberOptions = null)
        {
            return SubscriberManager.Get().GetConnectedSubscriberAsync<T>(serviceName, statusFunction, subscriberOptions);
        }
        /// <summary>
        /// Blocks the calling thread on the manager's synchronous wait when the subscriber is not
        /// yet connected.
        /// </summary>
        public static T GetConnected(string serviceName)
        {
            return SubscriberManager.Get().GetConnectedSubscriber<T>(serviceName);
        }
        public static T GetConnected(string serviceName, StatusProcessor statusProcessor, SubscriberOptions subscriberOptions = null)
        {
            return SubscriberManager.Get().GetConnectedSubscriber<T>(serviceName, statusProcessor, subscriberOptions);
        }
        public static T GetConnected(string serviceName, Action<EsbMessage> statusFunction, SubscriberOptions subscriberOptions = null)
        {
            return SubscriberManager.Get().GetConnectedSubscriber<T>(serviceName, statusFunction, subscriberOptions);
        }


        /*
         * AbstractSubscriber Constructors
         */
        public AbstractSubscriber(string serviceName)
        {
            Setup(serviceName);
        }
        public AbstractSubscriber(string serviceName, StatusProcessor statusProcessor, SubscriberOptions subscriberOptions = null)
        {
           Setup(serviceName, statusProcessor, null, subscriberOptions);
        }
        
        public AbstractSubscriber(string serviceName, Action<EsbMessage> statusFunction, SubscriberOptions subscriberOptions = null)
        {
            Setup(serviceName, null, statusFunction, subscriberOptions);
        }

        /// <summary>
        /// If both a processor and a function are given, only the processor is added.
        /// </summary>
        private void Setup(string serviceName, StatusProcessor statusProcessor = null, Action<EsbMessage> statusFunction = null, SubscriberOptions subscriberOptions = null)
        {
            statusProcessors = new List<StatusProcessor>();
            statusFunctions = new List<Action<EsbMessage>>();
            connectedProcessors = new List<OnConnectedDelegate>();
            disconnectedProcessors = new List<OnDisconnectedDelegate>();

            createdAt = DateTime.Now;
            // disconnectedAt is set at creation so it has a value before the first connection
            // event.
            disconnectedAt = DateTime.Now;
            statusMessages = 0;

            // These run before the Subscriber exists, so IsConnected returns false here and
            // AddDisconnectedProcessor calls the caller's OnDisconnected with true at once.
            if (subscriberOptions?.OnConnected != null)
                AddConnectedProcessor(subscriberOptions.OnConnected);

            if (subscriberOptions?.OnDisconnected != null)
                AddDisconnectedProcessor(subscriberOptions.OnDisconnected);

            SubscriberOptions options = new SubscriberOptions(OnConnected, OnDisconnected, true); // Internal options manages Connected status

            if (statusProcessor != null)
                AddStatusProcessor(statusProcessor);
            else if (statusFunction != null)
                AddStatusFunction(statusFunction);

            // The Subscriber is created last, so the lists and handlers are in place before it can
            // raise an event.
            subscriber = new Subscriber(this, options);
            subscriber.SetServiceName(serviceName);
        }

        

        /*
         *  Methods to add processors
         */

        public AddProcessorResult AddStatusProcessor(StatusProcessor statusProcessor)
        {
            // Duplicates are ignored so a processor bound twice through the manager is still
            // called only once per message.
            // Each change makes a new list, as Close does, so a loop in progress on the status or
            // connection thread is not changed under it.
            if (statusProcessors.Contains(statusProcessor) == false)
            {
                statusProcessors = new List<StatusProcessor>(statusProcessors) { statusProcessor };
            }
            // dispose removes the processor even when this add was skipped as a duplicate, so it
            // also removes the earlier registration.
            return new AddProcessorResult(()=> RemoveStatusProcessor(statusProcessor));
        }
        public void RemoveStatusProcessor(StatusProcessor statusProcessor)
        {
            // FindAll returns a new list without every entry equal to the argument; an absent
            // processor leaves the contents unchanged.
            statusProcessors = statusProcessors.FindAll(processor => !Equals(processor, statusProcessor));
        }
        public AddProcessorResult  AddStatusFunction(Action<EsbMessage> statusFunction)
        {
            if (statusFunctions.Contains(statusFunction) == false)
            {
                statusFunctions = new List<Action<EsbMessage>>(statusFunctions) { statusFunction };
            }
            return new AddProcessorResult(() => RemoveStatusFunction(statusFunction));
        }
        public void RemoveStatusFunction(Action<EsbMessage> statusFunction)
        {
            // Delegates count as equal when they have the same target and method, so only such
            // matches are removed.
            statusFunctions = statusFunctions.FindAll(function => !Equals(function, statusFunction));
        }
        public AddProcessorResult AddConnectedProcessor(OnConnectedDelegate OnConnected)
        {
            if (connectedProcessors.Contains(OnConnected) == false)
            {
                connectedProcessors = new List<OnConnectedDelegate>(connectedProcessors) { OnConnected };
            }

            // A handler added while already connected is invoked at once with true, so it learns
            // of a connection made before it was registered; later connections invoke it with no
            // argument.
            if (IsConnected())
            {
                OnConnected.Invoke(true);
            }
            return new AddProcessorResult(() => RemoveConnectedProcessor(OnConnected));

        }
        public void RemoveConnectedProcessor(OnConnectedDelegate OnConnected)
        {
            connectedProcessors = connectedProcessors.FindAll(processor => !Equals(processor, OnConnected));
        }
        public AddProcessorResult AddDisconnectedProcessor(OnDisconnectedDelegate OnDisconnected)
        {
            if (disconnectedProcessors.Contains(OnDisconnected) == false)
            {
                disconnectedProcessors = new List<OnDisconnectedDelegate>(disconnectedProcessors) { OnDisconnected };
            }

            // Mirrors AddConnectedProcessor: a handler added while disconnected is told at once
            // with true.
            if (IsConnected() == false)
            {
                OnDisconnected.Invoke(true);
            }
            return new AddProcessorResult(() => RemoveDisconnectedProcessor(OnDisconnected));
        }
        public void RemoveDisconnectedProcessor(OnDisconnectedDelegate OnDisconnected)
        {
            disconnectedProcessors = disconnectedProcessors.FindAll(processor => !Equals(processor, OnDisconnected));
        }


        /// <summary>
        /// Reached through the internal options when the Subscriber connects; the initial flag is
        /// not read. Handlers run in order on this thread, and an exception from one stops those
        /// after it.
        /// </summary>
        private void OnConnected(bool initial = false)
        {
            connectedAt = DateTime.Now;

            foreach (OnConnectedDelegate connectedProcessor in connectedProcessors)
            {
                connectedProcessor.Invoke();
            }
        }
        /// <summary>
        /// Works like OnConnected but stamps disconnectedAt and calls the disconnection handlers.
        /// </summary>
        private void OnDisconnected(bool initial = false)
        {
            disconnectedAt = DateTime.Now;

            foreach (OnDisconnectedDelegate disconnectedProcessor in disconnectedProcessors)
            {
                disconnectedProcessor.Invoke();
            }
        }
        
        /// <summary>
        /// Returns true at once when connected; otherwise returns the Subscriber's own wait result.
        /// </summary>
        public async Task<bool> WaitUntilConnectedAsync()
        {
            if (IsConnected())
                return true;

            return await subscriber.WaitUntilConnectedAsync();
        }
        /// <summary>
        /// Synchronous form; it blocks the calling thread until the Subscriber's wait returns.
        /// </summary>
        public bool WaitUntilConnected()
        {
            if (IsConnected())
                return true;
            return subscriber.WaitUntilConnected();

        }


        /// <summary>
        /// Returns false, not an exception, when no Subscriber exists.
        /// </summary>
        public bool Connect()
        {
            return subscriber?.Connect() ?? false;
        }

        public bool IsConnected()
        {
            return subscriber?.Connected() ?? false;
        }

        /*
         *  Messaging
         */

        public Task<EsbMessage> SendControlAsync(string messageName, JsonObject parameters)
        {
            // The JsonObject and JObject overloads both pass straight through to the Subscriber,
            // which builds the control request.
            return subscriber.SendControlAsync(messageName, parameters);
        }
        public Task<EsbMessage> SendControlAsync(string messageName, JObject parameters)
        {
            return subscriber.SendControlAsync(messageName, parameters);
        }

        public EsbMessage SendControl(string messageName, JsonObject parameters)
        {
            return subscriber.SendControl(messageName, parameters);
        }
        public EsbMessage SendControl(string messageName, JObject parameters)
        {
            return subscriber.SendControl(messageName, parameters);
        }

        /// <summary>
        /// Gives direct access to the underlying Subscriber, bypassing the handler lists kept here.
        /// </summary>
        public Subscriber GetSubscriber()
        {
            return subscriber;
        }

        /// <summary>
        /// A null parameters argument becomes an empty JsonObject, so the control request always
        /// carries a parameter object.
        /// </summary>
        public EsbResult Send(string messageName, JsonObject parameters = null)
        {
            if (parameters == null)
            {
                parameters = new JsonObject();
            }

            EsbMessage result = SendControl(messageName, parameters);
            return new EsbResult(result);
        }
        public async Task<EsbResult> SendAsync(string messageName, JsonObject parameters = null)
        {
            if (parameters == null)
            {
                parameters = new JsonObject();
            }

            EsbMessage result = await SendControlAsync(messageName, parameters);
            return new EsbResult(result);
        }

        /// <summary>
        /// Same as Send, but the reply is wrapped as EsbResult&lt;TResult&gt; with the result type
        /// chosen by the caller.
        /// </summary>
        public EsbResult<TResult> Send<TResult>(string messageName, JsonObject parameters = null)
        {
            if (parameters == null)
            {
                parameters = new JsonObject();
            }

            EsbMessage result = SendControl(messageName, parameters);
            return new EsbResult<TResult>(result);
        }
        public async Task<EsbResult<TResult>> SendAsync<TResult>(string messageName, JsonObject parameters = null)
        {
            if (parameters == null)
            {
                parameters = new JsonObject();
            }

            EsbMessage result = await SendControlAsync(messageName, parameters);
            return new EsbResult<TResult>(result);
        }

        /// <summary>
        /// The instance stays cached in SubscriberManager after Close, so later Get calls return it
        /// with empty handler lists and a counter reset to zero.
        /// </summary>
        public void Close()
        {
            statusProcessors = new List<StatusProcessor>();
            statusFunctions = new List<Action<EsbMessage>>();
            connectedProcessors = new List<OnConnectedDelegate>();
            disconnectedProcessors = new List<OnDisconnectedDelegate>();
            statusMessages = 0;

            // The lists are emptied first, so no handler here is called during TidyUp.
            subscriber.TidyUp();
        }
        /// <summary>
        /// Status processors run before status functions, each in the order added; for example, two
        /// processors and one function mean three calls per message, and statusMessages goes up by
        /// one.
        /// </summary>
        public void Status(string service, EsbMessage message)
        {
            lastStatusAt = DateTime.Now;
            statusMessages += 1;

            foreach (StatusProcessor statusProcessor in statusProcessors)
            {
                statusProcessor.Status(service, message);
            }
            foreach (Action<EsbMessage> statusFunction in statusFunctions)
            {
                statusFunction(message);
            }
        }
    }

    /// <summary>
    /// Returned by each Add method; calling dispose removes the handler that call registered.
    /// </summary>
    public class AddProcessorResult
    {
        public delegate void ProcessorDisposeDelegate();
        public ProcessorDisposeDelegate dispose { get; }

        public AddProcessorResult(ProcessorDisposeDelegate dispose)
        {
            this.dispose = dispose; 
        }
    }
}
