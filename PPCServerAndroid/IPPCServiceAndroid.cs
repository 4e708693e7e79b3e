/*
 * WCF service contract for the Android client: each method marked as an operation becomes a remote
 * call covering login, tables, menus, factures, members, reservations, printing, settings and
 * table messages. Most operations take a device id as their first argument. The data types come
 * from this project's BaseClasses and from PPCServerWCFService.BaseClasses.
 */
using PPCServerAndroid.BaseClasses;
using PPCServerWCFService.BaseClasses;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace PPCServerAndroid
{
    [ServiceContract]
    public interface IPPCServiceAndroid
    {
        [OperationContract]
        User Login(String deviceId, String username, string password);
        [OperationContract]
        TableCategoryCollection GetTableInfo(String deviceId, int tableCategory);
        [OperationContract]
        BankCollection GetBanks(String deviceId);
        [OperationContract]
        int GetTableStatus(String deviceId, int tableID);
        [OperationContract]
        Menu GetMenu(String deviceId);
        /// <summary>
        /// The qualified name here, and in SearchMembersWithPaging, resolves to the
        /// PPCServerAndroid.BaseClasses type rather than to any type of the same name in the other
        /// imported namespace.
        /// </summary>
        [OperationContract]
        BaseClasses.Image GetWareImageById(int imageId);
        [OperationContract]
        Facture GetFactureByID(string deviceId, int factureID);
        [OperationContract]
        List<Facture> GetMemberSummaryLastOrder(int memberId, int index, int take);
        [OperationContract]
        bool ChangingMemberByTableID(int tableID, int memberId);
        [OperationContract]
        List<BaseClasses.Member> SearchMembersWithPaging(String SearchText);
        [OperationContract]
        int GetMemberIdByMobileMember(String mobileMember);
        [OperationContract]
        Facture GetFactureByTableID(string deviceId, int tableID);
        [OperationContract]
        bool SaveFacture(String deviceId, Facture factureInfo, bool isEdited);
        [OperationContract]
        ReservationCollection GetReservations(String deviceId);
        [OperationContract]
        bool BindFactureToReserve(String deviceId, int factureID, int reserveID);
        /// <summary>
        /// A single call carries both the print and the payoff flags for a table's facture,
        /// together with the user, bank, printer name and POS amount.
        /// </summary>
        [OperationContract]
        Boolean PrintAndPayOffFacture(String deviceId, int tableID, bool doPrint,
                                    bool doPayoff, int userId, int bankId,
                                    string printerName, int bankPOSPrice);
        [OperationContract]
        Boolean PrintOrder(String deviceId, int tableID, bool isEdited);
        [OperationContract]
        bool ChangeTableOfFacture(String deviceId, int factureID, int tableID);
        [OperationContract]
        bool AreYouAlive(string deviceId, String ppcName);
        [OperationContract]
        PPCServerWCFService.BaseClasses.PpcSetting GetSettings(string deviceId, int userId);
        [OperationContract]
        string AreWaresAvailable(String deviceId, Facture factureInfo, bool isEdited);
        [OperationContract]
        PosPrinterCollection GetPrintersName();
        /// <summary>
        /// Messaging between waiter and table is keyed only by table id. GetMessageFromCustomer
        /// returns a MessageTable holding that id and its text, and ReceivedMessage sends back a
        /// received flag.
        /// </summary>
        [OperationContract]
        bool SendMessageForWaiter(int tableId, String message);
        [OperationContract]
        MessageTable GetMessageFromCustomer(int tableId);
        [OperationContract]
        bool ReceivedMessage(int tableId, bool isReceived);
    }
}
