/*
 * Reads setting rows and the active financial year with plain ADO.NET, opening a new connection
 * per call; Services.LoadSettings calls both to build its cached settings.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Zennenex.Utility;

namespace Zennenex.POS.SettingController.Data
{
    /// <summary>
    /// Reads the SETTINGS table (one SETTING_VALUE_VC per SETTING_ID) and the active financial year.
    /// </summary>
    public class SettingRepository
    {
        public Dictionary<int, string> GetAllValues()
        {
            var values = new Dictionary<int, string>();
            using (var connection = new SqlConnection(ConnectionUtility.ConnectionString))
            using (var command = new SqlCommand("SELECT SETTING_ID, SETTING_VALUE_VC FROM SETTINGS", connection))
            {
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    // A NULL value is stored as empty text, which PosSettings treats like a
                    // missing row; if a SETTING_ID repeats, the indexer assignment keeps the last
                    // row read instead of throwing.
                    while (reader.Read())
                        values[Convert.ToInt32(reader[0])] = reader[1] == DBNull.Value ? "" : reader[1].ToString();
                }
            }
            return values;
        }

        /// <summary>
        /// The highest active year, or 0 when no year is active.
        /// </summary>
        public int GetActiveFinancialYearId()
        {
            using (var connection = new SqlConnection(ConnectionUtility.ConnectionString))
            using (var command = new SqlCommand("SELECT MAX(FINANCIAL_YEAR_ID) FROM FINANCIAL_YEAR WHERE FINANCIAL_YEAR_IS_ACTIVE = @active", connection))
            {
                command.Parameters.AddWithValue("@active", true);
                connection.Open();
                object result = command.ExecuteScalar();
                // MAX over no rows returns a single NULL, so the DBNull check is what yields 0
                // when no year is active.
                return result == null || result == DBNull.Value ? 0 : Convert.ToInt32(result);
            }
        }
    }
}
