using System.Security;

namespace Zennenex.LegacyInventory.Model
{
    /// <summary>
    /// Codes mirror InventoryTransactionTypes: unmarked members count on from the one above, giving
    /// 1, 2, 5, 6, 7, with 3 absent.
    /// </summary>
    public enum AccountingArticleTypes
    {
        #region Available Definitions

        /// <summary>
        /// This base is 14, not the inventory base of 0.
        /// </summary>
        BaseAvailablity = 14,

        #endregion

        #region User Application Definitions - Limit is 100

        /// <summary>
        /// Purchase invoice
        /// </summary>
        PurchaseFacture = InventoryTransactionTypes.PurchaseFacture,

        /// <summary>
        /// Material assigned for exit
        /// </summary>
        ExitAssignment,

        /// <summary>
        /// Purchase return invoice
        /// </summary>
        ReturnPurchaseFacture = InventoryTransactionTypes.ReturnPurchaseFacture,

        /// <summary>
        /// Utilizable Issued Materials (Material give back to storekeeper)
        /// </summary>
        UtilizableExitAssignment,

        /// <summary>
        /// Expences and Cost Factshor
        /// </summary>
        CostFacture,

        #endregion
    }
}
