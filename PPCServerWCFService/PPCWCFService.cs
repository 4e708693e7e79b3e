/*
 * Serves remote order-taking clients over WCF. Reads of tables, menus, members and reservations
 * pass straight to PPCServerDatalayer. Saving, editing, printing and paying off a facture first
 * check table state, concurrent edits, print history, permissions and finished or low stock, then
 * call the invoice logic. After a print, payoff, reservation binding or table change, the table
 * status is recomputed and published so other clients see it. Static fields are shared by every
 * instance: the cached menu and table sets, the per-waiter table categories, and the queue
 * receiver that Logout disconnects.
 */
using FacturePrices;
using Ninject;
using PPCServerWCFService;
using PPCServerWCFService.BaseClasses;
using Zennenex.Infrastructure.BusinessLogic;
using Zennenex.Infrastructure.DependencyInjection;
using Zennenex.Infrastructure.Enums;
using Zennenex.POS.BusinessLogic.Console.Invoice;
using Zennenex.POS.BusinessLogic.Console.Order;
using Zennenex.POS.BusinessLogic.Console.Saloon;
using Zennenex.POS.DiscountController.Interface;
using Zennenex.POS.Entity;
using Zennenex.POS.Model.Delivery.EntityModels;
using Zennenex.POS.Model.LegacyInventory.EntityModels;
using Zennenex.POS.Model.Members.EntityModels;
using Zennenex.POS.Model.Sales.EntityModels;
using Zennenex.POS.Model.Sales.Enums;
using Zennenex.POS.NewBusiness.PermissionBusiness;
using Zennenex.POS.NewBusiness.Sale;
using Zennenex.POS.NewBusiness.Security;
using Zennenex.POS.PrintController;
using Zennenex.POS.PrintController.Strategies;
using Zennenex.POS.PrintController.Strategies.Facture;
using Zennenex.POS.Sales.Business.Shared;
using Zennenex.POS.SettingController.Business;
using Zennenex.RabbitMQ.Common.Consumer;
using Zennenex.RabbitMQ.Receiver;
using Zennenex.RabbitMQ.Receiver.Connections;
using Zennenex.Utility.LogManager;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using PrintController = Zennenex.POS.PrintController.PrintController;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Facture = Zennenex.POS.Model.Sales.EntityModels.Facture;

namespace PPCServerWCFService
{

    /// <summary>
    /// Each instance holds one session, while every static field below is shared by all instances
    /// and all client calls, so a change made there is seen across sessions.
    /// </summary>
    public class PPCWCFService : IPPCService
    {
        #region Fields
        
        /// <summary>
        /// Session used for permission and ownership checks; set by the constructor and replaced by
        /// Login when a login succeeds.
        /// </summary>
        Session _session;
        /// <summary>
        /// One entry per waiter user id, listing the table category ids that waiter covers; every
        /// read and write here locks on the list itself.
        /// </summary>
        private static List<TableCategoriesForWaiter> tableCategoriesForWaiters = new List<TableCategoriesForWaiter>();
        /// <summary>
        /// Last table set fetched by GetTableInfo. GetUserIdTableCategoriesForWaiters looks up
        /// table kinds here, so until GetTableInfo has run no table is found and no waiter receives
        /// messages.
        /// </summary>
        private static DatasetTable datasetTable = new DatasetTable();
        /// <summary>
        /// Receiver built by RabbitMQInitializer for the last user that asked for queue names; both
        /// Logout overloads disconnect it when it is not null.
        /// </summary>
        private static Configuration receiverConfiguration;
        private static Zennenex.RabbitMQ.Sender.Configuration sendConfiguration;
        /// <summary>
        /// Menu cached by GetMenu, which is its only assignment in this class.
        /// ConvertDatasetFactureToFacture reads wares and descriptions from it and loads it when it
        /// is still null, so a ware added after the last GetMenu call is not found there.
        /// </summary>
        public static DatasetMenu datasetMenu;

        #endregion

        #region Events

        /// <summary>
        /// Raised by SaveFactureForNewConsole when a new facture holds low-stock wares. A handler
        /// must set UserConfirmed on the arguments or the save is cancelled; with no handler
        /// attached the save is always cancelled in that case.
        /// </summary>
        public event LowInventoryConfirmationHandler OnLowInventoryConfirmation;
        public delegate void LowInventoryConfirmationHandler(object sender, LowInventoryConfirmationEventsArgs e);

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="PPCWCFService"/> class.
        /// </summary>
        /// <param name="session">The session.</param>
        public PPCWCFService(Session session)
        {
            _session = session;
        }
        #endregion Constructor

        #region Interface methods -WCF
        ///<inheritdoc/>
        public List<QueueName> GetQueueNames()
        {
            // Creates the queue receiver for the session's user and keeps it in the shared static
            // field; the result is that consumer's queue names.
            return RabbitMQInitializer(_session.UserId);
        }
        ///<inheritdoc/>
        public void CreateTableCategoriesForWaiter(int userId, List<int> tableCategoriesId)
        {
            // Replaces any earlier registration of the same user, so each user id appears at most
            // once. The lock makes the remove-then-add one step against other calls and against
            // the routing loop in GetUserIdTableCategoriesForWaiters.
            lock (tableCategoriesForWaiters)
            {
                TableCategoriesForWaiter removeModel = tableCategoriesForWaiters.FirstOrDefault(f => f.UserId == userId);
                if (removeModel != null)
                {
                    tableCategoriesForWaiters.Remove(removeModel);
                }
                removeModel = new TableCategoriesForWaiter(userId, tableCategoriesId);
                tableCategoriesForWaiters.Add(removeModel);
            }
        }

        ///<inheritdoc/>
        public DatasetTable GetTableInfo()
        {
            // Also refreshes the shared static table set that message routing reads.
            return datasetTable = PPCServerDatalayer.GetTableInfo();
        }

        ///<inheritdoc/>
        public int GetTableStatus(int tableID)
        {
            return PPCServerDatalayer.GetTableStatus(tableID);
        }

        ///<inheritdoc/>
        public DatasetMenu GetMenu()
        {
            // Also refreshes the shared static menu that facture conversion reads.
            return datasetMenu = PPCServerDatalayer.GetMenu();
        }
        ///<inheritdoc/>
        public DatasetMenu GetImage(int id)
        {
            return PPCServerDatalayer.GetImage(id);
        }

