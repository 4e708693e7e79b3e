using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Zennenex.POS.Entity;
using Zennenex.POS.Model.Delivery.EntityModels;
using Zennenex.POS.Model.Sales.EntityModels;
using Zennenex.Utility;

namespace Zennenex.POS.BusinessLogic.Console.Saloon
{
    /// <summary>
    /// The saloon's tables: the token that guards saving a new order on a free table, and moving invoices.
    /// </summary>
    public static class Table
    {
        /// <summary>
        /// The table's current token; Guid.Empty when the table holds an order or was never given one.
        /// </summary>
        public static Guid GetTableToken(int tableId)
        {
            return Token(tableId, null);
        }

        /// <summary>
        /// Gives a free table a new token and returns it; Guid.Empty when the table holds an order.
        /// </summary>
        public static Guid ChangeTableToken(int tableId)
        {
            return Token(tableId, Guid.NewGuid());
        }

        /// <summary>
        /// Stores newToken (when given) on the table unless it holds an order (an open TableServiceHistory row), then reads the token.
        /// </summary>
        private static Guid Token(int tableId, Guid? newToken)
        {
            using (var connection = new SqlConnection(ConnectionUtility.ConnectionString))
            using (var command = new SqlCommand(@"
IF EXISTS (SELECT * FROM TableServiceHistory WHERE FactureOutputId = @tableId AND ExitTime IS NULL)
    SELECT NULL
ELSE
BEGIN
    IF @newToken IS NOT NULL UPDATE FACTURE_OUTPUT SET TableToken = @newToken WHERE FACTURE_OUTPUT_ID = @tableId
    SELECT TableToken FROM FACTURE_OUTPUT WHERE FACTURE_OUTPUT_ID = @tableId
END", connection))
            {
                command.Parameters.AddWithValue("@tableId", tableId);
                command.Parameters.AddWithValue("@newToken", (object)newToken ?? DBNull.Value);
                connection.Open();
                object token = command.ExecuteScalar();
                return token == null || token == DBNull.Value ? Guid.Empty : token is Guid guid ? guid : Guid.Parse(token.ToString());
            }
        }

        /// <summary>
        /// Moves the invoices to the table; the new table and the ones they left follow their state.
        /// </summary>
        public static void ChangeTableOfFacture(List<Facture> factures, int tableId, bool publishTableStatus)
        {
            foreach (Facture facture in factures)
            {
                int? oldTableId = facture.FactureOutputId;
                using (var connection = new SqlConnection(ConnectionUtility.ConnectionString))
                using (var command = new SqlCommand("UPDATE FACTURE SET FACTURE_OUTPUT_ID = @tableId WHERE FACTURE_ID = @factureId", connection))
                {
                    command.Parameters.AddWithValue("@tableId", tableId);
                    command.Parameters.AddWithValue("@factureId", facture.Id);
                    connection.Open();
                    command.ExecuteNonQuery();
                }
                facture.FactureOutputId = tableId;
                Driver driver = null;
                var tables = new List<FACTURE_OUTPUT> { Invoice.Invoice.FactureUpdateTableStatus(facture, ref driver, true) };
                if (oldTableId != null && oldTableId != tableId) tables.Add(Invoice.Invoice.UpdateTableState(oldTableId.Value));
                if (publishTableStatus) tables.ForEach(table => Invoice.Invoice.FacturePublishTableStatus(facture, table));
            }
        }
    }
}
