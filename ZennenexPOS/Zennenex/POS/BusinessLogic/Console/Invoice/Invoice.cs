/*
 * Reads and writes sale invoices directly through SqlClient on the configured connection string.
 * LoadFacture builds a full Facture from one query with three result sets; GetFactures and
 * GetInvoiceOnTable return its results, and the save path in InvoiceOrders reads back through it.
 * Scalar and Execute are the shared helpers, each opening its own connection per call. Table
 * occupancy is kept in TableServiceHistory: FactureUpdateTableStatus opens or closes an invoice's
 * rows there, UpdateTableState derives the table's busy flag from them, and
 * FacturePublishTableStatus broadcasts the result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Zennenex.POS.BusinessLogic.Console.Order;
using Zennenex.POS.Entity;
using Zennenex.POS.Model.Delivery.EntityModels;
using Zennenex.POS.Model.Sales.EntityModels;
using Zennenex.POS.Model.Sales.Enums;
using Zennenex.Utility;

namespace Zennenex.POS.BusinessLogic.Console.Invoice
{
    /// <summary>
    /// Sale invoices: reading, saving and their effect on the tables.
    /// </summary>
    public static partial class Invoice
    {
        /// <summary>
        /// The invoices that match every given filter, newest first, page index of size take.
        /// memberId and memberCode both name the member by its MEMBER_ID (the id the handhelds hold).
        /// </summary>
        public static List<Facture> GetFactures(DateTime? fromDate, DateTime? toDate, int? code, int? memberId, bool? isPaidOff,
            bool? isDeleted, int? providerId, int? garconId, bool? isDebit, string description, int index, int take,
            bool? isDirectPaid, int? memberCode, int? factureId, int? orderId, string memberNameCode, bool isTipExists,
            int? userId, int? sourceType)
        {
            // These four filters are rejected when set, so callers must pass null for them.
            if (providerId != null || isDirectPaid != null || orderId != null || memberNameCode != null)
            {
                throw new NotSupportedException("providerId, isDirectPaid, orderId and memberNameCode are not supported filters");
            }
            // The always-true first condition lets every filter be joined with AND. It also makes
            // the first parameter name @p1.
            var where = new List<string> { "1 = 1" };
            var command = new SqlCommand();
            // A null value skips the filter. Otherwise the condition is added with {0} replaced by
            // a fresh parameter name.
            void Filter(object value, string condition)
            {
                if (value == null) return;
                // The name comes from the condition count before the add, so each name is unique:
                // the first filter used becomes @p1 and the next @p2.
                string name = "@p" + where.Count;
                where.Add(string.Format(condition, name));
                command.Parameters.AddWithValue(name, value);
            }
            Filter(fromDate, "FACTURE_TIMEDATE_DT >= {0}");
            Filter(toDate, "FACTURE_TIMEDATE_DT <= {0}");
            Filter(code, "FactureNumber = {0}");
            Filter(memberId, "MEMBER_ID = {0}");
            // memberCode filters the same column as memberId, so giving both with different values
            // matches no invoice.
            Filter(memberCode, "MEMBER_ID = {0}");
            Filter(isPaidOff, "ISNULL(FACTURE_PAYOFF_BL, 0) = {0}");
            // Any nonzero accounting kind counts as deleted, the same rule LoadFacture uses for
            // IsDeleted.
            Filter(isDeleted, "CASE WHEN ISNULL(FACTURE_ACCOUNTING_KIND_IN, 0) = 0 THEN 0 ELSE 1 END = {0}");
            Filter(garconId, "FACTURE_OUTPUT_DELIVEREDBY_ID = {0}");
            Filter(isDebit, "ISNULL(FACTURE_DEBIT_BL, 0) = {0}");
            // This is a contains-match, and a % or _ inside the value still acts as a LIKE
            // wildcard.
            Filter(description, "FACTURE_DESCRIPTION_VC LIKE '%' + {0} + '%'");
            Filter(factureId, "FACTURE_ID = {0}");
            Filter(userId, "USERS_ID = {0}");
            Filter(sourceType, "SOURCE_TYPE_ID = {0}");
            // True keeps only invoices with a tip above zero. False adds no condition; it does not
            // require the tip to be zero.
            if (isTipExists) where.Add("ISNULL(FACTURE_TIP_IN, 0) > 0");
            command.CommandText = "SELECT FACTURE_ID FROM FACTURE WHERE " + string.Join(" AND ", where) + " ORDER BY FACTURE_ID DESC";
            var ids = new List<int>();
            using (var connection = new SqlConnection(ConnectionUtility.ConnectionString))
            {
                connection.Open();
                command.Connection = connection;
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read()) ids.Add(Convert.ToInt32(reader[0]));
                }
            }
            // Paging runs in memory over every matching id. For example, index 2 with take 20
            // skips 40 ids and loads the next 20, each with its own LoadFacture query. Take 0
            // returns an empty list.
            return ids.Skip(index * take).Take(take).Select(LoadFacture).ToList();
        }

        /// <summary>
        /// The open invoice (not paid off, not deleted) on a table, or null.
        /// </summary>
        public static Facture GetInvoiceOnTable(int tableId)
        {
            // When a table has several open invoices, the one with the highest id wins.
            object id = Scalar(@"SELECT TOP 1 FACTURE_ID FROM FACTURE
                WHERE FACTURE_OUTPUT_ID = @tableId AND ISNULL(FACTURE_PAYOFF_BL, 0) = 0 AND ISNULL(FACTURE_ACCOUNTING_KIND_IN, 0) = 0
                ORDER BY FACTURE_ID DESC", "@tableId", tableId);
            // ExecuteScalar gives null when no row matches and DBNull when the column is NULL;
            // both mean the table has no open invoice.
            return id == null || id == DBNull.Value ? null : LoadFacture(Convert.ToInt32(id));
        }

        /// <summary>
        /// True when the invoice was changed since the caller read it (its row version differs);
        /// a caller without a row version is not checked.
        /// </summary>
        public static bool CheckFactureConcurrency(Facture facture)
        {
            // A caller with no row version gets false (not changed), so such invoices are saved
            // without the check.
            if (facture.RowRevision == null) return false;
            var stored = Scalar("SELECT RowRevision FROM FACTURE WHERE FACTURE_ID = @id", "@id", facture.Id) as byte[];
            // A missing row also counts as changed. Otherwise the stored version is compared with
            // the caller's byte by byte.
            return stored == null || !stored.SequenceEqual(facture.RowRevision);
        }

        /// <summary>
        /// The database server's clock.
        /// </summary>
        public static DateTime GetServerDate()
        {
            return Convert.ToDateTime(Scalar("SELECT GETDATE()", null, null));
        }

        /// <summary>
        /// Keeps the invoice's table busy while the invoice is open (a TableServiceHistory row without
        /// ExitTime) and frees it once paid off or deleted, closing its rows on other tables, then
        /// stores the table's state. A delivery invoice's table changes only with changeDeliveryTableStatus.
        /// </summary>
        public static FACTURE_OUTPUT FactureUpdateTableStatus(Facture facture, ref Driver driver, bool changeDeliveryTableStatus)
        {
            // An invoice with no table is skipped with nothing written and null returned. So is a
            // non-InSaloon invoice when changeDeliveryTableStatus is false.
            if (facture.FactureOutputId == null || (facture.ServiceKind != ServiceType.InSaloon && !changeDeliveryTableStatus)) return null;
            using (var connection = new SqlConnection(ConnectionUtility.ConnectionString))
            using (var command = new SqlCommand(@"
UPDATE TableServiceHistory SET ExitTime = GETDATE() WHERE FactureId = @factureId AND ExitTime IS NULL AND (@isOpen = 0 OR FactureOutputId <> @tableId)
IF @isOpen = 1 AND NOT EXISTS (SELECT * FROM TableServiceHistory WHERE FactureId = @factureId AND FactureOutputId = @tableId AND ExitTime IS NULL)
    INSERT INTO TableServiceHistory (FactureOutputId, FactureId, EnterTime) VALUES (@tableId, @factureId, GETDATE())", connection))
            {
                command.Parameters.AddWithValue("@factureId", facture.Id);
                command.Parameters.AddWithValue("@tableId", facture.FactureOutputId.Value);
                // An invoice is open unless IsPaidOff or IsDeleted is true, and null counts as
                // false. For an open invoice, the batch closes its rows on other tables and adds a
                // row on this table if none is open: moving from table 3 to table 5 closes the row
                // on 3 and opens one on 5. For a closed invoice, every open row of the invoice
                // gets an ExitTime.
                command.Parameters.AddWithValue("@isOpen", facture.IsPaidOff != true && facture.IsDeleted != true ? 1 : 0);
                connection.Open();
                command.ExecuteNonQuery();
            }
            // Only the state of the invoice's current table is stored and returned.
            return UpdateTableState(facture.FactureOutputId.Value);
        }

        /// <summary>
        /// Stores a table's state (1 busy, 0 free) from its open TableServiceHistory rows; null for an unknown table.
        /// </summary>
        internal static FACTURE_OUTPUT UpdateTableState(int tableId)
        {
            // The UPDATE returns no result set, so ExecuteScalar reads the SELECT's value. An
            // unknown table yields no row, and the state is null.
            object state = Scalar(@"UPDATE FACTURE_OUTPUT SET FactureOutputState = CASE WHEN EXISTS (SELECT * FROM TableServiceHistory
    WHERE FactureOutputId = @tableId AND ExitTime IS NULL) THEN 1 ELSE 0 END WHERE FACTURE_OUTPUT_ID = @tableId
SELECT FactureOutputState FROM FACTURE_OUTPUT WHERE FACTURE_OUTPUT_ID = @tableId", "@tableId", tableId);
            return state == null ? null : new FACTURE_OUTPUT { FACTURE_OUTPUT_ID = tableId, FactureOutputState = Convert.ToInt32(state) };
        }

        /// <summary>
        /// Tells the other consoles the table's state on the broker's table-status exchange.
        /// </summary>
        public static void FacturePublishTableStatus(Facture facture, FACTURE_OUTPUT table)
        {
            // A null table, which FactureUpdateTableStatus returns when it skips the invoice,
            // publishes nothing.
            if (table != null) Zennenex.RabbitMQ.Sender.Configuration.Publish(Zennenex.RabbitMQ.Sender.Configuration.TableStatusExchangeName, table);
        }

        /// <summary>
        /// Edited once the invoice has a saved earlier version (FACTURE_HISTORY), New otherwise.
        /// </summary>
        public static OrderEditStatus GetOrderEditStatus(int factureId)
        {
            // One history row, such as SAVE_CURRENT_VERSION_OF_FACTURE writes before an edit, is
            // enough to report Edited.
            return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM FACTURE_HISTORY WHERE FACTURE_ID = @id", "@id", factureId)) > 0 ? OrderEditStatus.Edited : OrderEditStatus.New;
        }

        /// <summary>
        /// Hands saved invoices to the kitchen monitor.
        /// </summary>
        public static class KitchenMonitor
        {
            public static void SaveKitchenMonitorData(int factureId)
            {
                Execute("KITCHEN_MONITOR_FACTURE_INSERTED", factureId);
            }

            public static void UpdateKitchenMonitorData(int factureId)
            {
                Execute("KITCHEN_MONITOR_FACTURE_UPDATED", factureId);
            }
        }

        private static void Execute(string procedure, int factureId)
        {
            using (var connection = new SqlConnection(ConnectionUtility.ConnectionString))
            using (var command = new SqlCommand(procedure, connection) { CommandType = CommandType.StoredProcedure })
            {
                command.Parameters.AddWithValue("@FACTURE_ID", factureId);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs one command on a fresh connection and returns the first column of the first row, or
        /// null when there is no row. A null parameter name adds no parameter.
        /// </summary>
        internal static object Scalar(string sql, string parameter, object value)
        {
            using (var connection = new SqlConnection(ConnectionUtility.ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                if (parameter != null) command.Parameters.AddWithValue(parameter, value);
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// One invoice with its member, rows, wares and row descriptions.
        /// </summary>
        internal static Facture LoadFacture(int id)
        {
            // The three SELECTs come back as three result sets in this order: the header with the
            // member name, the lines by row number, then every line's options. The two NextResult
            // calls below depend on that order.
            const string sql = @"
SELECT f.*, m.MEMBER_NAME_VC FROM FACTURE f LEFT JOIN MEMBER m ON m.MEMBER_ID = f.MEMBER_ID WHERE f.FACTURE_ID = @id
SELECT fc.*, w.WARE_NAME_VC FROM FACTURE_CONTAINER fc LEFT JOIN WARE w ON w.WARE_ID = fc.WARE_ID
    WHERE fc.FACTURE_ID = @id ORDER BY fc.FACTURE_CONTAINER_ROW
SELECT fcd.FACTURE_CONTAINER_DESCRIPTION_ID, fcd.FACTURE_CONTAINER_ID, fcd.DESCRIPTION_ID, d.DESCRIPTION_VC, d.DESCRIPTION_PRICE_IN
    FROM FACTURE_CONTAINER_DESCRIPTION fcd INNER JOIN FACTURE_CONTAINER fc ON fc.FACTURE_CONTAINER_ID = fcd.FACTURE_CONTAINER_ID
    LEFT JOIN [DESCRIPTION] d ON d.DESCRIPTION_ID = fcd.DESCRIPTION_ID WHERE fc.FACTURE_ID = @id";
            using (var connection = new SqlConnection(ConnectionUtility.ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.AddWithValue("@id", id);
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    // An unknown id returns null before the other result sets are read.
                    if (!reader.Read()) return null;
                    var facture = new Facture
                    {
                        Id = id,
                        Date = Get<DateTime>(reader, "FACTURE_TIMEDATE_DT"),
                        UserId = Get<int>(reader, "USERS_ID"),
                        GarconId = Get<int>(reader, "FACTURE_OUTPUT_DELIVEREDBY_ID"),
                        MemberId = Get<int>(reader, "MEMBER_ID"),
                        FactureOutputId = Get<int>(reader, "FACTURE_OUTPUT_ID"),
                        ServiceKind = (ServiceType)(Get<int>(reader, "FACTURE_SERVICE_KIND_IN") ?? 0),
                        SourceTypeId = Get<int>(reader, "SOURCE_TYPE_ID"),
                        DiscountSourceTypeId = Get<int>(reader, "DISCOUNT_SOURCE_TYPE_ID"),
                        FinancialYearId = Get<int>(reader, "FINANCIAL_YEAR_ID"),
                        Descriptions = reader["FACTURE_DESCRIPTION_VC"] as string,
                        KitchenDescription = reader["Facture_kitchenDescription_VC"] as string,
                        GuestCount = Get<int>(reader, "GuestCount"),
                        TotalPrice = Get<int>(reader, "FACTURE_TOTAL_PRICE_IN"),
                        DiscountPercent = Get<int>(reader, "FACTURE_DAMPING_IN"),
                        DiscountPrice = Get<int>(reader, "FACTURE_DAMPING_PRICE_IN"),
                        ExtraPaymentPrice = Get<int>(reader, "FACTURE_EXTRA_PAYMENT_IN"),
                        WareDefaultDiscountTotalPrice = Get<int>(reader, "FACTURE_WARE_DEFAULT_DISCOUNT_PRICE_IN"),
                        PaidOffByBankPosPrice = Get<int>(reader, "FACTURE_BANK_POS_PRICE_IN"),
                        PaidOffByCompanyCardPrice = Get<int>(reader, "FACTURE_COMPANY_CARD_PRICE_IN"),
                        EarnestMoneyPrice = Get<int>(reader, "FACTURE_EARNEST_MONEY_IN"),
                        DeliveryPaymentPrice = Get<int>(reader, "FACTURE_DELIVERY_PAYMENT_IN"),
                        DriverSharePrice = Get<int>(reader, "FACTURE_DRIVER_SHARE_PRICE_IN"),
                        Tip = Get<int>(reader, "FACTURE_TIP_IN"),
                        TaxPercent = Get<double>(reader, "FACTURE_TAX_IN"),
                        ServiceTaxPercent = Get<double>(reader, "FACTURE_SERVICE_TAX_IN"),
                        IsPaidOff = Get<bool>(reader, "FACTURE_PAYOFF_BL"),
                        IsDeleted = (Get<int>(reader, "FACTURE_ACCOUNTING_KIND_IN") ?? 0) != 0,
                        IsDebit = Get<bool>(reader, "FACTURE_DEBIT_BL"),
                        IsDelivered = Get<bool>(reader, "FACTURE_DELIVERED_BL"),
                        IsSavedForAccounting = Get<bool>(reader, "FACTURE_ACCOUNTING_SAVED_BL"),
                        HasDiscountGroup = Get<bool>(reader, "FACTURE_HAS_DISCOUNT_GROUP_BL"),
                        OrderPrintCount = Get<int>(reader, "FACTURE_ORDER_PRINT_NO_IN"),
                        FacturePrintCount = Get<int>(reader, "FACTURE_LAST_PRINT_NO_IN"),
                        TotalPrint = Get<int>(reader, "FACTURE_Total_PRINT_NO_IN"),
                        RowRevision = reader["RowRevision"] as byte[]
                    };
                    // The member name comes from a LEFT JOIN, so it is null when no MEMBER row
                    // matches the id.
                    if (facture.MemberId != null)
                    {
                        facture.Member = new Zennenex.POS.Model.Members.EntityModels.Member { Id = facture.MemberId.Value, Name = reader["MEMBER_NAME_VC"] as string };
                    }
                    reader.NextResult();
                    while (reader.Read())
                    {
                        facture.FactureContainers.Add(new FactureContainer
                        {
                            Id = Convert.ToInt32(reader["FACTURE_CONTAINER_ID"]),
                            FactureId = id,
                            RowNumber = Get<int>(reader, "FACTURE_CONTAINER_ROW"),
                            WareId = Get<int>(reader, "WARE_ID"),
                            Ware = new Ware { Id = Convert.ToInt32(reader["WARE_ID"]), Name = reader["WARE_NAME_VC"] as string },
                            MenuId = Get<int>(reader, "MENU_ID"),
                            Quantity = Get<double>(reader, "FACTURE_CONTAINER_WARE_QUANTITY_VC"),
                            UnitPrice = Get<int>(reader, "FACTURE_CONTAINER_WARE_PRICE_IN"),
                            Descriptions = reader["FACTURE_CONTAINER_DESCRIPTION_VC"] as string
                        });
                    }
                    reader.NextResult();
                    while (reader.Read())
                    {
                        int containerId = Convert.ToInt32(reader["FACTURE_CONTAINER_ID"]);
                        int descriptionId = Convert.ToInt32(reader["DESCRIPTION_ID"]);
                        // Each option finds its line by container id. The join limits options to
                        // lines of this invoice, and all of those lines were read above.
                        facture.FactureContainers.First(c => c.Id == containerId).FactureContainerDescriptions.Add(new FactureContainerDescription
                        {
                            Id = Convert.ToInt32(reader["FACTURE_CONTAINER_DESCRIPTION_ID"]),
                            FactureContainerId = containerId,
                            DescriptionId = descriptionId,
                            Description = new Description { Id = descriptionId, Name = reader["DESCRIPTION_VC"] as string, Price = Get<int>(reader, "DESCRIPTION_PRICE_IN") }
                        });
                    }
                    return facture;
                }
            }
        }

        /// <summary>
        /// Returns null for a database NULL and otherwise converts with Convert.ChangeType. For
        /// example, an int column holding 9 read as Get&lt;double&gt; gives 9.0.
        /// </summary>
        private static T? Get<T>(IDataRecord record, string column) where T : struct
        {
            object value = record[column];
            return value == DBNull.Value ? (T?)null : (T)Convert.ChangeType(value, typeof(T));
        }
    }
}
