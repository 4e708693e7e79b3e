/*
 * Static data-access helpers that each create their own SqlConnection from
 * ConnectionUtility.ConnectionString, run one SQL batch and close the connection in a finally
 * block, so no connection or state is shared between calls and they can be called in any order.
 * Read methods fill typed datasets (users, tables and table kinds) or small DTOs (a facture's
 * print and payoff summary, waiter messages). Write methods bump print counters, move a facture to
 * another member and add or delete waiter messages. Settings are read as raw strings by one
 * private lookup and interpreted by two public wrappers that fall back to a caller-supplied
 * default. Database exceptions reach the caller, except in the connectivity probe, which turns
 * them into false.
 */
using PPCServerWCFService.BaseClasses;
using Zennenex.RabbitMQ.Sender.DTO;
using Zennenex.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace PPCServerWCFService
{
    /// <summary>
    /// Holds no fields; every member is static and self-contained.
    /// </summary>
    class PPCServerDatalayerCommon
    {

        /// <summary>
        /// Returns the users whose user group is granted one fixed permission id within one fixed
        /// permission category, loaded into the USERS table of a new DatasetUser. The joins are
        /// inner, so a user with no matching group-permission row is left out. No match gives an
        /// empty table, not null.
        /// </summary>
        public static DatasetUser GetUsers()
        {
            SqlConnection connection = new SqlConnection(ConnectionUtility.ConnectionString);
            try
            {

                DatasetUser ds = new DatasetUser();
                string sqlUsers = string.Format(@"select u.USERS_ID as USERS_ID,
	               u.USERS_NAME_VC as USERS_NAME_VC,
	               u.USERS_FULL_NAME_VC as USERS_FULL_NAME_VC
		 
                    from USERS u
                    inner join PERMISSION_OF_USER_GROUP pg on u.USER_GROUP_ID = pg.USER_GROUP_ID
					inner join permission p on p.PERMISSION_ID = pg.PERMISSION_ID
					inner join PermissionCategories pc on pc.Id = p.PERMISSION_CATEGORY_ID
                    where pc.Id = 7 and p.PERMISSION_ID = 950
                ");
                // A freshly created connection is closed, so this opens it before the adapter
                // runs.
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }
                SqlDataAdapter users = new SqlDataAdapter();
                users.SelectCommand = new SqlCommand(sqlUsers, connection);
                // The connection is already open, so Fill leaves it open and the finally block
                // closes it.
                users.Fill(ds.USERS);
                return ds;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Loads table data into a new DatasetTable: the output kinds of kind type 1, sorted by
        /// name, and the outputs of those kinds that are active or have a NULL active flag, also
        /// sorted by name. A NULL name or description comes back as an empty string.
        /// </summary>
        public static DatasetTable GetTableInfo()
        {
            SqlConnection connection = new SqlConnection(ConnectionUtility.ConnectionString);
            try
            {
                string factureOutputKindQuery = @"
                SELECT
	                FACTURE_OUTPUT_KIND_ID,
	                ISNULL(FACTURE_OUTPUT_KIND_NAME_VC, '')FACTURE_OUTPUT_KIND_NAME_VC
                FROM
	                FACTURE_OUTPUT_KIND
                WHERE FACTURE_OUTPUT_KIND_TYPE_ID = 1
                ORDER BY FACTURE_OUTPUT_KIND_NAME_VC";

                // The batch first stores in #BusyTables every output that has a
                // TableServiceHistory row with no ExitTime, which is a service still open. The
                // main select left-joins that list, so FACTURE_OUTPUT_STATUS_IN is 1 for a busy
                // table and 0 otherwise. Because the list is built with distinct, an output with
                // two open history rows still appears only once. The leading drop keeps the create
                // from failing if #BusyTables already exists in the session.
                string facutreOutputQuery = @"
                IF OBJECT_ID('tempdb..#BusyTables') IS NOT NULL DROP TABLE #BusyTables			
				create table #BusyTables (id int)

				insert into #BusyTables
				select distinct
					fo.FACTURE_OUTPUT_ID
				FROM FACTURE_OUTPUT fo
				inner join TableServiceHistory th on th.FactureOutputId = fo.FACTURE_OUTPUT_ID
                WHERE th.ExitTime is null

				SELECT distinct
	                fo.FACTURE_OUTPUT_ID,
	                fo.FACTURE_OUTPUT_KIND_ID,
	                ISNULL(fo.FACTURE_OUTPUT_NAME_VC, '') FACTURE_OUTPUT_NAME_VC,
	                ISNULL(fo.FACTURE_OUTPUT_DESCRIPTION_VC, '') FACTURE_OUTPUT_DESCRIPTION_VC,
	                fo.FACTURE_OUTPUT_ACTIVE_BL,
	                (case when bs.id > 0 then 1 else 0 end) as FACTURE_OUTPUT_STATUS_IN

                FROM FACTURE_OUTPUT fo
                INNER JOIN FACTURE_OUTPUT_KIND fok ON fok.FACTURE_OUTPUT_KIND_ID = fo.FACTURE_OUTPUT_KIND_ID
				left join #BusyTables bs on bs.id = fo.FACTURE_OUTPUT_ID
                WHERE fok.FACTURE_OUTPUT_KIND_TYPE_ID = 1
	                AND (fo.FACTURE_OUTPUT_ACTIVE_BL = 1 OR fo.FACTURE_OUTPUT_ACTIVE_BL IS NULL)
                    order by FACTURE_OUTPUT_NAME_VC";


                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                DatasetTable ds = new DatasetTable();
                SqlDataAdapter factureOutputKind = new SqlDataAdapter();
                factureOutputKind.SelectCommand = new SqlCommand(factureOutputKindQuery, connection);

                SqlDataAdapter factureOutput = new SqlDataAdapter();
                factureOutput.SelectCommand = new SqlCommand(facutreOutputQuery, connection);

                // Both adapters run one after another on the single connection opened above.
                factureOutputKind.Fill(ds.FACTURE_OUTPUT_KIND);
                factureOutput.Fill(ds.FACTURE_OUTPUT);

                return ds;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Reads one FACTURE row into a FacturePrintAndPayoffSummary. The print counters and kind
        /// or flag columns go through ISNULL with 0, so a NULL becomes 0 or false.
        /// FACTURE_PAYOFF_BL and FACTURE_OUTPUT_ID are read as stored and must be non-null for the
        /// Convert calls to succeed. IsDeleted comes from FACTURE_ACCOUNTING_KIND_IN, so any
        /// nonzero kind such as 2 gives true. If no row matches, the returned object keeps its
        /// default property values.
        /// </summary>
        public static FacturePrintAndPayoffSummary GetFacturePrintAndPayoffSummary(int factureId)
        {
            SqlConnection connection = new SqlConnection(ConnectionUtility.ConnectionString);
            try
            {
                string selectFacturePrintAndPayoffSummary = @"
                Select FACTURE_ID,
                       FACTURE_OUTPUT_ID,
                       FACTURE_PAYOFF_BL,
                       ISNULL(FACTURE_LAST_PRINT_NO_IN, 0) as FACTURE_LAST_PRINT_NO_IN,
                       ISNULL(FACTURE_Total_PRINT_NO_IN, 0) as FACTURE_Total_PRINT_NO_IN,
                       ISNULL(FACTURE_ACCOUNTING_KIND_IN, 0) as IsDeleted,
                       ISNULL(FACTURE_SERVICE_KIND_IN, 0) as ServiceKind,
                       ISNULL(FACTURE_DEBIT_BL, 0) as IsDebit
                from FACTURE
                WHERE FACTURE_ID = @FACTURE_ID";
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }
                SqlCommand sqlCommand = new SqlCommand(selectFacturePrintAndPayoffSummary, connection);
                sqlCommand.Parameters.AddWithValue("@FACTURE_ID", factureId);
                FacturePrintAndPayoffSummary result = new FacturePrintAndPayoffSummary();
                SqlDataReader reader = sqlCommand.ExecuteReader();
                // The break means only the first row is read; the WHERE on FACTURE_ID is expected
                // to match at most one row.
                while (reader.Read())
                {
                    result.FactureId = Convert.ToInt32(reader["FACTURE_ID"]);
                    result.IsPaidOff =  Convert.ToBoolean(reader["FACTURE_PAYOFF_BL"]);
                    result.FacturePrintCount = Convert.ToInt32(reader["FACTURE_LAST_PRINT_NO_IN"]);
                    result.TotalPrint = Convert.ToInt32(reader["FACTURE_Total_PRINT_NO_IN"]);
                    result.FactureOutputId = Convert.ToInt32(reader["FACTURE_OUTPUT_ID"]);
                    result.IsDeleted = Convert.ToBoolean(reader["IsDeleted"]);
                    result.ServiceKind = Convert.ToInt32(reader["ServiceKind"]);
                    result.IsDebit = Convert.ToBoolean(reader["IsDebit"]);
                    break;
                }
                return result;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Returns 1 when the given output has at least one TableServiceHistory row without
        /// ExitTime and 0 when it has none, the same busy rule GetTableInfo uses. For example, two
        /// open rows give COUNT 2, which maps to 1. The CASE always produces a single value, so the
        /// -1 branch is reached only if ExecuteScalar returns null.
        /// </summary>
        internal static int GetTableStatus(int tableId)
        {
            SqlConnection connection = new SqlConnection(ConnectionUtility.ConnectionString);
            try
            {
                string selectTableStatus = @"
                SELECT CASE WHEN (SELECT COUNT(*) FROM TableServiceHistory WHERE TableServiceHistory.FactureOutputId = @FACTURE_OUTPUT_ID AND TableServiceHistory.ExitTime is NULL) = 0 THEN 0 ELSE 1 END FACTURE_OUTPUT_STATUS_IN";

                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }
                SqlCommand sqlCommand = new SqlCommand(selectTableStatus, connection);
                sqlCommand.Parameters.AddWithValue("@FACTURE_OUTPUT_ID", tableId);
                object result = sqlCommand.ExecuteScalar();
                if (result == null)
                {
                    return -1;
                }
                else
                {
                    // The CASE yields an int, so its text form parses back to 0 or 1.
                    return int.Parse(result.ToString());
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Looks up SETTING_VALUE_VC for one setting id and returns it as a string. No matching row
        /// gives "", and a NULL column arrives as DBNull, whose ToString is also empty. Callers
        /// therefore cannot tell a missing setting from an empty one, and the wrappers below treat
        /// both as unset.
        /// </summary>
        private static string GetSettingValue(int settingId)
        {
            SqlConnection connection = new SqlConnection(ConnectionUtility.ConnectionString);
            try
            {
                string selectSettingValue = @"
                SELECT s.SETTING_VALUE_VC
                FROM SETTINGS s
                WHERE s.SETTING_ID = @SETTING_ID";

                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }
                SqlCommand sqlCommand = new SqlCommand(selectSettingValue, connection);
                sqlCommand.Parameters.AddWithValue("@SETTING_ID", settingId);
                object result = sqlCommand.ExecuteScalar();
                if (result == null)
                {
                    return "";
                }
                else
                {
                    return result.ToString();
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Interprets a setting as a yes/no flag, ignoring case. For example, "YES" gives true,
        /// "no" gives false, and "1", "true" or a missing setting give defaultValue. The value is
        /// not trimmed, so " yes" also falls back to the default.
        /// </summary>
        public static bool GetSettingBoolValue(int settingId, bool defaultValue)
        {
            string value = GetSettingValue(settingId);
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            else
            {
                if (value.ToLower().Equals("yes"))
                {
                    return true;
                }
                else if (value.ToLower().Equals("no"))
                {
                    return false;
                }
                else
                {
                    return defaultValue;
                }
            }
        }

        /// <summary>
        /// Returns the stored text unchanged unless it is missing or empty, in which case
        /// defaultValue is returned. A value made only of spaces counts as set and is returned as
        /// is.
        /// </summary>
        public static string GetSettingStringValue(int settingId, string defaultValue)
        {
            string value = GetSettingValue(settingId);
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// Adds one to both the last-print and total-print counters in a single UPDATE, treating
        /// NULL as 0. A facture never printed goes from NULL to 1 on both. GetPrintNumber and
        /// GetFacturePrintAndPayoffSummary read these columns back. An unknown id updates no rows
        /// and raises no error.
        /// </summary>
        public static void IncreaseFacturePrintNumber(int factureId)
        {
            SqlConnection connection = new SqlConnection(ConnectionUtility.ConnectionString);
            try
            {
                string updateFacturePrintCommand = @"
                UPDATE FACTURE
                SET
                    FACTURE_LAST_PRINT_NO_IN = ISNULL(FACTURE_LAST_PRINT_NO_IN,0) + 1,
					FACTURE_Total_PRINT_NO_IN = ISNULL(FACTURE_Total_PRINT_NO_IN,0) + 1
                WHERE FACTURE_ID = @FACTURE_ID";
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                SqlCommand updateFacturePrintCount = new SqlCommand(updateFacturePrintCommand, connection);
                updateFacturePrintCount.Parameters.AddWithValue("@FACTURE_ID", factureId);
                updateFacturePrintCount.ExecuteNonQuery();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Adds one only to FACTURE_ORDER_PRINT_NO_IN, with NULL counted as 0. The facture print
        /// counters changed by IncreaseFacturePrintNumber are left alone.
        /// </summary>
        public static void IncreaseOrderPrintNumber(int factureId)
        {
            SqlConnection connection = new SqlConnection(ConnectionUtility.ConnectionString);
            try
            {
                string updateFacturePrintCommand = @"
                UPDATE FACTURE
                SET
                    FACTURE_ORDER_PRINT_NO_IN = isnull(FACTURE_ORDER_PRINT_NO_IN,0) + 1
                WHERE FACTURE_ID = @FACTURE_ID";
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                SqlCommand updateFacturePrintCount = new SqlCommand(updateFacturePrintCommand, connection);
                updateFacturePrintCount.Parameters.AddWithValue("@FACTURE_ID", factureId);
                updateFacturePrintCount.ExecuteNonQuery();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Returns FACTURE_LAST_PRINT_NO_IN for the facture, or 0 when no row matches or the column
        /// is NULL.
        /// </summary>
        public static int GetPrintNumber(int factureId)
        {
            SqlConnection connection = new SqlConnection(ConnectionUtility.ConnectionString);
            try
            {
                string selectFactureNumber = @"
                SELECT FACTURE_LAST_PRINT_NO_IN
                FROM FACTURE WHERE FACTURE_ID = @FACTURE_ID";
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                SqlCommand sqlCommand = new SqlCommand(selectFactureNumber, connection);
                sqlCommand.Parameters.AddWithValue("@FACTURE_ID", factureId);
                object result = sqlCommand.ExecuteScalar();
                if (result == null || result == DBNull.Value)
                {
                    return 0;
                }
                else
                {
                    // The direct unboxing cast requires the column to arrive as a SQL int. Any
                    // other numeric type would throw InvalidCastException.
                    return (int)result;
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Opens and closes a throwaway connection to probe the database. Any exception, such as a
        /// bad connection string, an unreachable server or a failed login, becomes false instead of
        /// propagating.
        /// </summary>
        internal static bool CheckDatabaseConnection()
        {
            try
            {
                SqlConnection connection = new SqlConnection(ConnectionUtility.ConnectionString);
                connection.Open();
                connection.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// In one batch, sets the facture's MEMBER_ID and then reads that row's RowRevision, so the
        /// caller gets the value as it stands after the update. The UPDATE returns no result set,
        /// so the reader is positioned on the SELECT. If no facture matches, the SELECT has no row
        /// and null is returned.
        /// </summary>
        public static byte[] ChangeFactureMember(int factureId, int memberId)
        {
            SqlConnection connection = new SqlConnection(ConnectionUtility.ConnectionString);
            try
            {
                string queryChangeFactureMember = @"
update FACTURE set MEMBER_ID = @memberId
	where FACTURE_ID = @factureId

select RowRevision from FACTURE
	where FACTURE_ID = @factureId";

                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }
                SqlCommand sqlCommand = new SqlCommand(queryChangeFactureMember, connection);
                sqlCommand.Parameters.AddWithValue("@memberId", memberId);
                sqlCommand.Parameters.AddWithValue("@factureId", factureId);

                SqlDataReader reader = sqlCommand.ExecuteReader();

                byte[] result = null;
                while (reader.Read())
                {
                    // The cast requires a binary value in RowRevision; only the first row is
                    // taken.
                    result = (byte[])reader[0];
                    break;
                }
                return result;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Inserts a message for a table, stamped with the server's GETDATE(), and reads the new id
        /// back through SCOPE_IDENTITY cast to int. SCOPE_IDENTITY is limited to the current scope,
        /// so it returns this insert's id and not one produced by a trigger. The DTO carries that
        /// id, Status 1 and the tableId and text passed in. If no row is read, the DTO keeps its
        /// default values.
        /// </summary>
        public static MessageDto CreateMessageForWaiter(int tableId, string message)
        {
            SqlConnection connection = new SqlConnection(ConnectionUtility.ConnectionString);
            try
            {


                string queryCreateMessage = @"
 
INSERT INTO [dbo].[MessageForWaiter]
           ([TableId]
           ,[Text]
           ,[CreatedOn])
     VALUES
           (@tableId
           ,@text
           ,GETDATE())

select cast ( SCOPE_IDENTITY() as int)
";


                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }
                SqlCommand sqlCommand = new SqlCommand(queryCreateMessage, connection);
                sqlCommand.Parameters.AddWithValue("@tableId", tableId);
                sqlCommand.Parameters.AddWithValue("@text", message);

                SqlDataReader reader = sqlCommand.ExecuteReader();

                MessageDto result = new MessageDto();
                while (reader.Read())
                {
                    result.Id = Convert.ToInt32(reader[0]);
                    result.Status = 1;
                    result.TableId = tableId;
                    result.Message = message;
                    break;
                }
                return result;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                connection.Close();
            }
        }


        /// <summary>
        /// Runs two deletes in one batch. The first removes every message whose CreatedOn is at
        /// least 10 hours before the server's current time. The second removes the requested id.
        /// For example, at 20:00 a message created at 10:00 is purged whatever its id. Deleting an
        /// id that no longer exists is not an error.
        /// </summary>
        public static void DeleteMessageForWaiter(int messageId)
        {
            SqlConnection connection = new SqlConnection(ConnectionUtility.ConnectionString);
            try
            {
                string queryDeleteMessage = @"
delete from MessageForWaiter 
where CreatedOn <= DATEADD(HOUR, -10, GETDATE())

delete from MessageForWaiter
where id = @id
";

                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }
                SqlCommand sqlCommand = new SqlCommand(queryDeleteMessage, connection);
                sqlCommand.Parameters.AddWithValue("@id", messageId);
                sqlCommand.ExecuteNonQuery();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Applies the same 10-hour purge first, so the returned list holds only messages newer
        /// than that cutoff at call time. The DELETE returns no result set, so the reader starts on
        /// the SELECT. There is no ORDER BY, so the list order is whatever the server returns.
        /// </summary>
        public static List<MessageDto> GetAllMessageForWaiter()
        {
            SqlConnection connection = new SqlConnection(ConnectionUtility.ConnectionString);
            try
            {
                string queryGetAllMessage = @"

delete from MessageForWaiter 
where CreatedOn <= DATEADD(HOUR, -10, GETDATE())

 select Id, TableId, Text 
	from MessageForWaiter
";


                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }
                SqlCommand sqlCommand = new SqlCommand(queryGetAllMessage, connection);

                SqlDataReader reader = sqlCommand.ExecuteReader();

                List<MessageDto> result = new List<MessageDto>();
                while (reader.Read())
                {
                    MessageDto dto = new MessageDto();
                    dto.Id = Convert.ToInt32(reader[0]);
                    dto.Status = 1;
                    // A NULL TableId maps to 0. Text goes through ToString, so a NULL text becomes
                    // an empty string. Status is always set to 1.
                    dto.TableId = reader[1] == DBNull.Value ? 0 : Convert.ToInt32(reader[1]);
                    dto.Message = reader[2].ToString();
                    result.Add(dto);
                }
                return result;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                connection.Close();
            }
        }
    }
}
