/*
 * Declares the WCF service contract that a point-of-sale client calls to log in and out, read
 * tables, the menu, bank POS devices, reservations and members, save, print and pay off factures,
 * and send or read waiter and customer messages. It also declares two enums for table status and
 * description selection. None of the operations is marked one-way, so each one replies to its
 * caller. Data moves mostly as typed datasets and entity objects.
 */
using System;
using System.Collections.Generic;
using Zennenex.POS.Model.Members.EntityModels;
using PPCServerWCFService.BaseClasses;
using Zennenex.RabbitMQ.Common.Consumer;
using System.ServiceModel;
using Zennenex.RabbitMQ.Sender.DTO;

namespace PPCServerWCFService {
    /// <summary>
    /// Free is set to 0 and Busy to 1, so an int that holds a status converts back to one of these
    /// names by a cast.
    /// </summary>
    public enum TableStatus { Free = 0, Busy = 1 };
    /// <summary>
    /// Only the first member has a set value. The other two follow as 2 and 3, so no member is 0,
    /// and default(SelectDescriptionType) matches none of them.
    /// </summary>
    public enum SelectDescriptionType { AllDescriptions = 1, WareCategoryDescriptions, WareDescriptions };
    /// <summary>
    /// WCF publishes only the members marked [OperationContract], each under its method name or
    /// the Name the attribute gives (the two Logout overloads need two names).
    /// </summary>
    [ServiceContract]
    public interface IPPCService {

        #region login

        [OperationContract]
        DatasetUser GetUsers();

        [OperationContract]
        List<QueueName> GetQueueNames();

        /// <summary>
        /// Without the Name, both overloads would try to publish the same operation name, Logout,
        /// which WCF does not allow.
        /// </summary>
        [OperationContract(Name = "LogoutUser")]
        bool Logout(string username, string password);
        [OperationContract]
        bool Logout();

        #endregion

        #region facture
        [OperationContract]
        DatasetTable GetTableInfo();

        [OperationContract]
        int GetTableStatus(int tableId);

        [OperationContract]
        DatasetMenu GetMenu();

        [OperationContract]
        DataSetBankPos GetBankPOS();

        [OperationContract]
        Facture GetFactureById(int factureId);
        [OperationContract]
        DataSetMember SearchMembersWithPaging(string searchText);
        [OperationContract]
        int GetMemberIdByMobileMember(string mobileMember);
        [OperationContract]
        Member GetMemberByMobileNumber(string mobileMember);
        [OperationContract]
        Member EditMember(Member member);

        [OperationContract]
        Facture GetFactureByTableId(int tableId);

        [OperationContract]
        bool SaveFacture(DatasetFacture factureInfo, bool isEdited);

        [OperationContract]
        DatasetFacture.FactureSummaryDataTable SaveFactureForNewConsole(DatasetFacture factureInfo, bool isEdited, Guid currentTableToken);

        [OperationContract]
        DatasetReservation GetReservations();

        [OperationContract]
        bool PrintAndPayOffFacture(int tableId, bool doPrint, bool doPayoff, int userId, int bankId, string printerName, int bankPOSPrice, byte[] factureRowVersion);

        [OperationContract]
        bool PrintOrder(int tableId, bool isEdited, byte[] factureRowVersion);

        [OperationContract]
        string GetPrintOrderStringOnPacket(int tableId);

        [OperationContract]
        bool ChangeTableOfFacture(int factureId, int tableId);

        #endregion

        [OperationContract]
        bool AreYouAlive(string ppcName);

        [OperationContract]
        PpcSetting GetSettings(int userId);

        [OperationContract]
        string AreWaresAvailable(DatasetFacture factureInfo, bool isEdited);

        [OperationContract]
        List<string> GetPrintersName();

        /// <summary>
        /// This method has no OperationContract attribute, so WCF leaves it out of the published
        /// operations. A class that implements the interface must still provide it.
        /// </summary>
        bool BindFactureToReserve(int factureId, int reserveId);

        [OperationContract]
        bool SendMessageForWaiter(int tableId, string message);

        [OperationContract]
        bool DeleteMessageForWaiter(int messageId, int tableId);

        [OperationContract]
        List<MessageDto> GetAllMessageForWaiter();

        [OperationContract]
        string GetMessageFromCustomer(int tableId);
        [OperationContract]
        bool ReceivedMessage(int tableId, bool isReceived);

        [OperationContract]
        Guid ChangeTableToken(int tableId);
    }
}
