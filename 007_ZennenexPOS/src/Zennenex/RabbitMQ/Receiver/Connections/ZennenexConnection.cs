using System;

namespace Zennenex.RabbitMQ.Receiver.Connections
{
    /// <summary>
    /// The connection to the broker.
    /// </summary>
    public class ZennenexConnection
    {
        public ZennenexConnection()
        {
            throw new NotImplementedException("issue 6: printing and broker");
        }
    }
}
