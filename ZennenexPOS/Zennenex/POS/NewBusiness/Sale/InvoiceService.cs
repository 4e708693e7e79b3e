/*
 * Loads three FACTURE columns for one invoice (its id, user and delivered-by id) directly from SQL
 * Server and leaves every other property at its default.
 */
using System;
using System.Data.SqlClient;
using Zennenex.POS.Entity;
using Zennenex.POS.NewBusiness.Security;
using Zennenex.POS.Sales.Business.Shared;
using Zennenex.Utility;

namespace Zennenex.POS.NewBusiness.Sale
{
    public class InvoiceService : IInvoiceService
    {
        /// <summary>
        /// Reads the invoice's own columns; include (related rows) is not needed by any caller.
        /// </summary>
        public FACTURE GetInvoiceById(Session session, int id, string[] include)
        {
            using (var connection = new SqlConnection(ConnectionUtility.ConnectionString))
            using (var command = new SqlCommand("SELECT FACTURE_ID, USERS_ID, FACTURE_OUTPUT_DELIVEREDBY_ID FROM FACTURE WHERE FACTURE_ID = @id", connection))
            {
                command.Parameters.AddWithValue("@id", id);
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    // When no row has this id the method returns null rather than throwing.
                    if (!reader.Read()) return null;
                    // A NULL user id maps to 0, while a NULL delivered-by id stays null; a row (7,
                    // NULL, 3) gives FACTURE_ID 7, USERS_ID 0 and delivered-by 3.
                    return new FACTURE
                    {
                        FACTURE_ID = Convert.ToInt32(reader[0]),
                        USERS_ID = reader[1] == DBNull.Value ? 0 : Convert.ToInt32(reader[1]),
                        FACTURE_OUTPUT_DELIVEREDBY_ID = reader[2] == DBNull.Value ? (int?)null : Convert.ToInt32(reader[2])
                    };
                }
            }
        }
    }
}
