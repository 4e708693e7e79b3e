using Zennenex.RabbitMQ.Sender.DTO;

namespace Zennenex.POS.BusinessLogic.Console.Saloon
{
    public static class Saloon
    {
        /// <summary>
        /// Publishes a customer's message (or its removal) on a waiter's exchange.
        /// </summary>
        public static void PublishMessageForWaiter(MessageDto message, string exchangeName)
        {
            Zennenex.RabbitMQ.Sender.Configuration.Publish(exchangeName, message);
        }
    }
}
