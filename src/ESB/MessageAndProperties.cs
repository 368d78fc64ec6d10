using RabbitMQ.Client;

namespace MelreLio.ESB
{
    // Simple holder for a RabbitMQ message (as an EsbMessage) with its
    // rmq IBasicProperties, the set that provides message access
    // to some of the headers as well as the main payload information.
    internal class MessageAndProperties
    {
        private EsbMessage        message;
        private IBasicProperties  basicProperties;

        /// <summary>
        /// Both values are held as given; no copy is made.
        /// </summary>
        public MessageAndProperties(EsbMessage message, IBasicProperties basicProperties)
        {
            this.message         = message;
            this.basicProperties = basicProperties;
        }

        public EsbMessage GetMessage()
        {
            return (message);
        }

        public IBasicProperties GetBasicProperties()
        {
            return (basicProperties);
        }
    }
}
