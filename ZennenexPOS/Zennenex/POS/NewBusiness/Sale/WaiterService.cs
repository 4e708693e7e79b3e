/*
 * Finds the user account behind a waiter by reading GARCON.USERS_ID for the given GARCON_ID.
 */
using System;
using System.Data.SqlClient;
using Zennenex.POS.Model.Sales.EntityModels;
using Zennenex.POS.NewBusiness.Security;
using Zennenex.POS.Sales.Business.Shared;
using Zennenex.Utility;

namespace Zennenex.POS.NewBusiness.Sale
{
    public class WaiterService : IWaiterService
    {
        /// <summary>
        /// The waiter (a GARCON row) with its user account, or null.
        /// </summary>
        public Waiter GetWaiterById(Session session, int id)
        {
            using (var connection = new SqlConnection(ConnectionUtility.ConnectionString))
            using (var command = new SqlCommand("SELECT USERS_ID FROM GARCON WHERE GARCON_ID = @id", connection))
            {
                command.Parameters.AddWithValue("@id", id);
                connection.Open();
                // ExecuteScalar returns null when no GARCON row has this id, which gives a null
                // waiter; otherwise only UserId is filled.
                object userId = command.ExecuteScalar();
                return userId == null ? null : new Waiter { UserId = Convert.ToInt32(userId) };
            }
        }
    }
}
