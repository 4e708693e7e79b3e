/*
 * Tests against a live RabbitMQ broker on localhost and the shared test database: each test writes
 * its own rows, calls a service, then reads what the broker received. Listen binds a fresh
 * server-named queue to a fanout exchange, so the test sees each message published there after the
 * bind. Received then polls that queue until the expected text arrives. Listen must run before the
 * call that publishes, because a fanout exchange only routes to queues bound at publish time.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using PPCServerAndroid;
using PPCServerWCFService;
using RabbitMQ.Client;
using Xunit;
using Zennenex.POS.NewBusiness.Security;
using static BackEnd.Tests.DatabaseFixture;

namespace BackEnd.Tests
{
    /// <summary>
    /// The message broker (the RabbitMQ server that run-tests.sh starts): a user's queues, the tables'
    /// status and the customers' messages for the waiters.
    /// </summary>
    [Collection("Database")]
    public class BrokerTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test opens its own connection, and
        /// Dispose closes it along with its channel.
        /// </summary>
        private readonly IConnection connection = new ConnectionFactory { HostName = "127.0.0.1" }.CreateConnection();
        private readonly IModel channel;

        public BrokerTests()
        {
            channel = connection.CreateModel();
        }

        public void Dispose()
        {
            connection.Close();
        }

        /// <summary>A queue of this test's own on the exchange.</summary>
        private string Listen(string exchangeName)
        {
            channel.ExchangeDeclare(exchangeName, "fanout");
            // QueueDeclare with no arguments gives a server-named, exclusive, auto-delete queue,
            // so each call gets a queue of its own.
            string queue = channel.QueueDeclare().QueueName;
            channel.QueueBind(queue, exchangeName, "");
            return queue;
        }

        /// <summary>The messages on the queue, waiting (bounded) until one holds the text.</summary>
        private List<string> Received(string queue, string text)
        {
            var messages = new List<string>();
            // At most 40 polls, with a 250 ms sleep after each empty one, which is about ten
            // seconds of waiting; the loop stops early once any message contains the text.
            for (int i = 0; i < 40 && !messages.Exists(m => m.Contains(text)); i++)
            {
                // With autoAck true, each message is removed as it is read, so a later Received on
                // the same queue sees only newer messages.
                var result = channel.BasicGet(queue, true);
                if (result != null) messages.Add(Encoding.UTF8.GetString(result.Body.ToArray()));
                else Thread.Sleep(250);
            }
            return messages;
        }

        [Fact]
        public void GetQueueNames_DeclaresTheUsersQueues_AndBothLogoutsDisconnect()
        {
            int userId = Insert("INSERT INTO USERS (USERS_NAME_VC, USERS_PASSWORD_VC) VALUES (@p0, 'pw')", "waiter" + Guid.NewGuid().ToString("N"));
            string name = (string)Sql("SELECT USERS_NAME_VC FROM USERS WHERE USERS_ID = @p0", userId);
            var service = new PPCWCFService(new Session { UserId = userId });
            var queues = service.GetQueueNames();
            // The exchanges come back in this order: the shared table-status exchange first, then
            // the one named after this user's id.
            Assert.Equal(new[] { "TableStatus", "MessageForWaiterId_" + userId }, queues.ConvertAll(q => q.ExchangeName));
            // QueueDeclarePassive throws if the queue does not exist, so this checks that the
            // service declared both queues on the broker.
            queues.ForEach(q => channel.QueueDeclarePassive(q.Name));
            Assert.True(service.Logout());
            Assert.True(service.Logout(name, "pw"));
            // A wrong password on the named logout raises a plain Exception rather than returning
            // false.
            Assert.Throws<Exception>(() => service.Logout(name, "wrong"));
        }

        [Fact]
        public void TableStatus_IsPublished_WhenTheOrderIsSettled()
        {
            var order = PrintingTests.NewOrder();
            string queue = Listen("TableStatus");
            new PPCServiceAndroid().PrintAndPayOffFacture("dev", order.tableId, false, true, 1, 0, "", 0);
            // The trailing comma keeps one table id from matching a longer id that starts with it,
            // for example 12 inside 123.
            Assert.Contains(Received(queue, $"\"FACTURE_OUTPUT_ID\":{order.tableId},"), m => m.Contains($"\"FACTURE_OUTPUT_ID\":{order.tableId},") && m.Contains("\"FactureOutputState\":0"));
        }

        [Fact]
        public void WaiterMessages_GoOnlyToTheWaitersOfThatTablesCategory()
        {
            var order = PrintingTests.NewOrder();
            var service = new PPCWCFService(null);
            service.GetTableInfo();
            // Waiter 9001 gets this table's category, while 9002 gets an id offset by 100000, so
            // only 9001's exchange should receive the table's messages.
            service.CreateTableCategoriesForWaiter(9001, new List<int> { order.kindId });
            service.CreateTableCategoriesForWaiter(9002, new List<int> { order.kindId + 100000 });
            // Both queues are bound before the send, so neither can miss the message.
            string mine = Listen("MessageForWaiterId_9001"), other = Listen("MessageForWaiterId_9002");
            string text = "water " + Guid.NewGuid().ToString("N");
            Assert.True(service.SendMessageForWaiter(order.tableId, text));
            Assert.Contains(Received(mine, text), m => m.Contains($"\"TableId\":{order.tableId}"));
            int messageId = Convert.ToInt32(Sql("SELECT Id FROM MessageForWaiter WHERE [Text] = @p0", text));
            Assert.True(service.DeleteMessageForWaiter(messageId, order.tableId));
            // Deleting the message publishes a second message to the same waiter, carrying the
            // deleted message's Id.
            Assert.Contains(Received(mine, $"\"Id\":{messageId},"), m => m.Contains($"\"Id\":{messageId},"));
            // BasicGet returns null on an empty queue: nothing was routed to waiter 9002 for
            // either the send or the delete.
            Assert.Null(channel.BasicGet(other, true));
        }
    }
}
