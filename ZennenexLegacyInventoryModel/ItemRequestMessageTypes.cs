/*
 * Names the message kinds an item request can carry, numbered from one.
 */
using System.Security;

namespace Zennenex.LegacyInventory.Model
{
    public enum ItemRequestMessageTypes
    {
        SendRequest = 1,
        SetAsDelivered,
        SetAsWaitingForDelivery
    }
}
