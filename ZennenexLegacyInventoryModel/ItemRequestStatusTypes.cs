/*
 * Lists the states of an item request, numbered upward from zero, so a default-initialized value
 * is Draft.
 */
using System.Security;

namespace Zennenex.LegacyInventory.Model
{
    public enum ItemRequestStatusTypes
    {
        Draft = 0,
        ReadyToSend,
        SentWaitingForResult,
        WaitingForProcess,
        ProcessedWaitingForFinalAccept,
        AcceptedAtCentralOfficeWaitingForFactoryProcess,
        WaitingForDelivery,
        Delivered,
        /// <summary>
        /// Takes 8 by implicit increment, after Delivered at 7.
        /// </summary>
        AcceptedAtFactoryReadyToSend
    }
}
