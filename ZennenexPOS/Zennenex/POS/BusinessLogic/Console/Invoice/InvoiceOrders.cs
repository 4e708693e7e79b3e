/*
 * Saves sale invoices. CreateNewInvoice inserts a bare FACTURE row to get an id, and
 * EditWithContainers first stores a history version. Both then go through SaveWithContainers,
 * which rewrites the header, replaces all lines and options, recomputes the stored price,
 * processes inventory and reads the result back. CalculateTotalPayment writes nothing, and
 * WareInventoryCanUpdateInvoice only runs the stock-check procedures.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using FacturePrices;
using Zennenex.POS.Model.Delivery.EntityModels;
using Zennenex.POS.Model.Sales.EntityModels;
using Zennenex.POS.SettingController.Business;
using Zennenex.Utility;

namespace Zennenex.POS.BusinessLogic.Console.Invoice
{
    public static partial class Invoice
    {
        /// <summary>
        /// Saves a new invoice with its rows and their options, stores its prices and stock, keeps its
        /// table busy and tells the consoles; sets the invoice's Id, Date, TotalPrice and RowRevision.
        /// </summary>
        public static void CreateNewInvoice(Facture facture)
        {
            // The new invoice number is the last invoice's number plus one, or 1 when the table is
            // empty. SCOPE_IDENTITY returns the new FACTURE_ID that every later step keys on.
            facture.Id = Convert.ToInt32(Scalar(@"INSERT INTO FACTURE (FactureNumber, FACTURE_TIMEDATE_DT, FACTURE_DELIVERED_DATETIME_DT, FACTURE_INOUT_KIND_IN)
SELECT ISNULL((SELECT TOP 1 FactureNumber FROM FACTURE ORDER BY FACTURE_ID DESC), 0) + 1, GETDATE(), GETDATE(), @kind
SELECT SCOPE_IDENTITY()", "@kind", 1));
            // As a new invoice it gets no LastEditDateTime, and its stock is processed whenever
            // the ware inventory is active.
            SaveWithContainers(facture, false, true);
            Driver driver = null;
            // Passing true lets delivery invoices take their table as well; the driver argument
            // stays null.
            FacturePublishTableStatus(facture, FactureUpdateTableStatus(facture, ref driver, true));
        }

        /// <summary>
        /// Saves an edited invoice over the original: keeps the original as a history version, replaces
        /// the header and the rows, stores the prices and (with isWareInventoryControlEnabled) the stock.
        /// Refused when the invoice changed since newFacture's row version was read.
        /// </summary>
        public static void EditWithContainers(Facture newFacture, Facture originalInvoice, int userId, bool isWareInventoryControlEnabled)
        {
            // The check runs before anything is written, so a stale edit leaves both the invoice
            // and its history untouched.
            if (CheckFactureConcurrency(newFacture))
                throw new Exception("محتوای این فاکتور تغییر کرده است، لطفا پس از انصراف دوباره تلاش نمایید");
            // The version is saved before SaveWithContainers overwrites the rows, so the history
            // holds the pre-edit state. Afterwards GetOrderEditStatus reports Edited.
            using (var connection = new SqlConnection(ConnectionUtility.ConnectionString))
            using (var command = new SqlCommand("SAVE_CURRENT_VERSION_OF_FACTURE", connection) { CommandType = CommandType.StoredProcedure })
            {
                command.Parameters.AddWithValue("@FACTURE_ID", newFacture.Id);
                command.Parameters.AddWithValue("@CURRENT_USER_ID", userId);
                connection.Open();
                command.ExecuteNonQuery();
            }
            SaveWithContainers(newFacture, true, isWareInventoryControlEnabled);
        }

        /// <summary>
        /// Sets TotalPrice as the stored procedures would compute it (FacturePricesControler in memory);
        /// without calculateServiceTax or calculateTax that part counts as 0.
        /// </summary>
        public static Facture CalculateTotalPayment(Facture facture, bool calculateServiceTax, bool calculateTax)
        {
            // Three in-memory tables stand in for the header, the lines and the line options,
            // using the FACTURE tables' column names.
            DataTable header = new DataTable(), lines = new DataTable(), options = new DataTable();
            foreach (var column in new[] { "FACTURE_ID", "FACTURE_SERVICE_TAX_IN", "FACTURE_DAMPING_IN", "FACTURE_DAMPING_PRICE_IN", "FACTURE_TAX_IN", "FACTURE_EXTRA_PAYMENT_IN", "FACTURE_DELIVERY_PAYMENT_IN" })
                header.Columns.Add(column, typeof(int));
            lines.Columns.Add("FACTURE_ID", typeof(int));
            lines.Columns.Add("FACTURE_CONTAINER_ID", typeof(int));
            lines.Columns.Add("FACTURE_CONTAINER_WARE_QUANTITY_VC", typeof(string));
            lines.Columns.Add("FACTURE_CONTAINER_WARE_PRICE_IN", typeof(int));
            options.Columns.Add("FACTURE_CONTAINER_ID", typeof(int));
            options.Columns.Add("DESCRIPTION_PRICE_IN", typeof(int));
            // Percentages are truncated to int, so a tax of 9.5 becomes 9. A tax that is switched
            // off is passed as 0.
            var row = header.Rows.Add(0, calculateServiceTax ? (int)(facture.ServiceTaxPercent ?? 0) : 0, facture.DiscountPercent ?? 0, facture.DiscountPrice ?? 0,
                calculateTax ? (int)(facture.TaxPercent ?? 0) : 0, facture.ExtraPaymentPrice ?? 0, facture.DeliveryPaymentPrice ?? 0);
            for (int i = 0; i < facture.FactureContainers.Count; i++)
            {
                var container = facture.FactureContainers[i];
                // The list index serves as the container id that links each option to its line.
                // Quantities are passed as positive text, so -2 becomes "2".
                lines.Rows.Add(0, i, Math.Abs(container.Quantity ?? 0).ToString(), container.UnitPrice ?? 0);
                foreach (var description in container.FactureContainerDescriptions)
                    options.Rows.Add(i, description.Description?.Price ?? 0);
            }
            facture.TotalPrice = FacturePricesControler.GetFacturePrices(row, lines.Select(), options.Select()).FactureTotalPrice;
            return facture;
        }

        /// <summary>
        /// With the ware inventory active, checks the stock of the invoice's wares (counting what an
        /// edited invoice already took): when some run short, the invoice is refused if finished wares
        /// can't be sold (CanSaleFinishedWaresInPPCWCF 'no'), else hasLowInventoryWare asks to confirm;
        /// message lists them.
        /// </summary>
        public static bool WareInventoryCanUpdateInvoice(Facture facture, out string message, out bool hasLowInventoryWare)
        {
            message = "";
            hasLowInventoryWare = false;
            // With the ware inventory inactive, every invoice passes and no procedure runs.
            if (!Services.CurrentSettings.IsWareInventoryActive) return true;
            using (var connection = new SqlConnection(ConnectionUtility.ConnectionString))
            {
                connection.Open();
                // Lines are checked per ware, with their absolute quantities summed: two lines of
                // one ware with -2 and 3 are checked as 5.
                foreach (var ware in facture.FactureContainers.GroupBy(c => c.WareId.Value))
                {
                    // A saved invoice (Id above 0) uses the update procedure with its id, so the
                    // stock it already took is counted. A new invoice uses the insert procedure.
                    var command = new SqlCommand(facture.Id > 0 ? "WARE_INVENTORY_CAN_UPDATE_FACTURE_CONTAINER" : "WARE_INVENTORY_CAN_INSERT_FACTURE_CONTAINER", connection) { CommandType = CommandType.StoredProcedure };
                    if (facture.Id > 0) command.Parameters.AddWithValue("@FACTURE_ID", facture.Id);
                    command.Parameters.AddWithValue("@WARE_ID", ware.Key);
                    command.Parameters.AddWithValue("@QUANTITY_FL", ware.Sum(c => Math.Abs(c.Quantity ?? 0)));
                    using (var reader = command.ExecuteReader())
                    {
                        // A first column of 0 marks a short ware. Its message line is built from
                        // the third column, a fixed label and the second column.
                        if (reader.Read() && Convert.ToInt32(reader[0]) == 0)
                            message += string.Format("{0} - موجودی: {1}", reader[2], reader[1]) + Environment.NewLine;
                    }
                }
            }
            if (message == "") return true;
            // Both results follow the setting. True means the caller should ask for confirmation;
            // false refuses the invoice and leaves hasLowInventoryWare false.
            hasLowInventoryWare = Services.CurrentSettings.CanSaleFinishedWaresInPPCWCF;
            return hasLowInventoryWare;
        }

        /// <summary>
        /// Writes the header and replaces the rows (quantities stored negative, as sales are) of a saved
        /// invoice, then its prices and (with controlInventory) stock, and reads back its date, total and row version.
        /// </summary>
        private static void SaveWithContainers(Facture facture, bool isEdited, bool controlInventory)
        {
            // A null member is stored as member 1, flags default to false, counters default to 0,
            // and the tax percentages are truncated to int. Any other null becomes NULL below.
            var values = new (string Column, object Value)[]
            {
                ("USERS_ID", facture.UserId), ("MEMBER_ID", facture.MemberId ?? 1), ("FACTURE_OUTPUT_ID", facture.FactureOutputId),
                ("FACTURE_DESCRIPTION_VC", facture.Descriptions), ("Facture_kitchenDescription_VC", facture.KitchenDescription),
                ("SOURCE_TYPE_ID", facture.SourceTypeId), ("DISCOUNT_SOURCE_TYPE_ID", facture.DiscountSourceTypeId), ("FACTURE_SERVICE_KIND_IN", (int)facture.ServiceKind),
                ("GuestCount", facture.GuestCount), ("FINANCIAL_YEAR_ID", facture.FinancialYearId), ("FACTURE_OUTPUT_DELIVEREDBY_ID", facture.GarconId),
                ("FACTURE_SERVICE_TAX_IN", (int?)facture.ServiceTaxPercent), ("FACTURE_TAX_IN", (int?)facture.TaxPercent),
                ("FACTURE_DAMPING_IN", facture.DiscountPercent), ("FACTURE_DAMPING_PRICE_IN", facture.DiscountPrice),
                ("FACTURE_EXTRA_PAYMENT_IN", facture.ExtraPaymentPrice), ("FACTURE_DELIVERY_PAYMENT_IN", facture.DeliveryPaymentPrice),
                ("FACTURE_WARE_DEFAULT_DISCOUNT_PRICE_IN", facture.WareDefaultDiscountTotalPrice), ("FACTURE_BANK_POS_PRICE_IN", facture.PaidOffByBankPosPrice),
                ("FACTURE_COMPANY_CARD_PRICE_IN", facture.PaidOffByCompanyCardPrice), ("FACTURE_EARNEST_MONEY_IN", facture.EarnestMoneyPrice),
                ("FACTURE_DRIVER_SHARE_PRICE_IN", facture.DriverSharePrice), ("FACTURE_TIP_IN", facture.Tip),
                ("FACTURE_PAYOFF_BL", facture.IsPaidOff ?? false), ("FACTURE_ACCOUNTING_KIND_IN", facture.IsDeleted == true ? 1 : 0),
                ("FACTURE_DEBIT_BL", facture.IsDebit ?? false), ("FACTURE_DELIVERED_BL", facture.IsDelivered ?? false),
                ("FACTURE_ACCOUNTING_SAVED_BL", facture.IsSavedForAccounting ?? false), ("FACTURE_HAS_DISCOUNT_GROUP_BL", facture.HasDiscountGroup ?? false),
                ("FACTURE_ORDER_PRINT_NO_IN", facture.OrderPrintCount ?? 0), ("FACTURE_LAST_PRINT_NO_IN", facture.FacturePrintCount ?? 0), ("FACTURE_Total_PRINT_NO_IN", facture.TotalPrint ?? 0)
            };
            using (var connection = new SqlConnection(ConnectionUtility.ConnectionString))
            {
                connection.Open();
                // The header update and the deletion of the old lines run in one batch. Options
                // are deleted first because they are found through their lines.
                var header = new SqlCommand("UPDATE FACTURE SET " + string.Join(", ", values.Select(v => v.Column + " = @" + v.Column))
                    + (isEdited ? ", LastEditDateTime = GETDATE()" : "") + @" WHERE FACTURE_ID = @id
DELETE FROM FACTURE_CONTAINER_DESCRIPTION WHERE FACTURE_CONTAINER_ID IN (SELECT FACTURE_CONTAINER_ID FROM FACTURE_CONTAINER WHERE FACTURE_ID = @id)
DELETE FROM FACTURE_CONTAINER WHERE FACTURE_ID = @id", connection);
                foreach (var v in values) header.Parameters.AddWithValue("@" + v.Column, v.Value ?? DBNull.Value);
                header.Parameters.AddWithValue("@id", facture.Id);
                header.ExecuteNonQuery();
                for (int i = 0; i < facture.FactureContainers.Count; i++)
                {
                    var container = facture.FactureContainers[i];
                    var line = new SqlCommand(@"INSERT INTO FACTURE_CONTAINER (FACTURE_ID, FACTURE_CONTAINER_ROW, WARE_ID, MENU_ID, FACTURE_CONTAINER_WARE_QUANTITY_VC,
    FACTURE_CONTAINER_WARE_PRICE_IN, FACTURE_CONTAINER_DESCRIPTION_VC, FACTURE_CONTAINER_DESCRIPTION_PRICE_IN)
VALUES (@id, @row, @wareId, @menuId, @quantity, @price, @description, 0)
SELECT SCOPE_IDENTITY()", connection);
                    line.Parameters.AddWithValue("@id", facture.Id);
                    // Rows are renumbered 1, 2, 3 in list order, whatever RowNumber the lines
                    // carried.
                    line.Parameters.AddWithValue("@row", i + 1);
                    line.Parameters.AddWithValue("@wareId", container.WareId);
                    line.Parameters.AddWithValue("@menuId", (object)container.MenuId ?? DBNull.Value);
                    // Sale quantities are stored negative whatever sign they arrive with, so 2 and
                    // -2 both become -2.
                    line.Parameters.AddWithValue("@quantity", -Math.Abs(container.Quantity ?? 0));
                    line.Parameters.AddWithValue("@price", container.UnitPrice ?? 0);
                    line.Parameters.AddWithValue("@description", string.IsNullOrEmpty(container.Descriptions) ? (object)DBNull.Value : container.Descriptions);
                    // The new line id is needed before that line's options can be inserted under
                    // it.
                    container.Id = Convert.ToInt32(line.ExecuteScalar());
                    container.FactureId = facture.Id;
                    container.RowNumber = i + 1;
                    foreach (var description in container.FactureContainerDescriptions)
                    {
                        var option = new SqlCommand("INSERT_FACTURE_CONTAINER_DESCRIPTION", connection) { CommandType = CommandType.StoredProcedure };
                        option.Parameters.AddWithValue("@FACTURE_CONTAINER_ID", container.Id);
                        option.Parameters.AddWithValue("@DESCRIPTION_ID", description.DescriptionId);
                        option.ExecuteNonQuery();
                    }
                }
            }
            // The price step is given only the invoice id, so it runs after every line and option
            // is stored.
            FacturePricesControler.SetFacturePrice(facture.Id);
            // Stock is processed only when both the global setting and controlInventory are on.
            // isEdited chooses between the insert and update procedures.
            if (Services.CurrentSettings.IsWareInventoryActive && controlInventory)
                Execute(isEdited ? "WARE_INVENTORY_PROCESS_FACTURE_UPDATE" : "WARE_INVENTORY_PROCESS_FACTURE_INSERT", facture.Id);
            // Reading back copies the server-set date, the computed total and the new row version
            // into the caller's object, so a following edit passes CheckFactureConcurrency.
            var saved = LoadFacture(facture.Id);
            facture.Date = saved.Date;
            facture.TotalPrice = saved.TotalPrice;
            facture.RowRevision = saved.RowRevision;
        }
    }
}
