using System;
using Zennenex.RabbitMQ.Common.Consumer;
using Zennenex.RabbitMQ.Receiver.Connections;

namespace Zennenex.RabbitMQ.Receiver
{
    /// <summary>
    /// Declares a user's queues on the broker.
    /// </summary>
    public class Configuration
    {
        public RabbitConsumer RabbitConsumer { get; } = new RabbitConsumer();

        public Configuration(ZennenexConnection connection, int userId)
        {
            throw new NotImplementedException("issue 6: printing and broker");
        }

        public void Disconnect()
        {
            throw new NotImplementedException("issue 6: printing and broker");
        }
    }
}
