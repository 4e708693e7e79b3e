using System.Collections.Generic;

namespace Zennenex.RabbitMQ.Common.Consumer
{
    /// <summary>
    /// The queues declared for one consumer.
    /// </summary>
    public class RabbitConsumer
    {
        public List<QueueName> QueueNames { get; } = new List<QueueName>();
    }
}
