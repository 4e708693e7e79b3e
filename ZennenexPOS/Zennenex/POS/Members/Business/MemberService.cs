/*
 * Stores members and their phones with hand-written SQL, opening one connection per public call.
 * Add and Edit fill the member's parameters through MemberCommand. When MemberPhones is not null,
 * they write each phone through InsertPhones, which puts the new ids back on the objects.
 * GetSingle loads every MEMBER row, filters them in memory and only then reads the phones of the
 * match. Edit ends by calling GetSingle, so it returns a freshly read member rather than the one
 * it was given.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using Zennenex.POS.Members.Business.Shared;
using Zennenex.POS.Model.Members.EntityModels;
using Zennenex.Utility;

namespace Zennenex.POS.Members.Business
{
    /// <summary>
    /// Members in the MEMBER table and their phones in MEMBER_PHONE.
    /// </summary>
    public class MemberService : IMemberService
    {
        /// <summary>
        /// The expression is compiled and run over the in-memory list, never sent to SQL, so any
        /// Member property can be tested; MemberPhones is still empty while the predicate runs.
        /// </summary>
        public Member GetSingle(Expression<Func<Member, bool>> predicate)
        {
            using (var connection = Open())
            {
                Member member = ReadMembers(connection).FirstOrDefault(predicate.Compile());
                // Phones are read only for the match; with no match it returns null without a
                // second query.
                if (member != null)
                    member.MemberPhones = ReadPhones(connection, member.Id);
                return member;
            }
        }

        public Member Edit(Member member)
        {
            const string update = @"UPDATE MEMBER SET MEMBER_NAME_VC = @name, MEMBER_TELL_VC = @tell,
                MEMBER_MOBILE_VC = @mobile, MEMBER_KIND_ID = @kind, MEMBER_ACTIVE_BL = @active
                WHERE MEMBER_ID = @id";
            using (var connection = Open())
            {
                var command = MemberCommand(update, connection, member);
                command.Parameters.AddWithValue("@id", member.Id);
                command.ExecuteNonQuery();
                // A null MemberPhones leaves the stored phones alone. Any list, even an empty one,
                // first deletes all of the member's phones and then inserts the given ones under
                // new ids.
                if (member.MemberPhones != null)
                {
                    var delete = new SqlCommand("DELETE FROM MEMBER_PHONE WHERE MEMBER_ID = @id", connection);
                    delete.Parameters.AddWithValue("@id", member.Id);
                    delete.ExecuteNonQuery();
                    InsertPhones(connection, member);
                }
            }
            // Reads the row again after the connection is disposed, so the result shows what is
            // now stored; if no row has member.Id it returns null.
            return GetSingle(m => m.Id == member.Id);
        }

        /// <summary>
        /// Inserts the member and its phones and returns it with the new ids.
        /// </summary>
        public Member Add(Member member)
        {
            const string insert = @"INSERT INTO MEMBER (MEMBER_NAME_VC, MEMBER_TELL_VC, MEMBER_MOBILE_VC, MEMBER_KIND_ID, MEMBER_ACTIVE_BL)
                VALUES (@name, @tell, @mobile, @kind, @active)
                SELECT CAST(SCOPE_IDENTITY() AS int)";
            using (var connection = Open())
            {
                // The batch ends with SCOPE_IDENTITY cast to int, so ExecuteScalar gives the new
                // MEMBER_ID. It is set on the member before the phones are inserted, because they
                // use it as their MEMBER_ID.
                member.Id = Convert.ToInt32(MemberCommand(insert, connection, member).ExecuteScalar());
                if (member.MemberPhones != null)
                    InsertPhones(connection, member);
            }
            return member;
        }

        /// <summary>
        /// Returns a connection that is already open; the caller owns it and must dispose it, as
        /// the using blocks do.
        /// </summary>
        private static SqlConnection Open()
        {
            var connection = new SqlConnection(ConnectionUtility.ConnectionString);
            connection.Open();
            return connection;
        }

        private static SqlCommand MemberCommand(string query, SqlConnection connection, Member member)
        {
            var command = new SqlCommand(query, connection);
            // Null strings are sent as DBNull so the columns get NULL; AddWithValue takes the SQL
            // type from each value.
            command.Parameters.AddWithValue("@name", (object)member.Name ?? DBNull.Value);
            command.Parameters.AddWithValue("@tell", (object)member.Tell ?? DBNull.Value);
            command.Parameters.AddWithValue("@mobile", (object)member.Mobile ?? DBNull.Value);
            command.Parameters.AddWithValue("@kind", member.MemberKindId);
            command.Parameters.AddWithValue("@active", member.IsActive);
            return command;
        }

        private static void InsertPhones(SqlConnection connection, Member member)
        {
            const string insert = @"INSERT INTO MEMBER_PHONE (MEMBER_ID, MEMBER_PHONE_VC, MEMBER_PHONE_TYPE_IN)
                VALUES (@memberId, @phone, @type)
                SELECT CAST(SCOPE_IDENTITY() AS int)";
            // Each phone takes one insert and one round trip, so two phones give two inserts and
            // two new MEMBER_PHONE_ID values written back.
            foreach (var phone in member.MemberPhones)
            {
                var command = new SqlCommand(insert, connection);
                command.Parameters.AddWithValue("@memberId", member.Id);
                command.Parameters.AddWithValue("@phone", (object)phone.Phone ?? DBNull.Value);
                command.Parameters.AddWithValue("@type", phone.PhoneType);
                phone.Id = Convert.ToInt32(command.ExecuteScalar());
                phone.MemberId = member.Id;
            }
        }

        private static List<Member> ReadMembers(SqlConnection connection)
        {
            const string query = @"SELECT MEMBER_ID, MEMBER_NAME_VC, MEMBER_TELL_VC, MEMBER_MOBILE_VC, MEMBER_KIND_ID, MEMBER_ACTIVE_BL
                FROM MEMBER";
            var members = new List<Member>();
            using (var reader = new SqlCommand(query, connection).ExecuteReader())
            {
                while (reader.Read())
                {
                    // A NULL kind reads as 0 and a NULL active flag as false, so after reading
                    // they cannot be told apart from a stored 0 or false.
                    members.Add(new Member
                    {
                        Id = Convert.ToInt32(reader["MEMBER_ID"]),
                        Name = reader["MEMBER_NAME_VC"] as string,
                        Tell = reader["MEMBER_TELL_VC"] as string,
                        Mobile = reader["MEMBER_MOBILE_VC"] as string,
                        MemberKindId = reader["MEMBER_KIND_ID"] == DBNull.Value ? 0 : Convert.ToInt32(reader["MEMBER_KIND_ID"]),
                        IsActive = reader["MEMBER_ACTIVE_BL"] != DBNull.Value && Convert.ToBoolean(reader["MEMBER_ACTIVE_BL"])
                    });
                }
            }
            return members;
        }

        private static List<MemberPhone> ReadPhones(SqlConnection connection, int memberId)
        {
            var command = new SqlCommand("SELECT MEMBER_PHONE_ID, MEMBER_PHONE_VC, MEMBER_PHONE_TYPE_IN FROM MEMBER_PHONE WHERE MEMBER_ID = @memberId", connection);
            command.Parameters.AddWithValue("@memberId", memberId);
            var phones = new List<MemberPhone>();
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    phones.Add(new MemberPhone
                    {
                        Id = Convert.ToInt32(reader["MEMBER_PHONE_ID"]),
                        MemberId = memberId,
                        Phone = reader["MEMBER_PHONE_VC"] as string,
                        PhoneType = reader["MEMBER_PHONE_TYPE_IN"] == DBNull.Value ? 0 : Convert.ToInt32(reader["MEMBER_PHONE_TYPE_IN"])
                    });
                }
            }
            return phones;
        }
    }
}
