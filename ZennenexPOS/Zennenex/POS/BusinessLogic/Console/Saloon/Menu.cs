/*
 * Returns the names of the listed wares whose WARE row has WareStatus 0, using one parameterized
 * query.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Zennenex.Utility;

namespace Zennenex.POS.BusinessLogic.Console.Saloon
{
    public static class Menu
    {
        public static class Food
        {
            /// <summary>
            /// The names of the wares, of a comma-separated list of ids, that are finished (out of stock).
            /// </summary>
            public static List<string> IsExistsFinishWare(string wareIds)
            {
                // Splits on commas, drops empty parts and trims each one, so " 3,,5 " gives [3,
                // 5]; a part that is not an integer makes int.Parse throw before any database
                // work.
                var ids = wareIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(id => int.Parse(id.Trim())).ToList();
                var names = new List<string>();
                // An empty or comma-only list returns the empty list without opening a connection,
                // since IN () is not valid SQL.
                if (ids.Count == 0) return names;
                using (var connection = new SqlConnection(ConnectionUtility.ConnectionString))
                using (var command = new SqlCommand("SELECT WARE_NAME_VC FROM WARE WHERE WareStatus = 0 AND WARE_ID IN ("
                    + string.Join(", ", ids.Select((id, i) => "@w" + i)) + ")", connection))
                {
                    // Each id gets its own parameter, so [3, 5] gives IN (@w0, @w1); a repeated id
                    // still matches its row only once, and a NULL name is added as null.
                    for (int i = 0; i < ids.Count; i++) command.Parameters.AddWithValue("@w" + i, ids[i]);
                    connection.Open();
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read()) names.Add(reader[0] as string);
                    }
                }
                return names;
            }
        }
    }
}
