namespace Zennenex.RabbitMQ.Sender
{
    /// <summary>
    /// The publishing side of the broker (issue 6: printing and broker).
    /// </summary>
    public class Configuration
    {
    }
}
