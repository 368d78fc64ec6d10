/*
 * Gives a concrete subscriber type with no service-specific members, so any service can be reached
 * through the inherited Get methods; its constructors match the argument lists SubscriberManager
 * builds.
 */
using System;

using MelreLio.ESB;

namespace MelreLio.Subscribers
{
    public class GenericSubscriber : AbstractSubscriber<GenericSubscriber>
    {
        public GenericSubscriber(string serviceName) : base(serviceName) { }
        public GenericSubscriber(string serviceName, Action<EsbMessage> statusFunction, SubscriberOptions subscriberOptions = null) : base(serviceName, statusFunction, subscriberOptions) { }
        public GenericSubscriber(string serviceName, StatusProcessor statusProcessor, SubscriberOptions subscriberOptions = null) : base(serviceName, statusProcessor, subscriberOptions) { }
    }
}
