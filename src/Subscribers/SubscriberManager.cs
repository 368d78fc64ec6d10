/*
 * Keeps one subscriber per service name and subscriber type in a two-level dictionary, reached
 * through a singleton created on first use. Every Get path goes through GetSubscriberInstance,
 * which creates the instance by reflection on its first request. It then adds the requested
 * connection callbacks and status handler, to new and cached instances alike. The three families
 * differ only in how they wait: GetSubscriber starts an asynchronous wait and returns,
 * GetConnectedSubscriberAsync awaits it, and GetConnectedSubscriber blocks on it. CloseAll calls
 * Close on every cached instance.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using MelreLio.ESB;

namespace MelreLio.Subscribers
{
    public class SubscriberManager
    {
        /// <summary>
        /// Set by the first Get call; options passed to later Get calls have no effect.
        /// </summary>
        private static SubscriberManager _instance = null;

        private SubscriberOptions defaultSubscriberOptions;
        /// <summary>
        /// The outer key is the service name and the inner key the type's full name; values are
        /// stored as object so subscribers of different T can share one map.
        /// </summary>
        private Dictionary<string, Dictionary<string, Object>> subscribers;

        public SubscriberManager(SubscriberOptions defaultSubscriberOptions = null)
        {
            this.defaultSubscriberOptions = defaultSubscriberOptions;
            this.subscribers = new Dictionary<string, Dictionary<string, Object>>();
        }
        public static SubscriberManager Get(SubscriberOptions defaultSubscriberOptions = null)
        {
            if (_instance == null)
            {
                _instance = new SubscriberManager(defaultSubscriberOptions);
            }
            return _instance;
        }
        private T GetSubscriberInstance<T, U>(string serviceName, U statusProcessor, SubscriberOptions subscriberOptions) where T : AbstractSubscriber<T>
        {
            if (subscribers.ContainsKey(serviceName) == false)
            {
                subscribers.Add(serviceName, new Dictionary<string, Object>());
            }

            // Keys on the closed type's namespace-qualified name, so two subscriber types for the
            // same service get separate instances.
            String type = typeof(T)?.FullName ?? "GenericSubscriber";

            if (subscribers[serviceName].ContainsKey(type) == false)
            {
                // The argument list must match a constructor of T: either serviceName alone or
                // serviceName, handler and options. The options are bound below, not here, so
                // their callbacks are added once.
                List<Object> args = new List<Object>();
                args.Add(serviceName);
                if (statusProcessor != null)
                {
                    args.Add(statusProcessor);
                    args.Add(null);
                }

                // With no handler the array is {serviceName} and the one-argument constructor
                // runs; with a handler the constructor adds it, and the binding below then skips
                // it as a duplicate.
                T subscriber = (T)Activator.CreateInstance(typeof(T), args.ToArray());
                subscribers[serviceName].Add(type, subscriber);
            }
            
            T subscriberToReturn = subscribers[serviceName][type] as T;

            // Bind the subscriber to the requested options
            if (subscriberOptions?.OnConnected != null)
                subscriberToReturn.AddConnectedProcessor(subscriberOptions.OnConnected);

            if (subscriberOptions?.OnDisconnected != null)
                subscriberToReturn.AddDisconnectedProcessor(subscriberOptions.OnDisconnected);

            // Bind new status processor if something else is requested
            if (statusProcessor != null)
            {
                // Through the public overloads U is StatusProcessor or Action<EsbMessage>; a value
                // of any other type is not added.
                if (statusProcessor is StatusProcessor)
                {
                    subscriberToReturn.AddStatusProcessor(statusProcessor as StatusProcessor );
                }
                else if (statusProcessor is Action<EsbMessage>)
                {
                    subscriberToReturn.AddStatusFunction(statusProcessor as Action<EsbMessage>);
                }
            }

            // Reads the same instance from the map again; it is the object held in
            // subscriberToReturn.
            return subscribers[serviceName][type] as T;
        }
        private T GetSubscriberInstance<T>(string serviceName, StatusProcessor statusProcessor, SubscriberOptions subscriberOptions) where T : AbstractSubscriber<T>
        {
            return GetSubscriberInstance<T, StatusProcessor>(serviceName, statusProcessor, subscriberOptions );
        }
        private T GetSubscriberInstance<T>(string serviceName, Action<EsbMessage> statusFunction, SubscriberOptions subscriberOptions) where T : AbstractSubscriber<T>
        {
            return GetSubscriberInstance<T, Action<EsbMessage>>(serviceName, statusFunction, subscriberOptions);
        }


        /*
         *   Synchronous methods
         */

        public T GetSubscriber<T>(string serviceName) where T : AbstractSubscriber<T>
        {
            return GetSubscriber<T, StatusProcessor>(serviceName, null, null);
        }
        public T GetSubscriber<T>(string serviceName, StatusProcessor statusProcessor = null, SubscriberOptions subscriberOptions = null) where T : AbstractSubscriber<T>
        {
            return GetSubscriber<T, StatusProcessor>(serviceName, statusProcessor, subscriberOptions );
        }
        public T GetSubscriber<T>(string serviceName, Action<EsbMessage> statusFunction = null, SubscriberOptions subscriberOptions = null) where T : AbstractSubscriber<T>
        {
            return GetSubscriber<T, Action<EsbMessage>>(serviceName, statusFunction, subscriberOptions );
        }
        /// <summary>
        /// Starts the wait but does not await it, so the subscriber may be returned before it
        /// connects.
        /// </summary>
        private T GetSubscriber<T, U>(string serviceName, U statusProcessor, SubscriberOptions subscriberOptions) where T : AbstractSubscriber<T>
        {
            T subscriber = this.GetSubscriberInstance<T, U>(serviceName, statusProcessor, subscriberOptions );
            if (subscriber.IsConnected() == false)
            {
                subscriber.WaitUntilConnectedAsync();
            }
            return subscriber;
        }

        /*
         *   Asynchronous methods
         */

        public Task<T> GetConnectedSubscriberAsync<T>(string serviceName) where T : AbstractSubscriber<T>
        {
            return GetConnectedSubscriberAsync<T, StatusProcessor>(serviceName, null, null);
        }
        public Task<T> GetConnectedSubscriberAsync<T>(string serviceName, StatusProcessor statusProcessor = null, SubscriberOptions subscriberOptions = null) where T : AbstractSubscriber<T>
        {
            return GetConnectedSubscriberAsync<T,StatusProcessor>(serviceName, statusProcessor, subscriberOptions);
        }
        public Task<T> GetConnectedSubscriberAsync<T >(string serviceName, Action<EsbMessage> statusFunction = null, SubscriberOptions subscriberOptions = null) where T : AbstractSubscriber<T>
        {
            return GetConnectedSubscriberAsync<T, Action<EsbMessage>>(serviceName, statusFunction, subscriberOptions );
        }
        /// <summary>
        /// Awaits only when not connected; the instance is returned whatever the wait reports.
        /// </summary>
        private async Task<T> GetConnectedSubscriberAsync<T,U>(string serviceName, U statusProcessor, SubscriberOptions subscriberOptions = null) where T : AbstractSubscriber<T>
        {
            T subscriber = GetSubscriberInstance<T, U>(serviceName, statusProcessor, subscriberOptions );
            if (subscriber.IsConnected() == false)
            {
                await subscriber.WaitUntilConnectedAsync();
            }

            return subscriber;
        }
        /*
         *   Synchronous methods
         */

        public T GetConnectedSubscriber<T>(string serviceName) where T : AbstractSubscriber<T>
        {
            return GetConnectedSubscriber<T, StatusProcessor>(serviceName, null, null);
        }
        public T GetConnectedSubscriber<T>(string serviceName, StatusProcessor statusProcessor = null, SubscriberOptions subscriberOptions = null) where T : AbstractSubscriber<T>
        {
            return GetConnectedSubscriber<T, StatusProcessor>(serviceName, statusProcessor, subscriberOptions);
        }
        public T GetConnectedSubscriber<T>(string serviceName, Action<EsbMessage> statusFunction = null, SubscriberOptions subscriberOptions = null) where T : AbstractSubscriber<T>
        {
            return GetConnectedSubscriber<T, Action<EsbMessage>>(serviceName, statusFunction, subscriberOptions);
        }
        /// <summary>
        /// Blocks the caller; the bool from WaitUntilConnected is discarded and the instance is
        /// returned either way.
        /// </summary>
        private T GetConnectedSubscriber<T,U>(string serviceName, U statusProcessor, SubscriberOptions subscriberOptions = null) where T : AbstractSubscriber<T>
        {
            T subscriber = GetSubscriberInstance<T,U>(serviceName, statusProcessor, subscriberOptions);
            if (subscriber.IsConnected() == false)
            {
                subscriber.WaitUntilConnected();
            }
            return subscriber;
        }


        /// <summary>
        /// Close is found by reflection because the map holds object; the instances stay in the
        /// map, so later Get calls return the closed instances.
        /// </summary>
        public void CloseAll()
        {
            foreach (KeyValuePair<string, Dictionary<string, object>> serviceSubscribers in subscribers)
            {
                foreach (KeyValuePair<string, object> subscriber in serviceSubscribers.Value)
                {
                    subscriber.Value?.GetType().GetMethod("Close")?.Invoke(subscriber.Value, null);
                }
            }
        }
    }
}
