using System.Security;

namespace Zennenex.LegacyInventory.Model
{
    /// <summary>
    /// Values run 0, 1, 2, 3, 5, 6, 7, leaving 4 unused. AccountingArticleTypes reads 1 and 5 from
    /// here and counts on, so renumbering here shifts it too.
    /// </summary>
    public enum InventoryTransactionTypes
    {
        #region Available Definitions

        BaseAvailablity = 0,

        #endregion

        #region User Application Definitions - Limit is 100

        /// <summary>
        /// Purchase invoice
        /// </summary>
        PurchaseFacture = 1,

        /// <summary>
        /// Material assigned for exit
        /// </summary>
        ExitAssignment,

        /// <summary>
        /// Sales invoice
        /// </summary>
        SaleFacture,

        /// <summary>
        /// Purchase return invoice
        /// </summary>
        ReturnPurchaseFacture = 5,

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
