/*
 * Answers whether a user holds a permission by counting the grant rows for that user's group,
 * opening a new connection for each check.
 */
using System;
using System.Data.SqlClient;
using Zennenex.Utility;

namespace Zennenex.POS.NewBusiness.PermissionBusiness
{
    /// <summary>
    /// A user has a permission when his user group is granted it in PERMISSION_OF_USER_GROUP.
    /// </summary>
    public class PermissionService : IPermissionService
    {
        public bool HasThisPermission(int userId, int permissionId)
        {
            const string query = @"SELECT COUNT(*) FROM USERS u
                INNER JOIN PERMISSION_OF_USER_GROUP pg ON pg.USER_GROUP_ID = u.USER_GROUP_ID
                WHERE u.USERS_ID = @userId AND pg.PERMISSION_ID = @permissionId";
            using (var connection = new SqlConnection(ConnectionUtility.ConnectionString))
            using (var command = new SqlCommand(query, connection))
            {
                command.Parameters.AddWithValue("@userId", userId);
                command.Parameters.AddWithValue("@permissionId", permissionId);
                connection.Open();
                // COUNT(*) without GROUP BY always returns one row, so ExecuteScalar yields a
                // number; an unknown user or an ungranted permission counts 0 and gives false,
                // while duplicate grant rows only raise the count.
                return Convert.ToInt32(command.ExecuteScalar()) > 0;
            }
        }
    }
}
