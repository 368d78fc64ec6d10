/*
 * Closes the generic subscriber base over itself, so subclasses can derive without a type
 * argument. Each constructor passes its arguments unchanged to the matching base constructor.
 */
using System;
using MelreLio.ESB;

namespace MelreLio.Subscribers;
public abstract class AbstractSubscriber : AbstractSubscriber<AbstractSubscriber>
{
    public AbstractSubscriber(string serviceName) : base(serviceName)
    {
    }

    public AbstractSubscriber(string serviceName, Action<EsbMessage> statusFunction, SubscriberOptions subscriberOptions = null) : base(serviceName, statusFunction, subscriberOptions)
    {
    }

    public AbstractSubscriber(string serviceName, StatusProcessor statusProcessor, SubscriberOptions subscriberOptions = null) : base(serviceName, statusProcessor, subscriberOptions)
    {
    }
}
