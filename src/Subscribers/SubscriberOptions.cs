/*
 * Holds optional connection callbacks and two flags, all fixed at construction; every argument
 * defaults to null or false, and AbstractSubscriber builds one with isAbstract set to true.
 */
namespace MelreLio.Subscribers
{
    public class SubscriberOptions
    {
        public OnConnectedDelegate OnConnected { get; }
        public OnDisconnectedDelegate OnDisconnected { get;  }

        public bool isAbstract { get; }
        public bool promiscuous { get; }

        public SubscriberOptions(OnConnectedDelegate onConnected = null, OnDisconnectedDelegate onDisconnected = null, bool isAbstract = false, bool promiscuous = false)
        {
            this.OnConnected = onConnected;
            this.OnDisconnected = onDisconnected;

            this.isAbstract = isAbstract;
            this.promiscuous = promiscuous;
        }
    }
}
