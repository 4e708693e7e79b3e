using RabbitMQ.Client;
using Zennenex.RabbitMQ.Common.Consumer;
using Zennenex.RabbitMQ.Receiver.Connections;

namespace Zennenex.RabbitMQ.Receiver
{
    /// <summary>
    /// Declares a user's queues on the broker, each bound to the exchange it receives from: the
    /// tables' status and the customers' messages for that waiter. The queues outlive the connection.
    /// </summary>
    public class Configuration
    {
        private readonly ZennenexConnection connection;

        public RabbitConsumer RabbitConsumer { get; } = new RabbitConsumer();

        public Configuration(ZennenexConnection connection, int userId)
        {
            this.connection = connection;
            using (var channel = connection.Connection.CreateModel())
            {
                foreach (string exchangeName in new[] { Sender.Configuration.TableStatusExchangeName, $"MessageForWaiterId_{userId}" })
                {
                    string queueName = $"{exchangeName}_User_{userId}";
                    channel.ExchangeDeclare(exchangeName, "fanout");
                    channel.QueueDeclare(queueName, false, false, false, null);
                    channel.QueueBind(queueName, exchangeName, "");
                    RabbitConsumer.QueueNames.Add(new QueueName { Name = queueName, ExchangeName = exchangeName });
                }
            }
        }

        public void Disconnect()
        {
            if (connection.Connection.IsOpen)
                connection.Connection.Close();
        }
    }
}
