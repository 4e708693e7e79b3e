/*
 * Opens one RabbitMQ connection from appSettings values, each falling back to its default when the
 * key is missing or empty. The constructor connects at once, so a broker that can't be reached
 * makes construction throw.
 */
using System.Configuration;
using RabbitMQ.Client;

namespace Zennenex.RabbitMQ.Receiver.Connections
{
    /// <summary>
    /// The connection to the broker, at the program's appSettings RabbitMQHost, RabbitMQPort,
    /// RabbitMQUserName and RabbitMQPassword (default 127.0.0.1:5672, guest/guest).
    /// </summary>
    public class ZennenexConnection
    {
        public IConnection Connection { get; }

        public ZennenexConnection()
        {
            var factory = new ConnectionFactory
            {
                HostName = Read("RabbitMQHost", "127.0.0.1"),
                Port = int.Parse(Read("RabbitMQPort", "5672")),
                UserName = Read("RabbitMQUserName", "guest"),
                Password = Read("RabbitMQPassword", "guest")
            };
            Connection = factory.CreateConnection();
        }

        private static string Read(string key, string defaultValue)
        {
            string value = ConfigurationManager.AppSettings[key];
            // An empty value counts as missing, so RabbitMQPort set to "" gives 5672 instead of
            // failing in int.Parse.
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }
}
