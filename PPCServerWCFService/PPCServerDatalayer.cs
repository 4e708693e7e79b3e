/*
 * Exposes the service's data operations as one static facade. Almost every method passes its
 * arguments unchanged to PPCServerDatalayerCommon or PPCServerDatalayerAccounting and returns that
 * result, so the class keeps no state and needs no call order. Only two methods do their own work.
 * GetFactureByTableId looks up the invoice on a table through Invoice, then loads its Facture by
 * id. GetDailyFactureId queries the database directly to turn a facture id into a number counted
 * from a daily reset hour taken from CurrentSettings.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using Zennenex.POS.BusinessLogic.Console.Invoice;
using Zennenex.POS.Members.Business;
using Zennenex.POS.Model.Members.EntityModels;
using static Zennenex.POS.SettingController.Business.Services;
using Zennenex.RabbitMQ.Sender.DTO;
using Zennenex.Utility;
using LogManager = Zennenex.Utility.LogManager;
using PPCServerWCFService.BaseClasses;

namespace PPCServerWCFService
{
    public static class PPCServerDatalayer
    {
        #region Common

        public static DatasetUser GetUsers()
        {
            return PPCServerDatalayerCommon.GetUsers();
        }

        public static DatasetTable GetTableInfo()
        {
            return PPCServerDatalayerCommon.GetTableInfo();
        }

        public static int GetTableStatus(int tableId)
        {
            return PPCServerDatalayerCommon.GetTableStatus(tableId);
        }

        public static DatasetMenu GetMenu()
        {
            return PPCServerDatalayerAccounting.GetMenu();
        }

        public static DatasetMenu GetImage(int id)
        {
            return PPCServerDatalayerAccounting.GetImage(id);
        }

        public static DataSetBankPos GetBankPOS()
        {
            return PPCServerDatalayerAccounting.GetBankPOS();
        }

        public static Facture GetFactureById(int factureId)
        {
            return PPCServerDatalayerAccounting.GetFactureByID(factureId);
        }

        public static DataSetMember SearchMembersWithPaging(string searchText)
        {
            return PPCServerDatalayerAccounting.SearchMembersWithPaging(searchText);
        }

        public static int GetMemberIdByMobileMember(string mobileMember)
        {
            return PPCServerDatalayerAccounting.GetMemberIdByMobileMember(mobileMember);
        }

        public static Member GetMemberById(int id)
        {
            return PPCServerDatalayerAccounting.GetMemberById(id);
        }

        public static Member GetMemberByMobileNumber(string mobileNumber)
        {
            return PPCServerDatalayerAccounting.GetMemberByMobileNumber(mobileNumber);
        }

        public static Member EditMember(Member member)
        {
            return PPCServerDatalayerAccounting.EditMember(member);
        }

        public static Facture GetFactureByTableId(int tableId) // : فاکتور یک میز را می خواند
        {
            var invoiceForGetFacture = Invoice.GetInvoiceOnTable(tableId);
            // A missing invoice and an invoice whose Id is zero or negative are treated alike: the
            // caller gets a new, empty Facture instead of null, so only an Id of 1 or more reaches
            // the accounting lookup.
            if (invoiceForGetFacture == null || invoiceForGetFacture != null && invoiceForGetFacture.Id < 1)
                return new Facture();
            else
                return PPCServerDatalayerAccounting.GetFactureByID(invoiceForGetFacture.Id);
        }

        public static DatasetReservation GetReservations()
        {
            return PPCServerDatalayerAccounting.GetReservations();
        }

        /// <summary>
        /// factureId is passed by ref, so whatever value PPCServerDatalayerAccounting.AddFacture
        /// assigns to it reaches the caller alongside the returned flag.
        /// </summary>
        public static bool AddFacture(DatasetFacture factureInfo, ref int factureId)
        {
            return PPCServerDatalayerAccounting.AddFacture(factureInfo, ref factureId);
        }

        public static bool EditFacture(DatasetFacture factureInfo)
        {
            return PPCServerDatalayerAccounting.EditFacture(factureInfo);
        }

        public static bool GetSettingBoolValue(int settingId, bool defaultValue)
        {
            return PPCServerDatalayerCommon.GetSettingBoolValue(settingId, defaultValue);
        }

        public static bool CheckDatabaseConnection()
        {
            return PPCServerDatalayerCommon.CheckDatabaseConnection();
        }

        public static void IncreaseFacturePrintNumber(int factureId)
        {
            PPCServerDatalayerCommon.IncreaseFacturePrintNumber(factureId);
        }

        public static void IncreaseOrderPrintNumber(int factureId)
        {
            PPCServerDatalayerCommon.IncreaseOrderPrintNumber(factureId);
        }

        public static FacturePrintAndPayoffSummary GetFacturePrintAndPayoffSummary(int factureId)
        {
            return PPCServerDatalayerCommon.GetFacturePrintAndPayoffSummary(factureId);
        }


        public static void SetFacturePaidOff(int factureId, int userId, int bankId, int bankPOSPrice)
        {
            PPCServerDatalayerAccounting.SetFacturePaidOff(factureId, userId, bankId, bankPOSPrice);
        }

        public static void SaveFactureAccountingAndInventory(int factureId)
        {
            PPCServerDatalayerAccounting.SaveFactureAccountingAndInventory(factureId);
        }

        internal static int GetPrintNumber(int factureId)
        {
            return PPCServerDatalayerCommon.GetPrintNumber(factureId);
        }

        /// <summary>
        /// Returns FactureID renumbered relative to the first facture of its business day, offset
        /// by ResetFactureFirstNumber. The business day starts at ResetFactureIdHour rather than
        /// midnight, and the GET_FIRST_FACTURE_ID_DAILY stored procedure supplies the first id from
        /// that start time. Its connection is opened here and closed in finally whatever happens.
        /// </summary>
        internal static int GetDailyFactureId(int FactureID, System.DateTime factureDateTime)
        {
            SqlConnection connection = new SqlConnection(ConnectionUtility.ConnectionString);
            SqlCommand command = new SqlCommand("GET_FIRST_FACTURE_ID_DAILY", connection);
            command.CommandType = CommandType.StoredProcedure;
            int firstFactureId = 0;

            try
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                // The day's start is the facture's calendar date at ResetFactureIdHour:00:00; the
                // minutes and seconds of factureDateTime are dropped.
                var OrientationDate = new System.DateTime(factureDateTime.Year, factureDateTime.Month, factureDateTime.Day, CurrentSettings.ResetFactureIdHour, 0, 0);
                // A facture issued before the reset hour belongs to the previous business day.
                // With ResetFactureIdHour 6, a facture at 03:00 on the 10th gets a start of 06:00
                // on the 9th, while one at 10:00 on the 10th gets 06:00 on the 10th.
                if (factureDateTime.Hour < CurrentSettings.ResetFactureIdHour)
                {
                    OrientationDate = OrientationDate.AddDays(-1);
                }

                command.Parameters.AddWithValue("@datetime", OrientationDate);
                // Convert.ToInt32 throws InvalidCastException when the procedure returns DBNull,
                // which sends control to the first catch.
                firstFactureId = System.Convert.ToInt32(command.ExecuteScalar());
            }
            catch (System.InvalidCastException)
            {
                // With no first id found, the first id is taken as ResetFactureFirstNumber, so the
                // final sum returns FactureID unchanged.
                firstFactureId = CurrentSettings.ResetFactureFirstNumber;
            }
            catch (System.Exception ex)
            {
                // Any other failure is logged and leaves the first id at 0, so the result becomes
                // ResetFactureFirstNumber plus FactureID.
                LogManager.Logger.SaveError(ex, System.Reflection.MethodBase.GetCurrentMethod());
                firstFactureId = 0;
            }
            finally
            {
                connection.Close();
            }
            // Worked example: ResetFactureFirstNumber 1, first id of the day 100 and FactureID 120
            // give 1 + 120 - 100 = 21, and the day's first facture (FactureID 100) gets 1.
            return CurrentSettings.ResetFactureFirstNumber + FactureID - firstFactureId;
        }

        /// <summary>
        /// finishedWares is passed by ref so the accounting layer can hand back text alongside the
        /// boolean; wares maps an int key to a double amount.
        /// </summary>
        public static bool AreWaresAvailableForInsert(Dictionary<int, double> wares, ref string finishedWares)
        {
            return PPCServerDatalayerAccounting.AreWaresAvailableForInsert(wares, ref finishedWares);
        }

        public static string FinishedWares(int factureId)
        {
            return PPCServerDatalayerAccounting.FinishedWares(factureId);
        }

        public static bool AreWaresAvailableForUpdate(int factureId, Dictionary<int, double> wares, ref string finishedWares)
        {
            return PPCServerDatalayerAccounting.AreWaresAvailableForUpdate(factureId, wares, ref finishedWares);
        }

        public static bool BindFactureToReserve(int factureId, int reserveId)
        {
            return PPCServerDatalayerAccounting.BindFactureToReserve(factureId, reserveId);
        }
        public static string GetSettingStringValue(int settingId)
        {
            return PPCServerDatalayerCommon.GetSettingStringValue(settingId, "");
        }

        public static byte[] ChangeFactureMember(int factureId, int memberId)
        {
            return PPCServerDatalayerCommon.ChangeFactureMember(factureId, memberId);
        }

        #region RabbitOperation
        public static MessageDto CreateMessageForWaiter(int tableId, string message)
        {
            return PPCServerDatalayerCommon.CreateMessageForWaiter(tableId, message);
        }

        public static void DeleteMessageForWaiter(int messageId)
        {
            PPCServerDatalayerCommon.DeleteMessageForWaiter(messageId);
        }

        public static List<MessageDto> GetAllMessageForWaiter()
        {
            return PPCServerDatalayerCommon.GetAllMessageForWaiter();
        }
        #endregion

        #endregion
    }
}
