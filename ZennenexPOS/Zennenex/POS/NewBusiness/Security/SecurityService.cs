using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Zennenex.Utility;

namespace Zennenex.POS.NewBusiness.Security
{
    /// <summary>
    /// Checks a user name and password against the USERS table and keeps the sessions that are
    /// logged in.
    /// </summary>
    public static class SecurityService
    {
        private static readonly List<Session> sessions = new List<Session>();

        /// <summary>
        /// The session of the user whose name and password match, or null when none does; a user
        /// keeps one session.
        /// </summary>
        public static Session Login(string userName, string password)
        {
            Session session = FindUser(userName, password);
            if (session != null)
            {
                lock (sessions)
                {
                    sessions.RemoveAll(s => s.UserId == session.UserId);
                    sessions.Add(session);
                }
            }
            return session;
        }

        public static void Logout(Session session)
        {
            if (session == null)
                return;
            lock (sessions)
                sessions.RemoveAll(s => s.UserId == session.UserId);
        }

        /// <summary>
        /// Logs out every session of the user whose name and password match; throws when they don't.
        /// </summary>
        public static void Logout(string deviceName, string userName, string password)
        {
            Session user = FindUser(userName, password);
            if (user == null)
                throw new Exception("Invalid user name or password.");
            Logout(user);
        }

        private static Session FindUser(string userName, string password)
        {
            const string query = @"SELECT USERS_ID, USERS_NAME_VC, USERS_FULL_NAME_VC FROM USERS
                WHERE USERS_NAME_VC = @userName AND USERS_PASSWORD_VC = @password";
            using (var connection = new SqlConnection(ConnectionUtility.ConnectionString))
            using (var command = new SqlCommand(query, connection))
            {
                command.Parameters.AddWithValue("@userName", userName ?? "");
                command.Parameters.AddWithValue("@password", password ?? "");
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    if (!reader.Read())
                        return null;
                    return new Session
                    {
                        UserId = Convert.ToInt32(reader["USERS_ID"]),
                        UserName = reader["USERS_NAME_VC"].ToString(),
                        FullName = reader["USERS_FULL_NAME_VC"] == DBNull.Value ? null : reader["USERS_FULL_NAME_VC"].ToString()
                    };
                }
            }
        }
    }
}
