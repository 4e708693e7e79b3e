/*
 * Serializes a message to JSON with the data-contract serializer before taking the lock. Under the
 * lock, it reopens the shared static connection if that connection is absent or closed. It then
 * publishes on a new channel, which is disposed after that one message.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using RabbitMQ.Client;
using Zennenex.RabbitMQ.Receiver.Connections;

namespace Zennenex.RabbitMQ.Sender
{
    /// <summary>
    /// The publishing side of the broker: messages go as JSON to fanout exchanges over one shared connection.
    /// </summary>
    public class Configuration
    {
        public const string TableStatusExchangeName = "TableStatus";
        private static readonly object sync = new object();
        private static IConnection connection;

        public static void Publish<T>(string exchangeName, T message)
        {
            byte[] body;
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(stream, message);
                body = stream.ToArray();
            }
            lock (sync)
            {
                // The lock makes checking and replacing the static connection one step, so
                // concurrent publishers never open two connections at once.
                if (connection == null || !connection.IsOpen)
                    connection = new ZennenexConnection().Connection;
                using (var channel = connection.CreateModel())
                {
                    // Declaring the exchange on every publish lets sending work before any
                    // receiver has declared it. The routing key stays empty because a fanout
                    // exchange ignores it.
                    channel.ExchangeDeclare(exchangeName, "fanout");
                    channel.BasicPublish(exchangeName, "", null, body);
                }
            }
        }
    }
}
