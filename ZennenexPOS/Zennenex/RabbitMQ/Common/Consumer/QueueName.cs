using System.Runtime.Serialization;

namespace Zennenex.RabbitMQ.Common.Consumer
{
    /// <summary>
    /// A queue a handheld consumes, and the exchange it is bound to.
    /// </summary>
    [DataContract]
    public class QueueName
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string ExchangeName { get; set; }
    }
}
