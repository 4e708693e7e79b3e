using System.Runtime.Serialization;

namespace Zennenex.RabbitMQ.Sender.DTO
{
    /// <summary>
    /// A customer's message for the waiters of a table, as published to them and listed for them.
    /// </summary>
    [DataContract]
    public class MessageDto
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public int TableId { get; set; }
        [DataMember]
        public byte Status { get; set; }
        [DataMember]
        public string Message { get; set; }
    }
}
