/*
 * Turns each Android client call into a call on a new PPCWCFService and maps the typed datasets or
 * entity models it returns into this namespace's DataContract classes. Reads of tables, menu,
 * banks, orders, members, reservations and printers convert rows to objects. Writes go the other
 * way: FetchDatasetFactureFromFacture builds a DatasetFacture from a client Facture before
 * SaveFacture or AreWaresAvailable hand it on. Each method creates its own service instance, with
 * a null session except in SaveFacture, and the license feature name is the only shared field.
 * Only Login checks the device license.
 */
using PPCServerAndroid.BaseClasses;
using PPCServerWCFService;
using PPCServerWCFService.BaseClasses;
using static PPCServerWCFService.BaseClasses.DataSetBankPos;
using static PPCServerWCFService.BaseClasses.DatasetTable;
using Zennenex.LicenseManager.Client.Business;
using Zennenex.POS.Model.Sales.EntityModels;
using Zennenex.POS.SettingController.Business;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace PPCServerAndroid
{
    public class PPCServiceAndroid : IPPCServiceAndroid
    {
        /// <summary>
        /// Feature key sent, together with the caller's device id, to the license controller in
        /// CheckLicense.
        /// </summary>
        private readonly String LICENSE_FEATURE_NAME = "sWaiterClientCount";

        /// <summary>
        /// Checks the device license before looking at the credentials, so an unlicensed device
        /// gets an exception even with a valid password. Returns null when the login dataset has no
        /// user row; otherwise the first row is mapped.
        /// </summary>
        public User Login(string deviceId, string username, string password)
        {
            CheckLicense(deviceId);
            DatasetUser DsUser = (new PPCWCFService(null)).Login(username, password);
            User u = null;
            if (DsUser.USERS.Count > 0)
            {
                u = new User();
                u.Id = DsUser.USERS[0].USERS_ID;
                u.UserName = DsUser.USERS[0].USERS_NAME_VC;
                // A null full-name column is sent as an empty string, so the client never receives
                // null here.
                if (!DsUser.USERS[0].IsUSERS_FULL_NAME_VCNull())
                    u.FullName = DsUser.USERS[0].USERS_FULL_NAME_VC;
                else
                    u.FullName = "";
            }


            return u;

        }

        /// <summary>
        /// Builds categories from output kinds and their child table rows. A tableCategory of 0
        /// returns every kind; any other value keeps only the kind with that id, so 3 yields at
        /// most the kind whose id is 3.
        /// </summary>
        public TableCategoryCollection GetTableInfo(string deviceId, int tableCategory = 0)
        {
            TableCategoryCollection tcc = new TableCategoryCollection();
            DatasetTable dsTable = (new PPCWCFService(null)).GetTableInfo();
            foreach (DatasetTable.FACTURE_OUTPUT_KINDRow dsKind in dsTable.FACTURE_OUTPUT_KIND)
            {
                if (tableCategory == 0 || dsKind.FACTURE_OUTPUT_KIND_ID == tableCategory)
                {
                    DatasetTable.FACTURE_OUTPUTRow[] tables = dsKind.GetFACTURE_OUTPUTRows();
                    // Kinds with no tables are left out entirely, so an empty kind never reaches
                    // the client.
                    if (tables.Count() > 0)
                    {
                        TableCategory tc = new TableCategory() { Id = dsKind.FACTURE_OUTPUT_KIND_ID, Name = dsKind.FACTURE_OUTPUT_KIND_NAME_VC };
                        foreach (DatasetTable.FACTURE_OUTPUTRow dsTables in tables)
                        {
                            Table t = new Table() { Id = dsTables.FACTURE_OUTPUT_ID, Name = dsTables.FACTURE_OUTPUT_NAME_VC, Description = dsTables.FACTURE_OUTPUT_DESCRIPTION_VC, Status = dsTables.FACTURE_OUTPUT_STATUS_IN };
                            tc.Tables.Add(t);
                        }
                        tcc.TableCategories.Add(tc);
                    }
                }
            }
            return tcc;
        }

        public BankCollection GetBanks(string deviceId)
        {
            DataSetBankPos dsBankPOS = (new PPCWCFService(null)).GetBankPOS();
            BankCollection bankCollection = new BankCollection();
            // Maps every bank POS row to a Bank with its id and name, in dataset order.
            foreach (BANK_POSRow bankPOSRow in dsBankPOS.BANK_POS)
            {
                bankCollection.Banks.Add(new Bank()
                {
                    Id = bankPOSRow.BANK_POS_ID,
                    Name = bankPOSRow.BANK_POS_NAME_VC,
                });
            }
            return bankCollection;
        }

        public Int32 GetTableStatus(string deviceId, int tableID)
        {

            // Returns the service's status value for the given table unchanged.
            return (new PPCWCFService(null)).GetTableStatus(tableID);
        }



        /// <summary>
        /// Builds the whole menu in one pass over the menu dataset. It adds each category that has
        /// at least one ware, each ware with its image links and allowed description ids, and then
        /// every description row regardless of category.
        /// </summary>
        public Menu GetMenu(string deviceId)
        {
            Menu m = new Menu();
            DatasetMenu dsMenu = (new PPCWCFService(null)).GetMenu();

            foreach (PPCServerWCFService.BaseClasses.DatasetMenu.WARE_CATEGORYRow dsWareCat in dsMenu.WARE_CATEGORY)
            {
                PPCServerWCFService.BaseClasses.DatasetMenu.WARERow[] wares = dsWareCat.GetWARERows();
                if (wares.Count() > 0)
                {
                    WareCategory wc = new WareCategory() { Id = dsWareCat.WARE_CATEGORY_ID, Name = dsWareCat.WARE_CATEGOR_NAME_VC };

                    // -1 marks a category without an image. Any other id costs one extra GetImage
                    // call through GetWareImageById, so a menu with many category images makes
                    // several service round trips.
                    if (dsWareCat.ImageId != -1)
                        wc.Image = GetWareImageById(dsWareCat.ImageId);

                    foreach (PPCServerWCFService.BaseClasses.DatasetMenu.WARERow dsWares in wares)
                    {
                        Ware w = new Ware() { Id = dsWares.WARE_ID, Name = dsWares.WARE_NAME_VC, Price = dsWares.WARE_PRICE_IN, Price2 = dsWares.WARE_PRICE2_IN, Ingredients = dsWares.WARE_INGREDIENTS_VC, NutritionFacts = dsWares.WARE_NUTRITION_FACTS_VC };

                        foreach (DatasetMenu.WARE_IMAGESRow imagesRow in dsWares.GetWARE_IMAGESRows())
                        {
                            w.WareImages.Add(new WareImages { Id = imagesRow.WARE_IMAGES_ID, WareId = imagesRow.WARE_ID, ImageId = imagesRow.IMAGE_ID, ImageDisplayOrder = imagesRow.WARE_IMAGE_DISPLAY_ORDER_IN });
                        }

                        // Only the ids are copied; the names and prices of these descriptions come
                        // from the Descriptions list filled below.
                        foreach (DatasetMenu.WARE_SELECTED_DESCRPTIONRow descRow in dsWares.GetWARE_SELECTED_DESCRPTIONRows())
                        {
                            w.SelectableDescriptionIds.Add(descRow.DESCRIPTION_ID);
                        }

                        wc.Wares.Add(w);
                    }

                    m.WareCategories.Add(wc);
                }
            }

            // Descriptions are listed once for the whole menu, so wares can refer to them by id.
            foreach (PPCServerWCFService.BaseClasses.DatasetMenu.DESCRIPTIONRow dsDescriptions in dsMenu.DESCRIPTION)
            {
                Description d = new Description() { Id = dsDescriptions.DESCRIPTION_ID, Name = dsDescriptions.DESCRIPTION_VC, Price = dsDescriptions.DESCRIPTION_PRICE_IN };

                m.Descriptions.Add(d);
            }

            return m;
        }

        /// <summary>
        /// Takes the first row of the image dataset for the id and copies its metadata and binary
        /// content. Returns null when the dataset has no row; any exception is rethrown.
        /// </summary>
        public PPCServerAndroid.BaseClasses.Image GetWareImageById(int imageId)
        {
            try
            {
                PPCServerAndroid.BaseClasses.Image Images = null;
                DatasetMenu.IMAGESRow dsWareImage = (new PPCWCFService(null)).GetImage(imageId).IMAGES.FirstOrDefault();

                if (dsWareImage != null)
                {
                    Images = new PPCServerAndroid.BaseClasses.Image();
                    Images.Id = dsWareImage.IMAGES_ID;
                    Images.Name = dsWareImage.IMAGES_NAME_VC;
                    Images.Type = dsWareImage.IMAGES_TYPE_VC;
                    Images.Modified = dsWareImage.IMAGES_LAST_MODIFIED_DT;
                    Images.Content = dsWareImage.IMAGES_CONTENT_VB;
                }
                return Images;
            }
            catch (Exception ex)
            {
                throw ex;

            }
        }

        /// <summary>
        /// Fetches a page of a member's recent orders as entity models, passing index and take
        /// straight to the service, and converts them with
        /// FetchFactureFromSalesEntityModelsFacture.
        /// </summary>
        public List<Facture> GetMemberSummaryLastOrder(int memberId, int index, int take)
        {
            try
            {                
                List<Zennenex.POS.Model.Sales.EntityModels.Facture> RetFactures = new PPCWCFService(null).GetMemberSummaryLastOrder(memberId, index, take);
                return FetchFactureFromSalesEntityModelsFacture(RetFactures);
            }
            catch (Exception ex)
            {
                throw ex;

            }
        }

        /// <summary>
        /// Reads the order dataset for an id and maps its first FACTURE row, so the service must
        /// return at least one order row.
        /// </summary>
        public Facture GetFactureByID(string deviceId, int factureID)
        {           
            DatasetFacture dsFacture = new PPCWCFService(null).GetFactureById(factureID).DatasetFacture;
            return FetchFactureFromDatasetFacture(dsFacture);          

        }

        /// <summary>
        /// Passes the search text to the service and maps each member row to its id, name and
        /// mobile number.
        /// </summary>
        public List<PPCServerAndroid.BaseClasses.Member> SearchMembersWithPaging(string SearchText)
        {
            DataSetMember dsMember = new PPCWCFService(null).SearchMembersWithPaging(SearchText);
            return FetchMemberFromDatasetMember(dsMember);
        }

        /// <summary>
        /// Returns the service's id for the mobile number; AddNewMember treats -1 as not found.
        /// </summary>
        public Int32 GetMemberIdByMobileMember(string mobileMember)
        {
            return new PPCWCFService(null).GetMemberIdByMobileMember(mobileMember);
        }

        public bool ChangingMemberByTableID(int tableID, int memberId)
        {
            // Success means ChangeMemberByTableId returned a non-null result.
            return new PPCWCFService(null).ChangeMemberByTableId(tableID, memberId) != null;
        }
        
        /// <summary>
        /// Same mapping as GetFactureByID, but the order is located by its table.
        /// </summary>
        public Facture GetFactureByTableID(string deviceId, int tableID)
        {
            DatasetFacture dsFacture = new PPCWCFService(null).GetFactureByTableId(tableID).DatasetFacture;
            return FetchFactureFromDatasetFacture(dsFacture);
        }

        /// <summary>
        /// Saves a client order in this order: convert it to a dataset, refuse an edit if the
        /// service reports finished wares for it, apply the source type 7 adjustments, save through
        /// one of two paths, and finally attach a member to the table. The member step runs
        /// whatever the save returned.
        /// </summary>
        public bool SaveFacture(string deviceId, Facture factureInfo, bool isEdited)
        {
            DatasetFacture dsFacture = FetchDatasetFactureFromFacture(factureInfo);
            PPCWCFService srv = new PPCWCFService(new Zennenex.POS.NewBusiness.Security.Session { UserId = factureInfo.UserId });

            string facturesFinishedWare;
            if (isEdited)
            {
                //چک میکنم که هنوز یه سری فاکتور بسته بندی برای فاکتور ویرایش شونده وجود نداشته باشد
                facturesFinishedWare = srv.FinishedWares(factureInfo.Id);
                // A non-empty string from FinishedWares becomes the exception message, and nothing
                // is saved in that case.
                if (!string.IsNullOrEmpty(facturesFinishedWare))
                    throw new Exception(facturesFinishedWare);
            }

            bool retValue = false;

            if (factureInfo.FactureSourceType != null)
            {
                // For source type 7 only the dataset row changes, not factureInfo: its source id
                // is set to 7 and its user id is replaced by DigitalMenuUserId from current
                // settings.
                if (factureInfo.FactureSourceType == 7)
                {
                    dsFacture.FACTURE[0].SOURCE_TYPE_ID = 7;
                    dsFacture.FACTURE[0].USERS_ID = Services.CurrentSettings.DigitalMenuUserId;
                }
            }

            // When ShowWPFConsole is on, new orders pass a table token from ChangeTableToken while
            // edits pass Guid.Empty, and only the first result's IsSaved is returned. Otherwise
            // the plain SaveFacture call is used.
            if (Services.CurrentSettings.ShowWPFConsole)
                retValue = srv.SaveFactureForNewConsole(dsFacture, isEdited, isEdited ? Guid.Empty : srv.ChangeTableToken(factureInfo.TableId))[0].IsSaved;
            else
                retValue = srv.SaveFacture(dsFacture, isEdited);

            if (factureInfo.FactureSourceType != null)
            {
                // A source type 7 order with a mobile number gets that member, found or newly
                // created, bound to its table.
                if (factureInfo.FactureSourceType == 7 && factureInfo.Mobile != null)
                {                    
                    int? memberId = AddNewMember(factureInfo);
                    if (memberId != null)
                    {
                        ChangingMemberByTableID(factureInfo.TableId, (int)memberId);
                    }
                }
            }

            return retValue;

        }

        /// <summary>
        /// Maps the first FACTURE row and its container rows, each with its description ids, so the
        /// FACTURE table needs at least one row. Mobile, MemberName, FactureSourceType, CreateDate
        /// and WareName are left at their defaults.
        /// </summary>
        private Facture FetchFactureFromDatasetFacture(DatasetFacture dsFacture)
        {
            DatasetFacture.FACTURERow factureRow = dsFacture.FACTURE[0];
            Facture facture = new Facture
            {
                Id = factureRow.FACTURE_ID,
                UserId = factureRow.USERS_ID,
                TableId = factureRow.FACTURE_OUTPUT_ID,
                Description = factureRow.FACTURE_DESCRIPTION_VC,
                DampingPrice = factureRow.FACTURE_DAMPING_PRICE_IN,
                DampingPercent = factureRow.FACTURE_DAMPING_IN,
                TotalPrice = factureRow.FACTURE_TOTAL_PRICE_IN,
                TotalPrint = factureRow.FACTURE_Total_PRINT_NO_IN

            };

            foreach (DatasetFacture.FACTURE_CONTAINERRow factureContainerRow in factureRow.GetFACTURE_CONTAINERRows())
            {
                FactureContainer factureContainer = new FactureContainer
                {
                    Id = factureContainerRow.FACTURE_CONTAINER_ID,
                    RowNumber = factureContainerRow.FACTURE_CONTAINER_ROW,
                    WareId = factureContainerRow.WARE_ID,
                    Quantity = Convert.ToDouble(factureContainerRow.FACTURE_CONTAINER_WARE_QUANTITY_VC),
                    Price = factureContainerRow.FACTURE_CONTAINER_WARE_PRICE_IN,
                    Description = factureContainerRow.FACTURE_CONTAINER_DESCRIPTION_VC
                };

                foreach (DatasetFacture.FACTURE_CONTAINER_DESCRIPTIONRow descriptionRow in factureContainerRow.GetFACTURE_CONTAINER_DESCRIPTIONRows())
                {
                    factureContainer.Descriptions.Add(new FactureContainerDescription { DescriptionId = descriptionRow.DESCRIPTION_ID });
                }

                facture.FactureContainers.Add(factureContainer);
            }

            return facture;
        }

        /// <summary>
        /// Converts entity-model orders, including the member name, creation date and ware names
        /// that the dataset mapping lacks. Optional numbers default to 0. UserId, Date, WareId and
        /// UnitPrice are read with .Value, so they throw InvalidOperationException when missing,
        /// and Member and Ware must be non-null.
        /// </summary>
        private List<Facture> FetchFactureFromSalesEntityModelsFacture(List<Zennenex.POS.Model.Sales.EntityModels.Facture> Factures)
        {
            List<Facture> facturesList = new List<Facture>();
            foreach (var factureRow in Factures)
            {
                Facture facture = new Facture { Id = factureRow.Id , UserId = factureRow.UserId.Value, TableId = factureRow.FactureOutputId ?? 0, 
                                                Description = factureRow.Descriptions, DampingPrice = factureRow.DiscountPrice ?? 0,
                                                DampingPercent = factureRow.DiscountPercent ?? 0, TotalPrice = factureRow.TotalPrice ?? 0, TotalPrint = factureRow.TotalPrint ?? 0,
                                                CreateDate = factureRow.Date.Value, 
                                                FactureSourceType = factureRow.SourceTypeId, MemberName = factureRow.Member.Name
                                              };

                foreach (var factureContainerRow in factureRow.FactureContainers)
                {
                    FactureContainer factureContainer = new FactureContainer
                    {
                        Id = factureContainerRow.Id,
                        RowNumber = factureContainerRow.RowNumber ?? 0,
                        WareId = factureContainerRow.WareId.Value,
                        Quantity = (double)factureContainerRow.Quantity * (-1),
                        Price = factureContainerRow.UnitPrice.Value,
                        Description = factureContainerRow.Descriptions,
                        WareName = factureContainerRow.Ware.Name
                    };

                    foreach (var descriptionRow in factureContainerRow.FactureContainerDescriptions)
                    {
                        factureContainer.Descriptions.Add(new FactureContainerDescription { DescriptionId = descriptionRow.DescriptionId });
                    }

                    facture.FactureContainers.Add(factureContainer);
                }

                facturesList.Add(facture);

            }
            
            return facturesList;
        }

        /// <summary>
        /// Copies the id, name and phone of every member row into the client type, in row order.
        /// </summary>
        private List<PPCServerAndroid.BaseClasses.Member> FetchMemberFromDatasetMember(DataSetMember dsmember)
        {
            List<PPCServerAndroid.BaseClasses.Member> members = new List<PPCServerAndroid.BaseClasses.Member>();

            foreach (DataSetMember.MemberRow memberRow in dsmember.Member.Rows)
            {
                members.Add(new PPCServerAndroid.BaseClasses.Member
                {
                    Id = memberRow.MEMBER_ID,
                    Name = memberRow.MEMBER_NAME_VC,
                    Mobile = memberRow.MEMBER_TELL_VC

                });
            }

            return members;
        }

        /// <summary>
        /// Builds a fresh DatasetFacture from a client order, for saving or for availability
        /// checks. The header row is added first and its FACTURE_ID is overwritten with the
        /// client's id, which the container rows below also carry. The literal text "null" in the
        /// order or line description becomes an empty string, and the passed objects are changed in
        /// place.
        /// </summary>
        private DatasetFacture FetchDatasetFactureFromFacture(Facture factureInfo)
        {
            DatasetFacture dsFacture = new DatasetFacture();
            if (factureInfo.Description == "null")
                factureInfo.Description = "";

            dsFacture.FACTURE.AddFACTURERow(factureInfo.Description, factureInfo.TableId, factureInfo.UserId, factureInfo.DampingPercent, factureInfo.DampingPrice, factureInfo.TotalPrice,
                                            factureInfo.TotalPrint, factureInfo.FactureSourceType ?? 0, factureInfo.CreateDate, 0, "", 0, 1, 1, null);

            dsFacture.FACTURE[0].FACTURE_ID = factureInfo.Id;
            // Index of the container row just added, used as the parent of its description rows.
            // It stays correct because each loop pass adds exactly one row to a table that started
            // empty: the third line is FACTURE_CONTAINER[2].
            int rowCounter = 0;

            foreach (var factureContainer in factureInfo.FactureContainers)
            {
                DatasetFacture.FACTURE_CONTAINERRow factureContainerRow = dsFacture.FACTURE_CONTAINER.NewFACTURE_CONTAINERRow();

                if (factureContainer.Description == "null")
                    factureContainer.Description = "";

                factureContainerRow.FACTURE_ID = factureInfo.Id;
                factureContainerRow.FACTURE_CONTAINER_ROW = factureContainer.RowNumber;
                factureContainerRow.WARE_ID = factureContainer.WareId;
                factureContainerRow.FACTURE_CONTAINER_WARE_QUANTITY_VC = factureContainer.Quantity;
                factureContainerRow.FACTURE_CONTAINER_WARE_PRICE_IN = factureContainer.Price;
                factureContainerRow.FACTURE_CONTAINER_DESCRIPTION_VC = factureContainer.Description;
                dsFacture.FACTURE_CONTAINER.AddFACTURE_CONTAINERRow(factureContainerRow);

                // A null Descriptions list adds no description rows.
                if (factureContainer.Descriptions != null)
                {
                    foreach (var item in factureContainer.Descriptions)
                    {
                        dsFacture.FACTURE_CONTAINER_DESCRIPTION.AddFACTURE_CONTAINER_DESCRIPTIONRow(dsFacture.FACTURE_CONTAINER[rowCounter], item.DescriptionId);
                    }
                }
                rowCounter++;
            }
            return dsFacture;
        }

        /// <summary>
        /// Looks up a member by trimmed mobile number and, when the lookup returns -1, creates one
        /// from MemberName and that number. Returns the found or new id.
        /// </summary>
        private int? AddNewMember(Facture factureInfo)
        {
            PPCWCFService srv = new PPCWCFService(null);


            int memberId = GetMemberIdByMobileMember(factureInfo.Mobile.Trim());
            if (memberId == -1)
            {
                DataSetMember ds = new DataSetMember();
                ds.Member.AddMemberRow(0, factureInfo.MemberName, null, factureInfo.Mobile.Trim());
                memberId = srv.CreateMember(ds);
            }

            return memberId;
        }

        /// <summary>
        /// Maps each reservation row to its id, reserver name and guest count, and passes the start
        /// time to SetDateTime instead of assigning it.
        /// </summary>
        public ReservationCollection GetReservations(string deviceId)
        {
            ReservationCollection rs = new ReservationCollection();

            DatasetReservation dsReservations = new PPCWCFService(null).GetReservations();
            foreach (DatasetReservation.ReservationRow reserveItem in dsReservations.Reservation)
            {
                PPCServerAndroid.BaseClasses.Reservation reserveDetail = new PPCServerAndroid.BaseClasses.Reservation { Id = reserveItem.RESERVATION_ID, ReserverName = reserveItem.RESERVATION_RESERVER_NAME_VC, GuestNumber = reserveItem.RESERVATION_GUEST_COUNT_IN };
                reserveDetail.SetDateTime(reserveItem.RESERVATION_FROM_DATETIME_DT);

                rs.Reservations.Add(reserveDetail);
            }
            return rs;
        }

        public bool BindFactureToReserve(string deviceId, int factureID, int reserveID)
        {
            // Returns whatever the service reports for binding the order to the reservation.
            return new PPCWCFService(null).BindFactureToReserve(factureID, reserveID);
        }

        public bool PrintAndPayOffFacture(string deviceId, int tableID, bool doPrint, bool doPayoff, int userId, int bankId, string printerName, int bankPOSPrice)
        {
            // Passes all print and payment options to the service with a trailing null argument;
            // deviceId is not forwarded.
            return new PPCWCFService(null).PrintAndPayOffFacture(tableID, doPrint, doPayoff, userId, bankId, printerName, bankPOSPrice, null);
        }

        public bool PrintOrder(string deviceId, int tableID, bool isEdited)
        {
            return new PPCWCFService(null).PrintOrder(tableID, isEdited, null);
        }

        public bool ChangeTableOfFacture(string deviceId, int factureID, int tableID)
        {
            return new PPCWCFService(null).ChangeTableOfFacture(factureID, tableID);
        }

        public bool AreYouAlive(string deviceId, string ppcName)
        {
            // Forwards only ppcName and returns the service's liveness answer.
            return new PPCWCFService(null).AreYouAlive(ppcName);
        }

        public PpcSetting GetSettings(string deviceId, int userId)
        {
            return new PPCWCFService(null).GetSettings(userId);
        }

        /// <summary>
        /// Uses the same conversion as SaveFacture, including the "null" description rewrite, and
        /// returns the service's string answer about ware availability.
        /// </summary>
        public string AreWaresAvailable(string deviceId, Facture factureInfo, bool isEdited)
        {
            DatasetFacture dsFacture = FetchDatasetFactureFromFacture(factureInfo);
            return new PPCWCFService(null).AreWaresAvailable(dsFacture, isEdited);
        }

        public bool SendMessageForWaiter(int tableId, string message)
        {
            return new PPCWCFService(null).SendMessageForWaiter(tableId, message);
        }

        /// <summary>
        /// Returns null when the service has no message for the table; otherwise wraps the message
        /// with its table id.
        /// </summary>
        public MessageTable GetMessageFromCustomer(int tableId)
        {
                string message = new PPCWCFService(null).GetMessageFromCustomer(tableId);
                if (message == null)
                    return null;

            return new MessageTable { TableId = tableId, Message = message };            
        }

        public bool ReceivedMessage(int tableId, bool isReceived)
        {            
            return new PPCWCFService(null).ReceivedMessage(tableId, isReceived);
        }


        /// <summary>
        /// Projects each printer name into a PosPrinter and replaces the collection's initial empty
        /// list.
        /// </summary>
        public PosPrinterCollection GetPrintersName()
        {
            PosPrinterCollection pc = new PosPrinterCollection();
            List<string> printerList = new PPCWCFService(null).GetPrintersName();
            pc.Printers = printerList.Select(p => new PosPrinter() { Name = p }).ToList();
            return pc;
        }

        /// <summary>
        /// Throws when the license response reports an error, and throws with a different message
        /// when its Value parses as false. bool.Parse throws FormatException for text other than
        /// true or false, ignoring case.
        /// </summary>
        private void CheckLicense(string deviceId)
        {
            Zennenex.LicenseManager.Client.Model.Response result = LicenseController.Instance.IsClientValidForFeature(LICENSE_FEATURE_NAME, deviceId);

            if (result.HasError)
                throw new Exception("امکان برقراری ارتباط با سرور قفل وجود ندارد." + Environment.NewLine + "لطفا مجددا تلاش کنید.");

            if (!bool.Parse(result.Value))
                throw new Exception("دستگاه شما مجاز به استفاده از این دستگاه نیست.");
        }
    }
}
