using System;
using System.Data.SqlClient;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The tests that use the database (the SQL Server stand-in that run-tests.sh starts) run one
    /// at a time, on the program's own set-up, each on data it writes itself.
    /// </summary>
    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture> { }

    public class DatabaseFixture
    {
        public static readonly string ConnectionString = "Data Source=127.0.0.1," + (Environment.GetEnvironmentVariable("SQL_PORT") ?? "14330") + ";Initial Catalog=POS;User ID=sa;Password=sa;Enlist=false;";

        public DatabaseFixture()
        {
            PPCMonitor.Program.Configure(ConnectionString);
        }

        /// <summary>Runs one statement with its values as parameters; returns the first column of the first row.</summary>
        public static object Sql(string sql, params object[] values)
        {
            using (var connection = new SqlConnection(ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        public static int Insert(string sql, params object[] values)
        {
            return Convert.ToInt32(Sql(sql + "; SELECT SCOPE_IDENTITY()", values));
        }

        /// <summary>Stores a setting and reloads the settings, as the program reads them at start.</summary>
        public static void SetSetting(Zennenex.POS.SettingController.Business.PostSymbolsEnum id, string value)
        {
            Sql("DELETE SETTINGS WHERE SETTING_ID = @p0; INSERT INTO SETTINGS (SETTING_ID, SETTING_VALUE_VC) VALUES (@p0, @p1)", (int)id, value);
            PPCMonitor.Program.Configure(ConnectionString);
        }

        /// <summary>Runs the test with the setting stored, then restores the setting as it was.</summary>
        public static void WithSetting(Zennenex.POS.SettingController.Business.PostSymbolsEnum id, string value, Action test)
        {
            object old = Sql("SELECT SETTING_VALUE_VC FROM SETTINGS WHERE SETTING_ID = @p0", (int)id);
            SetSetting(id, value);
            try { test(); }
            finally
            {
                if (old == null) { Sql("DELETE SETTINGS WHERE SETTING_ID = @p0", (int)id); PPCMonitor.Program.Configure(ConnectionString); }
                else SetSetting(id, old as string);
            }
        }
    }
}
