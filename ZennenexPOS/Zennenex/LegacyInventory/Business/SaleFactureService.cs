/*
 * Keeps the legacy inventory in step with a sale invoice. AddInventoryTransactions derives stock
 * rows from the invoice lines and RemoveInventoryTransactions deletes them. Both go through
 * Execute, which binds the SaleFacture transaction type and the invoice id.
 */
using System.Data.SqlClient;
using Zennenex.LegacyInventory.Business.Shared;
using Zennenex.LegacyInventory.Model;
using Zennenex.Utility;

namespace Zennenex.LegacyInventory.Business
{
    /// <summary>
    /// A sale takes its wares' items (WARE_FORMULA of the line's menu) out of their inventories as
    /// LegacyInventoryTransaction rows of type SaleFacture (quantities negative, as the lines').
    /// </summary>
    public class SaleFactureService : ISaleFactureService
    {
        public void AddInventoryTransactions(int factureId)
        {
            // Lines join the formula on both ware and menu, so a line without a formula row adds
            // nothing. Quantities are summed per inventory and item: lines of -2 and -1 with a
            // formula quantity of 0.5 give one row of -1.5, and a NULL line quantity counts as 0.
            // Calling this twice inserts the rows twice.
            Execute(@"INSERT INTO LegacyInventoryTransaction (InventoryId, ItemId, [Date], Quantity, UnitPrice, TransactionType, ForeignId)
SELECT wf.SOURCE_INVENTORY_ID, wf.ITEM_ID, f.FACTURE_TIMEDATE_DT, SUM(ISNULL(fc.FACTURE_CONTAINER_WARE_QUANTITY_VC, 0) * wf.ITEM_SECONDARY_QUANTITY_FL), 0, @type, @factureId
FROM FACTURE f
INNER JOIN FACTURE_CONTAINER fc ON fc.FACTURE_ID = f.FACTURE_ID
INNER JOIN WARE_FORMULA wf ON wf.WARE_ID = fc.WARE_ID AND wf.MENU_ID = fc.MENU_ID
WHERE f.FACTURE_ID = @factureId
GROUP BY wf.SOURCE_INVENTORY_ID, wf.ITEM_ID, f.FACTURE_TIMEDATE_DT", factureId);
        }

        public void RemoveInventoryTransactions(int factureId)
        {
            Execute("DELETE FROM LegacyInventoryTransaction WHERE TransactionType = @type AND ForeignId = @factureId", factureId);
        }

        private static void Execute(string sql, int factureId)
        {
            using (var connection = new SqlConnection(ConnectionUtility.ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.AddWithValue("@type", (int)InventoryTransactionTypes.SaleFacture);
                command.Parameters.AddWithValue("@factureId", factureId);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }
    }
}