        ///<inheritdoc/>
        public List<Facture> GetMemberSummaryLastOrder(int id, int index, int take)
        {
            try
            {
                // Pages the member's factures by index and take, matching id as the member code;
                // every other filter is passed as null and the tip flag as false.
                return Invoice.GetFactures(
                                 fromDate: null,
                                 toDate: null,
                                 code: null,
                                 memberId: null,
                                 isPaidOff: null,
                                 isDeleted: null,
                                 providerId: null,
                                 garconId: null,
                                 isDebit: null,
                                 description: null,
                                 index: index,
                                 take: take,
                                 isDirectPaid: null,
                                 memberCode: id,
                                 factureId: null,
                                 orderId: null,
                                 memberNameCode: null,
                                 isTipExists: false,
                                 userId: null,
                                 sourceType: null
                                 );
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        ///<inheritdoc/>
        public DataSetBankPos GetBankPOS()

        {
            return PPCServerDatalayer.GetBankPOS();
        }

        ///<inheritdoc/>
        public BaseClasses.Facture GetFactureById(int factureID)
        {
            return PPCServerDatalayer.GetFactureById(factureID);
        }

        ///<inheritdoc/>
        public DataSetMember SearchMembersWithPaging(string SearchText)
        {
            return PPCServerDatalayer.SearchMembersWithPaging(SearchText);
        }

        ///<inheritdoc/>
        public int GetMemberIdByMobileMember(string mobileMember)
        {
            return PPCServerDatalayer.GetMemberIdByMobileMember(mobileMember);
        }

        ///<inheritdoc/>
        public Member GetMemberByMobileNumber(string mobileMember)
        {
            return PPCServerDatalayer.GetMemberByMobileNumber(mobileMember);
        }

        ///<inheritdoc/>
        public Member EditMember(Member member)
        {
            return PPCServerDatalayer.EditMember(member);
        }

        ///<inheritdoc/>
        public Member GetMemberById(int id)
        {
            return PPCServerDatalayer.GetMemberById(id);
        }

        ///<inheritdoc/>
        public byte[] ChangeMemberByTableId(int tableId, int memberId)
        {

            // The table must have a facture with both its facture set and its member set loaded;
            // otherwise the call fails before anything changes.
            BaseClasses.Facture facture = PPCServerDatalayer.GetFactureByTableId(tableId);
            if (facture == null || facture.DatasetFacture == null || facture.DataSetMember == null)
            {
                throw new Exception("سفارش موجود نمی باشد");
            }
            // The member is changed on the first FACTURE row of the table's facture.
            return PPCServerDatalayer.ChangeFactureMember(facture.DatasetFacture.FACTURE[0].FACTURE_ID, memberId);
        }

        ///<inheritdoc/>
        public BaseClasses.Facture GetFactureByTableId(int tableId)
        {
            return PPCServerDatalayer.GetFactureByTableId(tableId);
        }

        ///<inheritdoc/>
        public bool SaveFacture(DatasetFacture factureInfo, bool isEdited)
        {
            // Older save path. New and edited factures both get the conditional discount before
            // storage, which overwrites any percent the client sent.
            bool isSaved = false;
            int factureId = -1;
            int discountPercent = GetConditionalDiscountPercent(factureInfo);
            factureInfo.FACTURE[0].FACTURE_DAMPING_IN = discountPercent;
            if (!isEdited)
            {
                // A new facture is refused when its table already shows as busy, so this path
                // never opens a second facture on one table.
                if (GetTableStatus(factureInfo.FACTURE[0].FACTURE_OUTPUT_ID) == (int)TableStatus.Busy)
                {
                    throw new Exception("این میز دارای سفارش است.");
                }
                int id = 0;
                // On success the new id comes back through the ref argument, and the table status
                // is then recomputed for the new facture.
                if (PPCServerDatalayer.AddFacture(factureInfo, ref id))
                {
                    factureId = id;
                    isSaved = true;
                    Driver driver = null;
                    Invoice.FactureUpdateTableStatus(new Facture { Id = id, FactureOutputId = factureInfo.FACTURE[0].FACTURE_OUTPUT_ID }, ref driver, false);
                }
            }
            else
            {
                #region Check CanEditFacture
                // An edit is refused once the facture has been printed, unless the setting allows
                // editing after print.
                if (
                    !Services.CurrentSettings.CanEditFactureAfterPrintFacture 
                    &&
               
                    PPCServerDatalayer.GetPrintNumber(factureInfo.FACTURE[0].FACTURE_ID) > 0)
                {
                    throw new Exception("پس از چاپ فاکتور نمی توان فاکتور را ویرایش کرد");
                }
                // Without the edit-others permission, only the user stored on the facture may edit
                // it.
                if (
                    !Controller.GetService<IPermissionService>()
                    .HasThisPermission(_session.UserId, (int)PermissionConstant.PPCCan_EditFactureCreatedByOtherUsers)
                    && GetFactureById(factureInfo.FACTURE[0].FACTURE_ID).DatasetFacture.FACTURE[0].USERS_ID != _session.UserId
                    )
                {
                    throw new Exception("این فاکتور توسط شما ثبت نشده و نمی توانید آن را تغییر دهید");
                }

                if (factureInfo.FACTURE[0].FACTURE_ID > 0)
                {
                    // The stored revision is compared with the RowRevision the client sent; a true
                    // result rejects the edit before anything is written.
                    if (Invoice.CheckFactureConcurrency(new Facture { Id = factureInfo.FACTURE[0].FACTURE_ID, RowRevision = factureInfo.FACTURE[0].RowRevision }))
                    {
                        throw new Exception("محتوای این فاکتور تغییر کرده است، لطفا پس از انصراف دوباره تلاش نمایید");
                    }
                }
                #endregion

                if (PPCServerDatalayer.EditFacture(factureInfo))
                {
                    
                    factureId = factureInfo.FACTURE[0].FACTURE_ID;
                    isSaved = true;
                }
            }
            // Stored prices are recomputed for the saved facture before the inventory and
            // notification steps.
            FacturePricesControler.SetFacturePrice(factureId);

			
			// Inventory transactions run on a separate thread, so the call returns before they
			// finish and a failure there is only logged, never reported to the client.
			if (Services.CurrentSettings.IsInventoryTransactionForSaleFactureEnable)
            {
				//موجودی کم کم می شود
				var worker = new Thread(() =>
				{
					try { manageInventoryTransactions(isEdited, factureId); }
					catch (Exception ex) { Logger.SaveError(ex, typeof(PPCWCFService), System.Reflection.MethodBase.GetCurrentMethod()); }
				});
                worker.Start();
            }


            // The facture update notification is sent only when the WPF console setting is off.
            if (!Services.CurrentSettings.ShowWPFConsole) 
            {               
                NotificationServiceSender.NotifyFactureUpdate(factureId);
            }
            return isSaved;
        }

        ///<inheritdoc/>
        public DatasetFacture.FactureSummaryDataTable SaveFactureForNewConsole(DatasetFacture factureInfo, bool isEdited, Guid currentTableToken)
        {
			// Newer save path. Unlike SaveFacture it checks the table token, finished and
			// low-stock wares and line reductions, and it returns a summary row instead of a flag.
			var permissionService = Controller.GetService<IPermissionService>();
			var invoiceService = Controller.GetService<IInvoiceService>();
			var waiterService = Controller.GetService<IWaiterService>();
			int discountPercent = GetConditionalDiscountPercent(factureInfo);
            factureInfo.FACTURE[0].FACTURE_DAMPING_IN = discountPercent;
            // With isEdited true the conversion also reads the stored facture and rejects online
            // factures.
            var factureModel = ConvertDatasetFactureToFacture(factureInfo, isEdited);
            DatasetFacture existingFacture = null;
            bool isSaved = false;
            if (!isEdited)
            {
                // Guid.Empty means the table already has an order. Any other value must equal the
                // token this client obtained from ChangeTableToken, or the save is refused.
                var tableToken = Table.GetTableToken(factureInfo.FACTURE[0].FACTURE_OUTPUT_ID);
				
                if (tableToken == Guid.Empty)
                {
                    throw new Exception("این میز دارای سفارش است.");
				}
				if (currentTableToken != tableToken)
				{
					throw new Exception(".کاربر دیگری در حال ذخیره کردن فاکتور بر روی این میز می باشد");
				}

                if (factureModel!=null &&factureModel.FactureContainers!=null)
				{
                    // For a new facture every ware line is checked against finished stock.
                    CheckFinishedWares(factureModel);
				}



				// A false result blocks the save with the returned message. A true result with
				// hasLowInventoryWare set still needs confirmation through the event below.
				if (!Invoice.WareInventoryCanUpdateInvoice(factureModel, out string message, out bool hasLowInventoryWare))
				{
					throw new Exception(message);
				}
				if (hasLowInventoryWare)
				{
					var args = new LowInventoryConfirmationEventsArgs(factureModel,message);
					this.OnLowInventoryConfirmation?.Invoke(this, args);
					// The event is tested after invoking it because a null event means no handler
					// could have confirmed.
					if (this.OnLowInventoryConfirmation == null || !args.UserConfirmed)
					{
						throw new OperationCanceledException();
					}
				}

                // Kitchen monitor data is saved after creation, using factureModel.Id as it stands
                // after CreateNewInvoice.
                Invoice.CreateNewInvoice(factureModel);
                Invoice.KitchenMonitor.SaveKitchenMonitorData(factureModel.Id);
                isSaved = true;
            }
            else
            {
                #region check Edit Facture
                // Edit checks run against the stored invoice, not the client's copy.
                var facture = invoiceService.GetInvoiceById(_session, factureInfo.FACTURE[0].FACTURE_ID, null);
                if (facture == null)
                {
                    throw new Exception("این سفارش موجود نمی باشد");
                }
                if (!Services.CurrentSettings.CanEditFactureAfterPrintFacture && PPCServerDatalayer.GetPrintNumber(facture.FACTURE_ID) > 0)
                {
                    throw new Exception("پس از چاپ فاکتور نمی توان فاکتور را ویرایش کرد");
                }
                // The owner is the user of the waiter in FACTURE_OUTPUT_DELIVEREDBY_ID when that
                // is set, otherwise USERS_ID; anyone else needs the edit-others permission.
                bool hasPermissionToEditOtherUserData = permissionService.HasThisPermission(_session.UserId, (int)PermissionConstant.PPCCan_EditFactureCreatedByOtherUsers);
				//فروشنده
                if ((facture.FACTURE_OUTPUT_DELIVEREDBY_ID.HasValue ? waiterService.GetWaiterById(_session, facture.FACTURE_OUTPUT_DELIVEREDBY_ID.Value).UserId : facture.USERS_ID) != _session.UserId && !hasPermissionToEditOtherUserData)
                {
                    throw new Exception("این فاکتور توسط شما ثبت نشده و نمی توانید آن را تغییر دهید");
                }
                #endregion
                // The stored facture is converted with the same rules so the old and new models
                // can be compared line by line.
                existingFacture = GetFactureById(factureInfo.FACTURE[0].FACTURE_ID).DatasetFacture;
                
				var existingFactureModel = ConvertDatasetFactureToFacture(existingFacture, isEdited);

                if (factureModel!=null && factureModel.FactureContainers!=null && existingFactureModel!=null && existingFactureModel.FactureContainers!=null)
				{
                    // On edit only changed lines are checked for finished stock; see
                    // CheckFinishedWares for the matching rule.
                    CheckFinishedWares(factureModel,existingFactureModel);
				}

				// Throws when any ware's total quantity would drop and the session user lacks the
				// reduce permission.
				CanReduceFactureContainer(factureModel, existingFactureModel, permissionService);

                try
                {
                    // The user recorded for the edit comes from the client's USERS_ID column, not
                    // from the session.
                    var userId = Convert.ToInt32(factureInfo.FACTURE.Rows[0]["USERS_ID"]);
					// Conversion resets both print counters to zero, so the stored counts are
					// copied back and the print history survives the edit.
					factureModel.FacturePrintCount = existingFactureModel.FacturePrintCount;
					factureModel.TotalPrint = existingFactureModel.TotalPrint;
					Invoice.EditWithContainers(newFacture: factureModel, originalInvoice: existingFactureModel, userId: userId, isWareInventoryControlEnabled : true);
                    Invoice.KitchenMonitor.UpdateKitchenMonitorData(factureInfo.FACTURE[0].FACTURE_ID);
                    isSaved = true;
                }
                catch (Exception ex)
                {
                    throw ex;
                }              
            }

			var result = new DatasetFacture.FactureSummaryDataTable();

            if (isSaved)
            {
                // For an edit the reported date is the original FACTURE_TIMEDATE_DT of the stored
                // row; for a new facture it is the model's date. RowRevision is returned so the
                // client can send it with its next concurrency-checked call.
                result.AddFactureSummaryRow(factureModel.Id, factureModel.TotalPrice.Value, isEdited? System.Convert.ToDateTime(existingFacture.FACTURE.Rows[0]["FACTURE_TIMEDATE_DT"]):factureModel.Date.Value, isSaved, factureModel.RowRevision);
            }
            else
            {
                // An id and price of -1 mark an unsaved facture in the summary.
                result.AddFactureSummaryRow(-1, -1, DateTime.Now, isSaved, rowRevision: null);
            }

            return result;
        }

        /// <summary>
        /// Rejects an edit that lowers any ware's total quantity unless the session user has the
        /// reduce permission. Quantities are summed per ware over all lines and compared by
        /// absolute value. Example: stored lines of 2 and 1 for ware 5 total 3; an edit that leaves
        /// one line of 2 gives 2 &lt; 3 and throws, and removing the ware gives 0 and also throws.
        /// Wares found only in the new facture are not checked, and nothing happens when either
        /// facture or its containers are null.
        /// </summary>
        private void CanReduceFactureContainer(Facture currentFacture, Facture sourceFacture, IPermissionService permissionService)
		{
			if (currentFacture!= null && currentFacture.FactureContainers!=null &&
                sourceFacture!= null && sourceFacture.FactureContainers != null)
			{
				var canReduceFactureContainer = permissionService.HasThisPermission(_session.UserId, (int)PermissionConstant.CanReduceFactureContainer);

				if (!canReduceFactureContainer)
				{
					foreach (var item in sourceFacture.FactureContainers)
                    {
                        var currentQuantity = currentFacture.FactureContainers.Where(fc => fc.WareId == item.WareId)?.Sum(fc => fc.Quantity);
                        var sourceQuantity = sourceFacture.FactureContainers?.Where(fc => fc.WareId == item.WareId)?.Sum(fc => fc.Quantity);
                        if (currentQuantity == null || Math.Abs(currentQuantity ?? 0) < Math.Abs(sourceQuantity ?? 0))
                        {
                            throw new Exception("شما مجوز کم کردن محصولات فاکتور را ندارید");
                        }
                    }
				}
			}

			
		}

		/// <summary>
		/// Asks the menu logic which wares are finished and throws naming them. Without an existing
		/// facture every line's ware is checked. With one, a line is checked only when the stored
		/// facture has no line for the same ware with the same absolute quantity. Example: stored
		/// ware 3 qty 2 and ware 8 qty 1, new ware 3 qty 2 and ware 8 qty 2: only ware 8 is
		/// checked. A null ware id is sent as 0.
		/// </summary>
		private void CheckFinishedWares(Facture facture,Facture existingFacture =null)
		{
			
			List<int> waresList = new List<int>();
			if (existingFacture == null)
			{
				if (facture.FactureContainers.Count > 0)
				{
					
					waresList = facture.FactureContainers.Select(p => p.WareId.GetValueOrDefault()).ToList();
				}
			}
			else
			{
				foreach (var item in facture.FactureContainers)
				{
					var container = existingFacture.FactureContainers.Where(fc => fc.WareId == item.WareId && Math.Abs(fc.Quantity ?? 0) == Math.Abs(item.Quantity??0)).FirstOrDefault();
					if (container == null)
					{
						waresList.Add(item.WareId.GetValueOrDefault());
					}
				}
			}
			if (waresList.Count > 0)
			{
				List<string> itemToCheckFinishWare;
				// The ids go as one comma-joined string, for example "3,8"; the result holds the
				// names of the finished wares.
				itemToCheckFinishWare = Menu.Food.IsExistsFinishWare(String.Join(",", waresList));
				if (itemToCheckFinishWare != null && itemToCheckFinishWare.Count > 0)
				{
					throw new Exception(" موجودی  محصولات " + String.Join("، ", itemToCheckFinishWare) + " به اتمام رسیده است ");
				}
			}
		}

		///<inheritdoc/>

		public int CreateMember(DataSetMember dataSetMember)
        {
            try
            {
                // Builds an active member from the first Member row, using the mobile number as
                // the mobile, as the tell and as the single phone entry, and returns the new
                // member's id.
                Member memberModel = new Member();

                memberModel.Mobile = dataSetMember.Member[0].MEMBER_MOBILE_VC;
                memberModel.Tell = dataSetMember.Member[0].MEMBER_MOBILE_VC;
                memberModel.Name = dataSetMember.Member[0].MEMBER_NAME_VC;
                
                
                memberModel.MemberKindId = 1;
                memberModel.IsActive = true;
                memberModel.MemberPhones = new List<MemberPhone>
                {
                    new MemberPhone
                    {
                        Phone = memberModel.Mobile,
                        PhoneType =1
                    }
                };
                return Zennenex.POS.BusinessLogic.Console.Member.Member.AddMember(memberModel).Id;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
      
        ///<inheritdoc/>
        public Facture ConvertDatasetFactureToFacture(DatasetFacture factureInfo, bool isEdited)
        {
            try
            {
                // For an edit the stored facture is read first; its stored fields are later kept
                // over client values, and online factures cannot be edited.
                Facture facture=null;
				if (isEdited)
				{
					int facId = Convert.ToInt32(factureInfo.FACTURE.Rows[0]["FACTURE_ID"]);
					facture= Controller.GetService<IFactureService>().GetSingle(f=>f.Id== facId);
					if (facture.SourceTypeId == (int)PaymentType.Online)
					{
						throw new Exception("امکان ویرایش فاکتور انلاین وجود ندارد ");
					}
				}

				// Header values come from the first FACTURE row; a null MEMBER_ID becomes member
				// 1.
				Facture model = new Facture()
                {
                    Id = Convert.ToInt32(factureInfo.FACTURE.Rows[0]["FACTURE_ID"]),
                    Descriptions = (factureInfo.FACTURE.Rows[0]["FACTURE_DESCRIPTION_VC"]).ToString(),
                    KitchenDescription = (factureInfo.FACTURE.Rows[0]["Facture_kitchenDescription_VC"]).ToString(),
                    FactureOutputId = Convert.ToInt32(factureInfo.FACTURE.Rows[0]["FACTURE_OUTPUT_ID"]),
                    TotalPrice = System.Convert.ToInt32(factureInfo.FACTURE.Rows[0]["FACTURE_TOTAL_PRICE_IN"]),
                    TotalPrint = Convert.ToInt32(factureInfo.FACTURE.Rows[0]["FACTURE_Total_PRINT_NO_IN"]),
                    MemberId = factureInfo.FACTURE.Rows[0]["MEMBER_ID"] is DBNull ? 1 : Convert.ToInt32(factureInfo.FACTURE.Rows[0]["MEMBER_ID"]),
                    GuestCount = Convert.ToInt32(factureInfo.FACTURE.Rows[0]["GuestCount"]),
                };
                
                // On edit, flags, payment parts, tax settings, garcon and user are copied from the
                // stored facture, so client values for them are ignored; the tax percent is
                // cleared.
                if (isEdited && facture is object)
                {
                    model.ServiceKind = facture.ServiceKind;
                    model.ExtraPaymentPrice = facture.ExtraPaymentPrice;
                    model.WareDefaultDiscountTotalPrice = facture.WareDefaultDiscountTotalPrice;
                    model.PaidOffByBankPosPrice = facture.PaidOffByBankPosPrice;
                    model.PaidOffByCompanyCardPrice = facture.PaidOffByCompanyCardPrice;
                    model.EarnestMoneyPrice = facture.EarnestMoneyPrice;
                    model.DeliveryPaymentPrice = facture.DeliveryPaymentPrice;
                    model.TaxPercent = null;
                    model.IsDeleted = facture.IsDeleted;
                    model.FinancialYearId = facture.FinancialYearId;
                    model.IsPaidOff = facture.IsPaidOff;
                    model.IsDebit = facture.IsDebit;
                    model.IsDelivered = facture.IsDelivered;
                    model.ServiceTaxPercent = facture.ServiceTaxPercent;
                    model.IsSavedForAccounting = facture.IsSavedForAccounting;
                    model.HasDiscountGroup = facture.HasDiscountGroup;
                    model.DriverSharePrice = facture.DriverSharePrice;
                    model.GarconId = facture.GarconId;
                    model.UserId = facture.UserId;

                    // The client's discount replaces the stored one only when the client sent a
                    // nonzero price or percent. Example: percent 0 and price 0 keep the stored 10
                    // percent, while percent 5 replaces it and also takes the client's price, even
                    // when that price is 0.
                    if (Convert.ToInt32(factureInfo.FACTURE.Rows[0]["FACTURE_DAMPING_PRICE_IN"]) > 0 ||
                        Convert.ToInt32(factureInfo.FACTURE.Rows[0]["FACTURE_DAMPING_IN"]) > 0)
                    {
                        model.DiscountPercent = Convert.ToInt32(factureInfo.FACTURE.Rows[0]["FACTURE_DAMPING_IN"]);
                        model.DiscountPrice = Convert.ToInt32(factureInfo.FACTURE.Rows[0]["FACTURE_DAMPING_PRICE_IN"]);
                    }
                    else
                    {
                        model.DiscountPercent = facture.DiscountPercent;
                        model.DiscountPrice = facture.DiscountPrice;                      
                    }
                    model.SourceTypeId = facture.SourceTypeId;
                    model.DiscountSourceTypeId = facture.DiscountSourceTypeId;
                    model.Tip = facture.Tip;
                }
                else
                {
                    // A new facture is an in-salon, unpaid cashier facture in the active financial
                    // year, using the current service percent, no garcon, and all extra amounts
                    // set to zero.
                    model.UserId = Convert.ToInt32(factureInfo.FACTURE.Rows[0]["USERS_ID"]);
                    model.DiscountPercent = Convert.ToInt32(factureInfo.FACTURE.Rows[0]["FACTURE_DAMPING_IN"]);
                    model.ServiceKind = ServiceType.InSaloon;
                    model.ExtraPaymentPrice = 0;
                    model.WareDefaultDiscountTotalPrice = 0;
                    model.PaidOffByBankPosPrice = 0;
                    model.PaidOffByCompanyCardPrice = 0;
                    model.EarnestMoneyPrice = 0;
                    model.DeliveryPaymentPrice = 0;
                    model.TaxPercent = null;
                    model.IsDeleted = false;
                    model.FinancialYearId = Services.AccountingSettings.ActiveFinancialYearID;
                    model.IsPaidOff = false;
                    model.IsDebit = false;
                    model.IsDelivered = false;
                    model.ServiceTaxPercent = Services.CurrentSettings.ServicePercent0;
                    model.IsSavedForAccounting = false;
                    model.HasDiscountGroup = false;
                    model.DriverSharePrice = 0;
                    model.GarconId = null;
                    model.SourceTypeId = (int)FactureSourceType.Cachier;
                }
                // Print counters always start at zero here; SaveFactureForNewConsole copies the
                // stored counts back for edits.
                model.OrderPrintCount = 0;
                model.FacturePrintCount = 0;
                // RowRevision is carried over only when the client row has one, for the later
                // concurrency check.
                if (!factureInfo.FACTURE[0].IsRowRevisionNull())
                {
                    model.RowRevision = (byte[])factureInfo.FACTURE.Rows[0]["RowRevision"];
                }

				// Loads the shared menu on the first conversion if no one has fetched it yet.
				if (datasetMenu == null)
				{
					GetMenu();
				}
                
               
                // Client lines that share ware, unit price, the same set of description ids and
                // the same text description are merged into one container by adding their
                // quantities. Example: two rows of ware 4 at 20000, each qty 1 with description
                // ids {2} and no text, become one container of qty 2. A merged row adds no
                // description rows of its own.
                foreach (DatasetFacture.FACTURE_CONTAINERRow item in factureInfo.FACTURE_CONTAINER)
                {
                    // A ware missing from the cached menu aborts the whole conversion.
                    var ware = datasetMenu.WARE.FirstOrDefault(f => f.WARE_ID == Convert.ToInt32(item["WARE_ID"]));
                    if (ware == null)
                    {
                        throw new ApplicationException(" به دلیل عدم بروزرسانی محصولات منو سفارش گیر، برنامه سفارشگیر گارسون را بسته، و دوباره باز کنید");
                    }
                    FactureContainer container;
                    // Description ids are compared as sorted sequences, so their order in the rows
                    // does not matter.
                    var existed = model.FactureContainers.Where(i => i.WareId == item.WARE_ID && i.UnitPrice == item.FACTURE_CONTAINER_WARE_PRICE_IN)?
												.Where(s => item.GetFACTURE_CONTAINER_DESCRIPTIONRows().Select(i => i.DESCRIPTION_ID).OrderBy(i => i).SequenceEqual(s.FactureContainerDescriptions.Select(i => i.DescriptionId).OrderBy(i => i)) &&
															item.GetFACTURE_CONTAINER_DESCRIPTIONRows().Count() == s.FactureContainerDescriptions.Count &&
															(item.FACTURE_CONTAINER_DESCRIPTION_VC ?? "") == (s.Descriptions ?? "")).FirstOrDefault();

					if (existed != null)
                    {
						existed.Quantity += item.FACTURE_CONTAINER_WARE_QUANTITY_VC;
					}
                    else
                    {
						// The container keeps the client's row ids and takes ware details from the
						// cached menu, with the default menu id and no category discount.
						container = new FactureContainer
						{
							Id = Convert.ToInt32(item["FACTURE_CONTAINER_ID"]),
							FactureId = Convert.ToInt32(item["FACTURE_ID"]),
							Descriptions = item["FACTURE_CONTAINER_DESCRIPTION_VC"].ToString(),
							Quantity = Convert.ToDouble(item["FACTURE_CONTAINER_WARE_QUANTITY_VC"]),
							RowNumber = Convert.ToInt32(item["FACTURE_CONTAINER_ROW"]),
							UnitPrice = Convert.ToInt32(item["FACTURE_CONTAINER_WARE_PRICE_IN"]),
							WareId = Convert.ToInt32(item["WARE_ID"]),
							MenuId = Services.CurrentSettings.DefaultMenuId,
							Ware = new Ware
							{
								Id = ware.WARE_ID,
								Name = ware.WARE_NAME_VC,
								IsActive = ware.WARE_ACTIVE_BL,
								UseFactureServiceTax = ware.UseFactureServiceTax,
								UseFactureTax = ware.UseFactureTax,
								TaxPercent = ware.TaxPercent,
								UseWareTransactions = ware.WARE_USE_WARE_TRANSACTION_BL,
								DefaultWareCategoryDiscountPercent = 0
							}
						};
						// Description rows are attached by matching FACTURE_CONTAINER_ID, with
						// names and prices taken from the cached menu.
						foreach (DatasetFacture.FACTURE_CONTAINER_DESCRIPTIONRow itemDESCRIPTIONRow in factureInfo.FACTURE_CONTAINER_DESCRIPTION)
                        {
                            if (Convert.ToInt32(item["FACTURE_CONTAINER_ID"]) == Convert.ToInt32(itemDESCRIPTIONRow["FACTURE_CONTAINER_ID"]))
                            {
                                var description = datasetMenu.DESCRIPTION.FirstOrDefault(f => f.DESCRIPTION_ID == Convert.ToInt32(itemDESCRIPTIONRow["DESCRIPTION_ID"]));
                                FactureContainerDescription containerDescription = new FactureContainerDescription
                                {
                                    Id = Convert.ToInt32(itemDESCRIPTIONRow["FACTURE_CONTAINER_DESCRIPTION_ID"]),
                                    DescriptionId = Convert.ToInt32(itemDESCRIPTIONRow["DESCRIPTION_ID"]),
                                    FactureContainerId = Convert.ToInt32(itemDESCRIPTIONRow["FACTURE_CONTAINER_ID"]),
                                    Description = new Description()
                                    {
                                        Id = description.DESCRIPTION_ID,
                                        Name = description.DESCRIPTION_VC,
                                        Price =description.DESCRIPTION_PRICE_IN,
                                    }
                                };
                                container.FactureContainerDescriptions.Add(containerDescription);
                            }
                        }
                        model.FactureContainers.Add(container);
                    }
                }
                // Totals are computed by the invoice logic from the assembled model before it is
                // returned.
                model = Invoice.CalculateTotalPayment(model,true,true); 
                return model;
            }
            catch (Exception ex)
            {
                // Any failure, including the checks above, is rethrown as an ApplicationException
                // with this prefix, so callers see one exception type.
                throw new ApplicationException(" ---ConvertDatasetFactureToFacture--- " + ex.Message);
            }
        }

        ///<inheritdoc/>
        public DatasetReservation GetReservations()
        {
            return PPCServerDatalayer.GetReservations();
        }

        ///<inheritdoc/>
        public bool PrintAndPayOffFacture(int tableId, bool doPrint, bool doPayoff, int userId, int bankId, string printerName, int bankPOSPrice, byte[] factureRowVersion)
        {
            // Prints, pays off, or does both for the facture open at the table. Returns false when
            // the facture set has no FACTURE row, and true after the requested steps.
            var factureInfo = PPCServerDatalayer.GetFactureByTableId(tableId);
            var facture = factureInfo.DatasetFacture;
            if (facture == null)
            {
                throw new Exception("سفارش موجود نمی باشد");
            }
            if (facture.FACTURE.Rows.Count == 0)
            {
                return false;
            }
            int factureId = facture.FACTURE[0].FACTURE_ID;
            if (factureId > 0)
            {
                // The client's row version must still match the stored one, or nothing is printed
                // or paid.
                if (Invoice.CheckFactureConcurrency(new Facture { Id = factureId, RowRevision = factureRowVersion }))
                {
                    throw new Exception("محتوای این فاکتور تغییر کرده است، لطفا پس از انصراف دوباره تلاش نمایید");
                }
            }           
            if (doPrint)
            {
                // The print counter is raised before printing, so the table status recomputed next
                // already counts this print.
                PPCServerDatalayer.IncreaseFacturePrintNumber(factureId);

				try
				{
					// Table status is refreshed from the stored summary; a failure here is logged
					// and does not stop the print.
					var f = PPCServerDatalayer.GetFacturePrintAndPayoffSummary(factureId);
					var facModel = new Facture
					{
						Id = f.FactureId,
						IsPaidOff = f.IsPaidOff,
						FacturePrintCount = f.FacturePrintCount,
						TotalPrint = f.TotalPrint,
						ServiceKind = (ServiceType)f.ServiceKind,
						FactureOutputId = f.FactureOutputId,
						IsDeleted = f.IsDeleted,
						IsDebit = f.IsDebit
					};
					Driver driver = null;
					var table = Invoice.FactureUpdateTableStatus(facModel, ref driver, changeDeliveryTableStatus: true);
					Invoice.FacturePublishTableStatus(facModel, table);
				}
				catch (Exception ex)
				{
					Logger.SaveError(ex, typeof(PPCWCFService), System.Reflection.MethodBase.GetCurrentMethod());
				}

				PrintController printController = new PrintController(factureId);
                // The chosen names are stored in Settings.FacturePrinterNames before printing. A
                // named printer also turns on direct print, while an empty name falls back to the
                // configured invoice printers.
                if (!string.IsNullOrEmpty(printerName))
                {
                    Settings.FacturePrinterNames = printerName;
                    printController.SetIsDirectPrint(true);
                }
                else
                {
                    Settings.FacturePrinterNames = Services.CurrentSettings.InvoicePrinters;
                    printController.SetIsDirectPrint(false);
                }
                printController.PrintFacture(false);
            }
            if (doPayoff)
            {

                // Payoff stores the paying user, bank and POS amount, then refreshes the table
                // status the same way as printing.
                PPCServerDatalayer.SetFacturePaidOff(factureId, userId, bankId, bankPOSPrice);
				try
				{
					var f = PPCServerDatalayer.GetFacturePrintAndPayoffSummary(factureId);
					var facModel = new Facture
					{
						Id = f.FactureId,
						IsPaidOff = f.IsPaidOff,
						FacturePrintCount = f.FacturePrintCount,
						TotalPrint = f.TotalPrint,
						ServiceKind = (ServiceType)f.ServiceKind,
						FactureOutputId = f.FactureOutputId,
						IsDeleted = f.IsDeleted,
						IsDebit = f.IsDebit
					};
					Driver driver = null;
					var table = Invoice.FactureUpdateTableStatus(facModel, ref driver, changeDeliveryTableStatus: true);
					Invoice.FacturePublishTableStatus(facModel, table);
				}
				catch (Exception ex)
				{
					Logger.SaveError(ex, typeof(PPCWCFService), System.Reflection.MethodBase.GetCurrentMethod());
				}
			}
            
            return true;
        }

        ///<inheritdoc/>
        public bool PrintOrder(int tableID, bool isEdited, byte[] factureRowVersion)
        {
            // Prints the kitchen order for the table's facture after the same existence and row
            // version checks as PrintAndPayOffFacture.
            BaseClasses.Facture facture = PPCServerDatalayer.GetFactureByTableId(tableID);
            if (facture == null || facture.DatasetFacture == null || facture.DataSetMember == null)
            {
                throw new Exception("سفارش موجود نمی باشد");
            }
            int factureId = facture.DatasetFacture.FACTURE[0].FACTURE_ID;
            if (factureId > 0)
            {
                if (Invoice.CheckFactureConcurrency(new Facture { Id = factureId, RowRevision = factureRowVersion }))
                {
                    throw new Exception("محتوای این فاکتور تغییر کرده است، لطفا پس از انصراف دوباره تلاش نمایید");
                }
            }
            // The order print counter, not the facture counter, is raised, before the table status
            // refresh.
            PPCServerDatalayer.IncreaseOrderPrintNumber(factureId);
			try
			{
				var f = PPCServerDatalayer.GetFacturePrintAndPayoffSummary(factureId);
				var facModel = new Facture
				{
					Id = f.FactureId,
					IsPaidOff = f.IsPaidOff,
					FacturePrintCount = f.FacturePrintCount,
					TotalPrint = f.TotalPrint,
					ServiceKind = (ServiceType)f.ServiceKind,
					FactureOutputId = f.FactureOutputId,
					IsDeleted = f.IsDeleted,
					IsDebit = f.IsDebit
				};
				Driver driver = null;
				var table = Invoice.FactureUpdateTableStatus(facModel, ref driver, changeDeliveryTableStatus: true);
				Invoice.FacturePublishTableStatus(facModel, table);
			}
			catch (Exception ex)
			{
				Logger.SaveError(ex, typeof(PPCWCFService), System.Reflection.MethodBase.GetCurrentMethod());
			}


			// The edit status stored for the facture is passed to the order print.
			var editMode = Invoice.GetOrderEditStatus(factureId);

			var printController = new PrintController(factureId);
			printController.PrintOrder(editMode, true);
			return true;
        }

        ///<inheritdoc/>
        public string GetPrintOrderStringOnPacket(int tableId)
        {
            // Builds printable content for the client instead of printing. It still raises the
            // facture print counter and refreshes the table status, but does no row version check.
            BaseClasses.Facture facture = PPCServerDatalayer.GetFactureByTableId(tableId);
            if (facture == null || facture.DatasetFacture == null || facture.DataSetMember == null)
            {
                throw new Exception("سفارش موجود نمی باشد");
            }
            int factureId = facture.DatasetFacture.FACTURE[0].FACTURE_ID;
            PPCServerDatalayer.IncreaseFacturePrintNumber(factureId);
			try
			{
				var f = PPCServerDatalayer.GetFacturePrintAndPayoffSummary(factureId);
				var facModel = new Facture
				{
					Id = f.FactureId,
					IsPaidOff = f.IsPaidOff,
					FacturePrintCount = f.FacturePrintCount,
					TotalPrint = f.TotalPrint,
					ServiceKind = (ServiceType)f.ServiceKind,
					FactureOutputId = f.FactureOutputId,
					IsDeleted = f.IsDeleted,
					IsDebit = f.IsDebit
				};
				Driver driver = null;
				var table = Invoice.FactureUpdateTableStatus(facModel, ref driver, changeDeliveryTableStatus: true);
				Invoice.FacturePublishTableStatus(facModel, table);
			}
			catch (Exception ex)
			{
				Logger.SaveError(ex, typeof(PPCWCFService), System.Reflection.MethodBase.GetCurrentMethod());
			}


			var printController = new PrintController(factureId);
			string packetDataPacket = "";
			 
			// The custom invoice setting selects the custom strategy; both strategies render from
			// the same print context.
			if (Services.CurrentSettings.PDAUsedCustomInvoice)
			{
                packetDataPacket = printController.GetPrintStrategyPacketPcString64(new PocketPCCustomFacturePrintStrategy(printController.GetContext()));
            }
            else
            {
                packetDataPacket = printController.GetPrintStrategyPacketPcString64(new PacketPcPrintStrategy(printController.GetContext()));
            }





            return packetDataPacket;
        }

        ///<inheritdoc/>
        public bool ChangeTableOfFacture(int factureID, int tableId)
        {
            // Ids below 1, and ids the summary does not return, are refused with the same message.
            if (factureID < 1)
            {
                throw new Exception("سفارش موجود نمی باشد");
            }
            var f = PPCServerDatalayer.GetFacturePrintAndPayoffSummary(factureID);
            if (f == null || f.FactureId < 1)
            {
                throw new Exception("سفارش موجود نمی باشد");
            }
            var facModel = new Facture
            {
                Id = f.FactureId,
                IsPaidOff = f.IsPaidOff,
                FacturePrintCount = f.FacturePrintCount,
                TotalPrint = f.TotalPrint,
                ServiceKind = (ServiceType)f.ServiceKind,
                FactureOutputId = f.FactureOutputId,
                IsDeleted = f.IsDeleted,
                IsDebit=f.IsDebit
            };
            // Moves the facture to tableId; the kitchen is told about the move only when that
            // setting is on.
            Table.ChangeTableOfFacture(new List<Facture> { facModel }, tableId, true);
            if (Services.CurrentSettings.NotifyKitchenOnChangedTable)
            {
                PrintController printController = new PrintController(facModel.Id);
                printController.NotifyKitchenOnChangedTable(true);
            }
            return true;
        }

        ///<inheritdoc/>
        public bool AreYouAlive(string ppcName)
        {
            // Liveness check for clients; ppcName is not used and the result is always true.
            return true;
        }



        #endregion Interface Methods - WCF

        #region Methods
        /// <summary>
        /// Adds up the active conditional discounts. Example: a price-based 10 percent from 500000,
        /// with a wares total of 600000, gives 10; an active date window of 5 percent that contains
        /// now makes 15. Both window ends are exclusive.
        /// </summary>
        private int GetConditionalDiscountPercent(DatasetFacture factureInfo)
        {
            int discountPercent = 0;
            int waresPrice = GetFactureWaresPrice(factureInfo);
            if (Services.CurrentSettings.PriceBasedDiscountIsActive && waresPrice >= Services.CurrentSettings.PriceBasedDiscountMinPrice)
            {
                discountPercent += Services.CurrentSettings.PriceBasedDiscountPercent;
            }
            if (Services.CurrentSettings.DateBasedDiscountIsActive && Services.CurrentSettings.DateBasedDiscountFromDate < DateTime.Now && DateTime.Now < Services.CurrentSettings.DateBasedDiscountToDate)
            {
                discountPercent += Services.CurrentSettings.DateBasedDiscountPercent;
            }
            return discountPercent;
        }

        /// <summary>
        /// Sums quantity times unit price over every container row in double and truncates once at
        /// the end. Example: 2 × 15000 plus 0.5 × 30000 gives 45000.
        /// </summary>
        private int GetFactureWaresPrice(DatasetFacture factureInfo)
        {
            double price = 0;
            for (int j = 0; j < factureInfo.FACTURE_CONTAINER.Rows.Count; j++)
            {
                price += factureInfo.FACTURE_CONTAINER[j].FACTURE_CONTAINER_WARE_QUANTITY_VC * factureInfo.FACTURE_CONTAINER[j].FACTURE_CONTAINER_WARE_PRICE_IN;
            }
            return (int)price;
        }

        ///<inheritdoc/>
        public PPCServerWCFService.BaseClasses.PpcSetting GetSettings(int userId)
        {
            // Permission flags are computed for the userId argument, not for the session's user;
            // the remaining flags come from stored settings.
            var permissionService = Controller.GetService<PermissionService>();
            PpcSetting ppcSetting = new PpcSetting();
            ppcSetting.UserCanPayoffFacture = permissionService.HasThisPermission(userId, (int)PermissionConstant.PPCCan_PayoffFacture);
			ppcSetting.UserCanReserve = permissionService.HasThisPermission(userId, (int)PermissionConstant.PPCCan_CreateReservation);
			ppcSetting.UserCanPrintFacture = permissionService.HasThisPermission(userId, (int)PermissionConstant.PPCCan_PrintFacture);
			ppcSetting.UserCanPrintKitchenFacture = permissionService.HasThisPermission(userId, (int)PermissionConstant.PPCCan_PrintKitchenFacture);
			ppcSetting.UserCanPrintAndPayoffFacture = permissionService.HasThisPermission(userId, (int)PermissionConstant.PPCCan_PrintAndPayoffFacture);
			ppcSetting.UserCanDecreaseFactureOnEdit = permissionService.HasThisPermission(userId, (int)PermissionConstant.CanReduceFactureContainer);
			ppcSetting.UserCanIncAndDecreaseFactureOnEdit = permissionService.HasThisPermission(userId, (int)PermissionConstant.CanIncrementAndDecreaseFactureContainer);
			ppcSetting.IsMultiPriceActive = PPCServerDatalayer.GetSettingBoolValue((int)PostSymbolsEnum.EnableMultiPriceForWares, false);
            ppcSetting.CanSaleFinishedWare = PPCServerDatalayer.GetSettingBoolValue((int)PostSymbolsEnum.CanSaleFinishedWaresInPPCWCF, true);
            ppcSetting.IsWareInventoryActive = PPCServerDatalayer.GetSettingBoolValue((int)PostSymbolsEnum.IsWareInventoryActive, false);
			ppcSetting.IsChangeTable = permissionService.HasThisPermission(userId , (int)PermissionConstant.CanChangeFactureTable);
            ppcSetting.RestaurantName = PPCServerDatalayer.GetSettingStringValue((int)PostSymbolsEnum.AppNameForPPC);
            return ppcSetting;

        }

        ///<inheritdoc/>
        public string AreWaresAvailable(DatasetFacture factureInfo, bool isEdited)
        {
            // Quantities are first summed per ware. A new facture is checked as an insert, and an
            // edit against its stored lines via the facture id. The result is whatever text the
            // data layer writes, and stays empty when it writes nothing.
            string retval = string.Empty;
            var wareQuantities = GetCurrentFactureWareQuantities(factureInfo);
            if (!isEdited)
            {
                PPCServerDatalayer.AreWaresAvailableForInsert(wareQuantities, ref retval);
            }
            else
            {
                PPCServerDatalayer.AreWaresAvailableForUpdate(factureInfo.FACTURE[0].FACTURE_ID, wareQuantities, ref retval);
            }
            return retval;
        }

        ///<inheritdoc/>
        public string FinishedWares(int factureId)
        {
            return PPCServerDatalayer.FinishedWares(factureId);
        }

        ///<inheritdoc/>
        public bool SendMessageForWaiter(int tableId, string message)
        {
            try
            {
                // Stores the message, records it for the table in the XML file, then publishes it
                // to each waiter whose categories include the table's kind. The exchange for user
                // 7 is MessageForWaiterId_7.
                var model = PPCServerDatalayer.CreateMessageForWaiter(tableId, message);
                AddToTableXMLFile(tableId, message);
                var listUserId = GetUserIdTableCategoriesForWaiters(tableId);
                foreach (var userId in listUserId)
                {
                    var exchangeName = $"MessageForWaiterId_{userId}";
                    Saloon.PublishMessageForWaiter(model, exchangeName);
                }
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        ///<inheritdoc/>
        public bool DeleteMessageForWaiter(int messageId, int tableId)
        {
            try
            {
                PPCServerDatalayer.DeleteMessageForWaiter(messageId);
                var listUserId = GetUserIdTableCategoriesForWaiters(tableId);
                foreach (var userId in listUserId)
                {
                    var exchangeName = $"MessageForWaiterId_{userId}";
                    // Deletion is published to the same per-waiter exchanges, carrying only the
                    // id, table and FromPPC status.
                    Saloon.PublishMessageForWaiter(new Zennenex.RabbitMQ.Sender.DTO.MessageDto { Id = messageId, TableId = tableId, Status = (byte)MessageStatusEnum.FromPPC }, exchangeName);
                }
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        ///<inheritdoc/>
        public List<Zennenex.RabbitMQ.Sender.DTO.MessageDto> GetAllMessageForWaiter()
        {
            try
            {
                return PPCServerDatalayer.GetAllMessageForWaiter();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        ///<inheritdoc/>
        public string GetMessageFromCustomer(int tableId)
        {
            try
            {
                // The table's stored customer message, or null when none is stored.
                return ReadFromXML(tableId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        ///<inheritdoc/>
        public bool ReceivedMessage(int tableId, bool isReceived)
        {
            try
            {
                // The table's message is removed only when isReceived is true; the flag is echoed
                // back either way.
                if (isReceived)
                {
                    DeleteFromXML(tableId);
                }
                return isReceived;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Finds the table's kind in the cached table set and returns every registered user whose
        /// category list contains it. The list is empty when the table is not cached or no waiter
        /// covers its kind.
        /// </summary>
        private List<int> GetUserIdTableCategoriesForWaiters(int tableId)
        {
            var tableRow = datasetTable.FACTURE_OUTPUT.FindByFACTURE_OUTPUT_ID(tableId);
            List<int> listUserId = new List<int>();

            if (tableRow != null)
            {
                // Same lock as CreateTableCategoriesForWaiter, so the list cannot change during
                // the loop.
                lock (tableCategoriesForWaiters)
                foreach (var item in tableCategoriesForWaiters)
                {
                    if (item.TableCategoriesId.Any(a => a == tableRow.FACTURE_OUTPUT_KIND_ID))
                    {
                        listUserId.Add(item.UserId);
                    }
                }
            }
            return listUserId;
        }
        /// <summary>
        /// Makes sure the file exists, loads it with DTD processing prohibited, updates the table's
        /// entry and saves.
        /// </summary>
        private void AddToTableXMLFile(int tableId, string message)
        {
            try
            {
                CreateXMLFile();
                // A relative name, so the file sits in the process's current directory and every
                // instance shares it.
                string fileName = "MessageTableXML.xml";
                XmlTextReader textReader = new XmlTextReader(fileName);
                textReader.DtdProcessing = DtdProcessing.Prohibit;
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(textReader);
                textReader.Close();
                xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
                AddToXML(fileName, xmlDoc, tableId, message);
                xmlDoc.Save(fileName);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// When the file is missing, creates it with an empty tables root, giving the
        /// tables/table/{id,message} layout the other XML helpers expect. Errors are rethrown as
        /// ApplicationException with the original message.
        /// </summary>
        private void CreateXMLFile()
        {
            try
            {
                string fileName = "MessageTableXML.xml";
                if (!File.Exists("MessageTableXML.xml"))
                {
                    XElement xePackage = new XElement("tables");
                    xePackage.Save(fileName);
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException(ex.Message);
            }
        }
        /// <summary>
        /// Keeps one table element per table id. An existing entry gets its message replaced; an
        /// identical message returns without saving; otherwise a new table element with id and
        /// message children is appended.
        /// </summary>
        private void AddToXML(string fileName, XmlDocument xmlDoc, int tableId, string message)
        {
            try
            {
                // tableId is an int, so the path holds only digits, for example
                // /tables/table[id='12'].
                var path = "/tables/table[id='" + tableId + "']";
                var tableNode = xmlDoc.SelectSingleNode(path);
                if (tableNode != null)
                {
                    string messageFromXML = tableNode.SelectSingleNode("message").InnerText;
                    if (messageFromXML != message)
                    {
                        tableNode.SelectSingleNode("message").InnerText = message;
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    #region Create Table Node
                    XmlElement XmlRootNode = xmlDoc.CreateElement("table");
                    XmlElement tableIdNode = xmlDoc.CreateElement("id");
                    tableIdNode.InnerText = tableId.ToString();
                    XmlRootNode.AppendChild(tableIdNode);

                    XmlElement messageNode = xmlDoc.CreateElement("message");
                    messageNode.InnerText = message;
                    XmlRootNode.AppendChild(messageNode);

                    xmlDoc.DocumentElement.AppendChild(XmlRootNode);
                    #endregion
                }
                xmlDoc.Save(fileName);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(ex.Message);
            }
        }
        /// <summary>
        /// Removes the table's element when present and saves. A missing file makes the load fail,
        /// which surfaces as an ApplicationException.
        /// </summary>
        private void DeleteFromXML(int tableId)
        {
            try
            {
                string fileName = "MessageTableXML.xml";
                XmlTextReader textReader = new XmlTextReader(fileName);
                textReader.DtdProcessing = DtdProcessing.Prohibit;
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(textReader);
                textReader.Close();
                var path = "/tables/table[id='" + tableId + "']";
                var removeTableNode = xmlDoc.SelectSingleNode(path);
                if (removeTableNode != null)
                {
                    removeTableNode.ParentNode.RemoveChild(removeTableNode);
                }
                xmlDoc.Save(fileName);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(ex.Message);
            }
        }
        /// <summary>
        /// Walks every id node and every message node in document order and pairs them by position.
        /// This works because AddToXML writes exactly one id and one message per table element.
        /// Returns the message paired with the first matching id, or null when the file or the id
        /// is missing.
        /// </summary>
        private string ReadFromXML(int id)
        {
            try
            {
                string fileName = "MessageTableXML.xml";
                if (File.Exists(fileName))
                {
                    XPathDocument doc1 = new XPathDocument(fileName);
                    XPathNavigator nav1 = doc1.CreateNavigator();
                    XPathExpression idExpr = nav1.Compile("/tables/table/id");
                    XPathDocument doc2 = new XPathDocument(fileName);
                    XPathNavigator nav2 = doc2.CreateNavigator();
                    XPathExpression messageExpr = nav2.Compile("/tables/table/message");

                    XPathNodeIterator itID = nav1.Select(idExpr);
                    XPathNodeIterator itMessage = nav2.Select(messageExpr);
                    while (itID.MoveNext() && itMessage.MoveNext())
                    {
                        System.Xml.XPath.XPathNavigator tableID = itID.Current.Clone();
                        System.Xml.XPath.XPathNavigator message = itMessage.Current.Clone();
                        if (tableID.Value == id.ToString())
                        {
                            return message.Value;
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Totals quantity per ware id across all lines. Example: ware 4 in rows of 1 and 2 gives
        /// {4: 3}.
        /// </summary>
        private Dictionary<int, double> GetCurrentFactureWareQuantities(DatasetFacture facture)
        {
            Dictionary<int, double> wareQuantities = new Dictionary<int, double>();
            foreach (DatasetFacture.FACTURE_CONTAINERRow row in facture.FACTURE_CONTAINER)
            {
                if (wareQuantities.ContainsKey(row.WARE_ID))
                {
                    wareQuantities[row.WARE_ID] += row.FACTURE_CONTAINER_WARE_QUANTITY_VC;
                }
                else
                {
                    wareQuantities.Add(row.WARE_ID, row.FACTURE_CONTAINER_WARE_QUANTITY_VC);
                }
            }
            return wareQuantities;
        }
        /// <summary>
        /// For an edit the facture's earlier inventory transactions are removed before they are
        /// added again, so stock reflects only the current lines. Runs on the worker thread started
        /// by SaveFacture.
        /// </summary>
        private void manageInventoryTransactions(bool isEdited, int factureId)
        {
            var saleFactureService = (Zennenex.LegacyInventory.Business.Shared.ISaleFactureService)DIContainer.Current.Kernel.GetService(typeof(Zennenex.LegacyInventory.Business.Shared.ISaleFactureService));

            if (isEdited)
            {
                saleFactureService.RemoveInventoryTransactions(factureId);
            }
            saleFactureService.AddInventoryTransactions(factureId);
        }

		/// <summary>
		/// Binds the facture to the reservation and, only when that succeeds, refreshes and
		/// publishes the table status.
		/// </summary>
		public bool BindFactureToReserve(int factureId, int reserveId)
		{
			bool isReserved = PPCServerDatalayer.BindFactureToReserve(factureId, reserveId);
			if (isReserved)
			{
				var f = PPCServerDatalayer.GetFacturePrintAndPayoffSummary(factureId);
				var facModel = new Facture
				{
					Id = f.FactureId,
					IsPaidOff = f.IsPaidOff,
					FacturePrintCount = f.FacturePrintCount,
					TotalPrint = f.TotalPrint,
					ServiceKind = (ServiceType)f.ServiceKind,
					FactureOutputId = f.FactureOutputId,
					IsDeleted = f.IsDeleted,
					IsDebit = f.IsDebit
				};
				Driver driver = null;
				var table = Invoice.FactureUpdateTableStatus(facModel, ref driver, changeDeliveryTableStatus: true);
				Invoice.FacturePublishTableStatus(facModel, table);
			}

			return isReserved;
		}
        ///<inheritdoc/>
        public List<string> GetPrintersName()
        {
            // Names of the printers installed on the server machine, usable as printerName in
            // PrintAndPayOffFacture.
            return PrinterSettings.InstalledPrinters.Cast<string>().ToList();
        }

		///<inheritdoc/>
		public bool Logout(string username, string password)
		{
			// Logs out by user name and password, then disconnects the shared receiver; any
			// failure is rethrown with a prefix and the inner message.
			try
			{
				SecurityService.Logout("", username, password);
				receiverConfiguration?.Disconnect();
				return true;
			}
			catch (Exception ex)
			{
				throw new Exception("مشکل در خروج دستگاه" + "***" + ex.Message);
			}
		}

		///<inheritdoc/>
		public bool Logout()
		{
			// Logs out the session held by this instance and disconnects the shared receiver.
			SecurityService.Logout(_session);
			receiverConfiguration?.Disconnect();
			return true;
		}

		private List<QueueName> RabbitMQInitializer(int userId)
		{
			try
			{
				// Replaces the shared receiver, so a later Logout on any instance acts on the
				// receiver built here.
				receiverConfiguration = new Configuration(new ZennenexConnection(), userId);
				receiverConfiguration.Disconnect();

				return receiverConfiguration.RabbitConsumer.QueueNames;
			}
			catch (Exception ex)
			{
				throw new Exception(ex.Message);
			}
		}

		///<inheritdoc/>
		public TimeSpan GetTimeSpanOrderDate(DateTime orderDate)
        {
            // Time from orderDate to the server clock, positive for past orders. Example: a server
            // time of 12:30 and an order at 12:00 give 30 minutes.
            return Invoice.GetServerDate().Subtract(orderDate);
        }

        ///<inheritdoc/>
        public DatasetUser GetUsers()
        {
            return PPCServerDatalayer.GetUsers();
        }

        /// <summary>
        /// The user whose user name and password match, as one USERS row; no row when none does.
        /// </summary>
        public DatasetUser Login(string username, string password)
        {
            // On success this instance's session is replaced, so later permission and ownership
            // checks use the new user. A failed login returns an empty USERS table.
            DatasetUser ds = new DatasetUser();
            Session session = SecurityService.Login(username, password);
            if (session != null)
            {
                _session = session;
                DatasetUser.USERSRow row = ds.USERS.NewUSERSRow();
                row.USERS_ID = session.UserId;
                row.USERS_NAME_VC = session.UserName;
                if (session.FullName != null)
                    row.USERS_FULL_NAME_VC = session.FullName;
                ds.USERS.AddUSERSRow(row);
            }
            return ds;
        }

		///<inheritdoc/>
		public Guid ChangeTableToken(int tableId)
		{
			// Guid.Empty means the table cannot take a new facture; any other token must be sent
			// back to SaveFactureForNewConsole.
			var token= Table.ChangeTableToken(tableId);
			if (token== Guid.Empty)
			{
				throw new Exception("امکان ثبت فاکتور بر روی میز پر وجود ندارد، لطفا دکمه تازه سازی را از گوشه بالا سمت چپ فشار دهید");
			}
			return token;
		}

        #endregion Methods
    }
}
