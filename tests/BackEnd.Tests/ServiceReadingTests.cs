/*
 * Each test writes its own rows, named with a fresh Guid fragment, then calls PPCServiceAndroid or
 * PPCWCFService directly in process and compares the answer with what it wrote. The static helpers
 * insert kinds, tables, members, users and orders and return the new ids, which later inserts and
 * assertions reuse. Tests that need a setting run their checks inside WithSetting. Tests that swap
 * the connection string put the fixture's string back in finally, so later tests in the shared
 * Database collection connect normally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PPCServerAndroid;
using PPCServerWCFService;
using Zennenex.POS.NewBusiness.PermissionBusiness;
using Zennenex.POS.SettingController.Business;
using Zennenex.Utility;
using Xunit;
using static BackEnd.Tests.DatabaseFixture;
using AndroidFacture = PPCServerAndroid.Facture;

namespace BackEnd.Tests
{
    /// <summary>The reading operations of the hosted service and PPCWCFService's own, on data each test writes.</summary>
    [Collection("Database")]
    public class ServiceReadingTests
    {
        /// <summary>
        /// xUnit builds a new instance of this class for every test, so each test gets its own
        /// service objects and its own tag.
        /// </summary>
        private readonly PPCServiceAndroid service = new PPCServiceAndroid();
        /// <summary>
        /// Built with null where the hosting test passes a Session; only calls that work without
        /// one are made through it.
        /// </summary>
        private readonly PPCWCFService wcf = new PPCWCFService(null);
        /// <summary>
        /// Ten hex characters of a new Guid keep the names one test writes apart from rows left by
        /// other tests or earlier runs.
        /// </summary>
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 10);

        private static int Kind(string name) => Insert("INSERT INTO FACTURE_OUTPUT_KIND (FACTURE_OUTPUT_KIND_NAME_VC, FACTURE_OUTPUT_KIND_TYPE_ID) VALUES (@p0, 1)", name);
        private static int NewTable(int kind, string name) => Insert("INSERT INTO FACTURE_OUTPUT (FACTURE_OUTPUT_KIND_ID, FACTURE_OUTPUT_NAME_VC, FACTURE_OUTPUT_DESCRIPTION_VC) VALUES (@p0, @p1, 'd')", kind, name);
        private static int Member(string name, string mobile) => Insert("INSERT INTO MEMBER (MEMBER_NAME_VC, MEMBER_TELL_VC, MEMBER_MOBILE_VC, MEMBER_KIND_ID) VALUES (@p0, '021', @p1, 1)", name, mobile);
        private static int User(string name, int group) => Insert("INSERT INTO USERS (USERS_NAME_VC, USERS_FULL_NAME_VC, USERS_PASSWORD_VC, USER_GROUP_ID) VALUES (@p0, @p1, 'pw', @p2)", name, "Full " + name, group);
        private static int Facture(int table, int member, bool paidOff = false) => Insert(@"INSERT INTO FACTURE (USERS_ID, MEMBER_ID, FACTURE_OUTPUT_ID, FACTURE_TIMEDATE_DT, FACTURE_DESCRIPTION_VC,
            FACTURE_DAMPING_IN, FACTURE_DAMPING_PRICE_IN, FACTURE_TOTAL_PRICE_IN, FACTURE_Total_PRINT_NO_IN, FACTURE_PAYOFF_BL) VALUES (3, @p1, @p0, GETDATE(), 'no onion', 5, 100, 1900, 2, @p2)", table, member, paidOff);

        [Fact]
        public void LoginEndsInTheLicenceRefusal_TheUserIsFoundBehindIt()
        {
            User(tag, 0);
            // The handheld Login throws rather than returning, and only the start of its message
            // is checked.
            var e = Assert.Throws<Exception>(() => service.Login("device", tag, "pw"));
            Assert.StartsWith("امکان برقراری ارتباط با سرور قفل وجود ندارد.", e.Message);

            // The console Login finds the user by name and password; the wrong password below
            // yields an empty USERS list.
            var found = wcf.Login(tag, "pw").USERS.Single();
            Assert.Equal(tag, found.USERS_NAME_VC);
            Assert.Equal("Full " + tag, found.USERS_FULL_NAME_VC);
            Assert.Empty(wcf.Login(tag, "wrong").USERS);
        }

        [Fact]
        public void GetTableInfo_ListsCategoriesWithTheirTables_BusyOnesMarked()
        {
            int kind = Kind("K" + tag), busy = NewTable(kind, "A" + tag), free = NewTable(kind, "B" + tag);
            // A history row without ExitTime marks a table as busy (status 1); one with ExitTime
            // counts as finished (status 0).
            Sql("INSERT INTO TableServiceHistory (FactureOutputId, EnterTime) VALUES (@p0, GETDATE())", busy);
            Sql("INSERT INTO TableServiceHistory (FactureOutputId, EnterTime, ExitTime) VALUES (@p0, GETDATE(), GETDATE())", free);

            var one = service.GetTableInfo("device", kind).TableCategories.Single();
            Assert.Equal("K" + tag, one.Name);
            // Tables come back in name order, A before B, each with its status.
            Assert.Equal(new[] { "A" + tag + ":1", "B" + tag + ":0" }, one.Tables.Select(t => t.Name + ":" + t.Status));
            // Kind 0 lists every category, so the new one must be among them.
            Assert.Contains(service.GetTableInfo("device", 0).TableCategories, c => c.Id == kind);
        }

        [Fact]
        public void GetTableStatus_IsOneWhileAServiceIsOpen()
        {
            int table = NewTable(Kind("K" + tag), "T" + tag);
            Assert.Equal(0, service.GetTableStatus("device", table));
            Sql("INSERT INTO TableServiceHistory (FactureOutputId, EnterTime) VALUES (@p0, GETDATE())", table);
            Assert.Equal(1, service.GetTableStatus("device", table));
        }

        [Fact]
        public void GetBanks_ListsTheActiveBanks()
        {
            // Bank_POS_Status 1 is listed and 0 is left out.
            int active = Insert("INSERT INTO BANK_POS (BANK_POS_NAME_VC, Bank_POS_Status) VALUES (@p0, 1)", "On" + tag);
            Insert("INSERT INTO BANK_POS (BANK_POS_NAME_VC, Bank_POS_Status) VALUES (@p0, 0)", "Off" + tag);
            var banks = service.GetBanks("device").Banks;
            Assert.Contains(banks, b => b.Id == active && b.Name == "On" + tag);
            Assert.DoesNotContain(banks, b => b.Name == "Off" + tag);
        }

        /// <summary>
        /// Set by WriteMenu and read by the menu tests that call it first.
        /// </summary>
        private int menu, category, ware, categoryDescription, wareDescription, image;

        /// <summary>
        /// Writes one menu holding two wares in one category: the active ware at prices 500 and 450
        /// with an image shown at order 2, and an inactive ware at price 1 that the menu must leave
        /// out. It also attaches one description to the category (price 10) and another to the ware
        /// (price 20).
        /// </summary>
        private void WriteMenu()
        {
            menu = Insert("INSERT INTO MENU (MENU_NAME_VC) VALUES (@p0)", tag);
            image = Insert("INSERT INTO IMAGES (IMAGES_NAME_VC, IMAGES_TYPE_VC, IMAGES_LAST_MODIFIED_DT, IMAGES_CONTENT_VB) VALUES (@p0, 'png', '2024-01-02', @p1)", "I" + tag, new byte[] { 1, 2, 3 });
            category = Insert("INSERT INTO WARE_CATEGORY (WARE_CATEGOR_NAME_VC, ImageId) VALUES (@p0, @p1)", "C" + tag, image);
            ware = Insert("INSERT INTO WARE (WARE_NAME_VC, WARE_CATEGORY_ID, WARE_INGREDIENTS_VC) VALUES (@p0, @p1, 'rice')", "W" + tag, category);
            int off = Insert("INSERT INTO WARE (WARE_NAME_VC, WARE_CATEGORY_ID, WARE_ACTIVE_BL) VALUES ('off', @p0, 0)", category);
            Sql("INSERT INTO MENU_CONTAINER (MENU_ID, WARE_ID, WARE_PRICE_IN, WARE_PRICE2_IN) VALUES (@p0, @p1, 500, 450), (@p0, @p2, 1, 1)", menu, ware, off);
            Sql("INSERT INTO WARE_IMAGES (WARE_ID, IMAGE_ID, WARE_IMAGE_DISPLAY_ORDER_IN) VALUES (@p0, @p1, 2)", ware, image);
            categoryDescription = Insert("INSERT INTO [DESCRIPTION] (DESCRIPTION_VC, DESCRIPTION_PRICE_IN) VALUES (@p0, 10)", "CD" + tag);
            wareDescription = Insert("INSERT INTO [DESCRIPTION] (DESCRIPTION_VC, DESCRIPTION_PRICE_IN) VALUES (@p0, 20)", "WD" + tag);
            Sql("INSERT INTO WARE_CATEGORY_DESCRIPTION (WARE_CATEGORY_ID, DESCRIPTION_ID) VALUES (@p0, @p1)", category, categoryDescription);
            Sql("INSERT INTO WARE_DESCRIPTION (WARE_ID, DESCRIPTION_ID) VALUES (@p0, @p1)", ware, wareDescription);
        }

        [Fact]
        public void GetMenu_GivesTheWaiterMenusCategoriesWaresPricesImagesAndDescriptions()
        {
            WriteMenu();
            // The waiter menu setting points at the new menu, so GetMenu serves this menu and its
            // single category.
            WithSetting(PostSymbolsEnum.SWaiterMenuId, menu.ToString(), () =>
            {
                var m = service.GetMenu("device");
                var c = m.WareCategories.Single();
                Assert.Equal("C" + tag, c.Name);
                // The category's image carries the bytes stored in IMAGES.
                Assert.Equal(new byte[] { 1, 2, 3 }, c.Image.Content);
                var w = c.Wares.Single();
                Assert.Equal(new object[] { ware, "W" + tag, 500, 450, "rice" }, new object[] { w.Id, w.Name, w.Price, w.Price2, w.Ingredients });
                Assert.Equal(image, w.WareImages.Single().ImageId);
                Assert.Equal(2, w.WareImages.Single().ImageDisplayOrder);
                Assert.Contains(m.Descriptions, d => d.Id == wareDescription && d.Name == "WD" + tag && d.Price == 20);
            });
        }

        /// <summary>
        /// SelectDescriptionType 1 offers both the category's and the ware's descriptions, 2 only
        /// the category's, and 3 only the ware's.
        /// </summary>
        [Theory]
        [InlineData("1", true, true)]
        [InlineData("2", true, false)]
        [InlineData("3", false, true)]
        public void GetMenu_OffersTheDescriptionsOfTheSelectDescriptionType(string type, bool categorys, bool wares)
        {
            WriteMenu();
            WithSetting(PostSymbolsEnum.SWaiterMenuId, menu.ToString(), () => WithSetting(PostSymbolsEnum.SelectDescriptionType, type, () =>
            {
                var ids = service.GetMenu("device").WareCategories.Single().Wares.Single().SelectableDescriptionIds;
                Assert.Equal(categorys, ids.Contains(categoryDescription));
                Assert.Equal(wares, ids.Contains(wareDescription));
            }));
        }

        [Fact]
        public void GetWareImageById_GivesTheStoredImage()
        {
            int id = Insert("INSERT INTO IMAGES (IMAGES_NAME_VC, IMAGES_TYPE_VC, IMAGES_LAST_MODIFIED_DT, IMAGES_CONTENT_VB) VALUES (@p0, 'jpg', '2024-05-06 07:08:09', @p1)", tag, new byte[] { 9, 8 });
            var i = service.GetWareImageById(id);
            // The stored date and time come back unchanged as a DateTime.
            Assert.Equal(new object[] { id, tag, "jpg", new DateTime(2024, 5, 6, 7, 8, 9) }, new object[] { i.Id, i.Name, i.Type, i.Modified });
            Assert.Equal(new byte[] { 9, 8 }, i.Content);
            // An id with no row gives null rather than an exception.
            Assert.Null(service.GetWareImageById(-5));
        }

        /// <summary>
        /// The line stores the quantity as -2 text and AssertFacture expects 2.0, so reading it
        /// gives the size without the sign. It also ties option 4 to the line.
        /// </summary>
        private int WriteFacture(int table)
        {
            int facture = Facture(table, Member("M" + tag, "0912" + tag));
            int container = Insert(@"INSERT INTO FACTURE_CONTAINER (FACTURE_ID, FACTURE_CONTAINER_ROW, WARE_ID, FACTURE_CONTAINER_WARE_QUANTITY_VC, FACTURE_CONTAINER_WARE_PRICE_IN, FACTURE_CONTAINER_DESCRIPTION_VC, MENU_ID)
                VALUES (@p0, 1, 77, -2, 950, 'hot', 1)", facture);
            Sql("INSERT INTO FACTURE_CONTAINER_DESCRIPTION (FACTURE_CONTAINER_ID, DESCRIPTION_ID) VALUES (@p0, 4)", container);
            return facture;
        }

        private static void AssertFacture(AndroidFacture f, int id, int table)
        {
            Assert.Equal(new object[] { id, 3, table, "no onion", 5, 100, 1900, 2 },
                new object[] { f.Id, f.UserId, f.TableId, f.Description, f.DampingPercent, f.DampingPrice, f.TotalPrice, f.TotalPrint });
            var line = f.FactureContainers.Single();
            Assert.Equal(new object[] { 1, 77, 2.0, 950, "hot", 4 }, new object[] { line.RowNumber, line.WareId, line.Quantity, line.Price, line.Description, line.Descriptions.Single().DescriptionId });
        }

        [Fact]
        public void GetFactureByID_GivesTheOrderWithItsLinesAndOptions()
        {
            int table = NewTable(Kind("K" + tag), "T" + tag), id = WriteFacture(table);
            AssertFacture(service.GetFactureByID("device", id), id, table);
        }

        [Fact]
        public void GetFactureByTableID_GivesTheOpenOrderOnTheTable()
        {
            int table = NewTable(Kind("K" + tag), "T" + tag), id = WriteFacture(table);
            // A second, paid-off order on the same table must not be returned; only the unpaid one
            // is.
            Facture(table, 1, paidOff: true);
            AssertFacture(service.GetFactureByTableID("device", table), id, table);
        }

        [Fact]
        public void SearchMembersWithPaging_FindsByName()
        {
            int id = Member("Search" + tag, "0935" + tag);
            // Only one member carries this tagged name, so the paged search must return exactly
            // that one.
            var found = service.SearchMembersWithPaging("Search" + tag).Single();
            Assert.Equal(id, found.Id);
            Assert.Equal("Search" + tag, found.Name);
        }

        [Fact]
        public void GetMemberIdByMobileMember_IsTheMembersId_OrMinusOneWhenUnknown()
        {
            int id = Member("M" + tag, "0911" + tag);
            Assert.Equal(id, service.GetMemberIdByMobileMember("0911" + tag));
            // A mobile number no member has gives -1.
            Assert.Equal(-1, service.GetMemberIdByMobileMember("0000" + tag));
        }

        [Fact]
        public void GetReservations_ListsTheActiveOnesWithAPersianDate()
        {
            int id = Insert("INSERT INTO RESERVATION (RESERVATION_RESERVER_NAME_VC, RESERVATION_GUEST_COUNT_IN, RESERVATION_FROM_DATETIME_DT) VALUES (@p0, 4, '2024-03-20 09:07:04')", tag);
            // A reservation marked done is left out of the active list.
            Insert("INSERT INTO RESERVATION (RESERVATION_RESERVER_NAME_VC, RESERVATION_IS_DONE_BL) VALUES (@p0, 1)", "Done" + tag);
            var reservations = service.GetReservations("device").Reservations;
            var r = reservations.Single(x => x.Id == id);
            // The guest count comes back as text, and 2024-03-20 09:07:04 is shown in the Persian
            // calendar as 1403/01/01, with two spaces before the time.
            Assert.Equal(new[] { tag, "4", "1403/01/01  09:07:04" }, new[] { r.ReserverName, r.GuestNumber, r.ReserveDateTimePersian });
            Assert.DoesNotContain(reservations, x => x.ReserverName == "Done" + tag);
        }

        [Fact]
        public void AreWaresAvailable_NamesTheWaresShortInStock_OnInsertAndEdit()
        {
            // The ware uses stock tracking and has 2 available.
            int w = Insert("INSERT INTO WARE (WARE_NAME_VC, WARE_USE_WARE_TRANSACTION_BL, WARE_AVAILABLE_QUANTITY_FL) VALUES (@p0, 1, 2)", "S" + tag);
            // Each call asks about one line of this ware on order 900000; edit says whether that
            // order already exists.
            Func<double, bool, string> ask = (quantity, edit) => service.AreWaresAvailable("device", new AndroidFacture
            {
                Id = 900000, TableId = 1, UserId = 1, Description = "",
                FactureContainers = { new FactureContainer { RowNumber = 1, WareId = w, Quantity = quantity, Price = 10, Description = "" } }
            }, edit);
            Assert.Equal("", ask(2, false));
            // On insert, 2 fits the stock of 2, while 3 returns the ware's name and the available
            // quantity, followed by a line break.
            Assert.Equal("S" + tag + " - موجودی: 2\r\n", ask(3, false));
            // Stock already held by order 900000 counts as available when that order is edited, so
            // 2 held plus 2 in stock allows 4, and 5 reports 4.
            Sql("INSERT INTO WARE_INVENTORY_FACTURE (FACTURE_ID, WARE_ID, QUANTITY_FL) VALUES (900000, @p0, 2)", w);
            Assert.Equal("", ask(4, true));
            Assert.Equal("S" + tag + " - موجودی: 4" + Environment.NewLine, ask(5, true));
            // With a pool of one connection and a 2-second timeout, each call must return its
            // connection to the pool, or the next call cannot open one in time; all three calls
            // must still find enough stock.
            PPCMonitor.Program.Configure(ConnectionString + "Max Pool Size=1;Connect Timeout=2;");
            try
            {
                Assert.Equal(new[] { "", "", "" }, new[] { ask(2, false), ask(4, true), ask(2, false) });
            }
            finally { PPCMonitor.Program.Configure(ConnectionString); }
        }

        [Fact]
        public void GetSettings_GivesTheUsersPermissionsAndTheSettings()
        {
            int group = Insert("INSERT INTO USER_GROUP (USER_GROUP_NAME_VC) VALUES (@p0)", tag);
            // The group gets the payoff, print and change-table permissions, and the matching
            // flags below are true.
            foreach (var permission in new[] { PermissionConstant.PPCCan_PayoffFacture, PermissionConstant.PPCCan_PrintFacture, PermissionConstant.CanChangeFactureTable })
                Sql("INSERT INTO PERMISSION_OF_USER_GROUP (USER_GROUP_ID, PERMISSION_ID) VALUES (@p0, @p1)", group, (int)permission);
            int user = User(tag, group);
            // The restaurant name and the multi-price flag come from the two settings set here.
            WithSetting(PostSymbolsEnum.AppNameForPPC, "R" + tag, () => WithSetting(PostSymbolsEnum.EnableMultiPriceForWares, "yes", () =>
            {
                var s = service.GetSettings("device", user);
                Assert.Equal(new[] { true, false, true, false, false, true, true, true, false },
                    new[] { s.UserCanPayoffFacture, s.UserCanReserve, s.UserCanPrintFacture, s.UserCanPrintAndPayoffFacture, s.UserCanDecreaseFactureOnEdit, s.IsChangeTable, s.IsMultiPriceActive, s.CanSaleFinishedWare, s.IsWareInventoryActive });
                Assert.Equal("R" + tag, s.RestaurantName);
            }));
        }

        [Fact]
        public void GetPrintersName_ListsTheInstalledPrinters()
        {
            // Compared in order with the printers installed on the machine running the test.
            var installed = System.Drawing.Printing.PrinterSettings.InstalledPrinters.Cast<string>();
            Assert.Equal(installed, service.GetPrintersName().Printers.Select(p => p.Name));
        }

        [Fact]
        public void AreYouAlive_IsTrue()
        {
            Assert.True(service.AreYouAlive("device", "ppc"));
        }

        [Fact]
        public void MessageRelay_StoresReturnsForItsTableOnlyAndRemovesOnReceipt()
        {
            int table = NewTable(Kind("K" + tag), "T" + tag), other = NewTable(Kind("K" + tag), "O" + tag);
            Assert.True(service.SendMessageForWaiter(table, "water " + tag));
            // Sending stores one row for that table with the text as sent.
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT COUNT(*) FROM MessageForWaiter WHERE TableId = @p0 AND [Text] = @p1", table, "water " + tag)));
            var message = service.GetMessageFromCustomer(table);
            Assert.Equal(new object[] { table, "water " + tag }, new object[] { message.TableId, message.Message });
            // A message is returned only for the table it was sent for.
            Assert.Null(service.GetMessageFromCustomer(other));
            Assert.True(service.ReceivedMessage(table, true));
            // After the message is marked received, it is no longer returned.
            Assert.Null(service.GetMessageFromCustomer(table));
        }

        [Fact]
        public void GetUsers_ListsTheUsersAllowedOnHandhelds()
        {
            // IF NOT EXISTS lets reruns find category 7 and permission 950 already present without
            // inserting duplicates.
            Sql("IF NOT EXISTS (SELECT 1 FROM PermissionCategories WHERE Id = 7) INSERT INTO PermissionCategories (Id, Name) VALUES (7, 'PPC')");
            Sql("IF NOT EXISTS (SELECT 1 FROM PERMISSION WHERE PERMISSION_ID = 950) INSERT INTO PERMISSION (PERMISSION_ID, PERMISSION_CATEGORY_ID) VALUES (950, 7)");
            int group = Insert("INSERT INTO USER_GROUP (USER_GROUP_NAME_VC) VALUES (@p0)", tag);
            Sql("INSERT INTO PERMISSION_OF_USER_GROUP (USER_GROUP_ID, PERMISSION_ID) VALUES (@p0, 950)", group);
            // The first user's group holds permission 950 and the second user's group 0 holds
            // none, so only the first may be listed.
            int allowed = User("A" + tag, group), other = User("B" + tag, 0);
            var users = wcf.GetUsers().USERS;
            Assert.Contains(users, u => u.USERS_ID == allowed && u.USERS_FULL_NAME_VC == "Full A" + tag);
            Assert.DoesNotContain(users, u => u.USERS_ID == other);
        }

        [Fact]
        public void GetMemberByMobileNumber_GivesTheMember()
        {
            int id = Member("M" + tag, "0912" + tag);
            Assert.Equal(id, wcf.GetMemberByMobileNumber("0912" + tag).Id);
            // An unknown mobile gives null.
            Assert.Null(wcf.GetMemberByMobileNumber("0000" + tag));
        }

        [Fact]
        public void GetMemberById_GivesTheMemberWithItsPhones()
        {
            int id = Member("M" + tag, "0913" + tag);
            Sql("INSERT INTO MEMBER_PHONE (MEMBER_ID, MEMBER_PHONE_VC, MEMBER_PHONE_TYPE_IN) VALUES (@p0, '0913', 1)", id);
            var m = wcf.GetMemberById(id);
            Assert.Equal(new object[] { "M" + tag, "0913" + tag, "0913" }, new object[] { m.Name, m.Mobile, m.MemberPhones.Single().Phone });
        }

        [Fact]
        public void EditMember_StoresTheChanges()
        {
            var m = wcf.GetMemberById(Member("M" + tag, "0914" + tag));
            m.Name = "N" + tag;
            // The edit replaces the member's phone list with the single phone 88.
            m.MemberPhones = new List<Zennenex.POS.Model.Members.EntityModels.MemberPhone> { new Zennenex.POS.Model.Members.EntityModels.MemberPhone { Phone = "88", PhoneType = 2 } };
            Assert.Equal("N" + tag, wcf.EditMember(m).Name);
            Assert.Equal("88", wcf.GetMemberById(m.Id).MemberPhones.Single().Phone);
        }

        [Fact]
        public void GetAllMessageForWaiter_ListsTheStoredMessages()
        {
            int table = NewTable(Kind("K" + tag), "T" + tag);
            wcf.SendMessageForWaiter(table, "bill " + tag);
            Assert.Contains(wcf.GetAllMessageForWaiter(), m => m.TableId == table && m.Message == "bill " + tag && m.Status == 1);
            // Marking the message received removes it from later reads, so it does not remain in
            // other tests' lists.
            wcf.ReceivedMessage(table, true);
        }

        [Fact]
        public void GetTimeSpanOrderDate_IsTheTimeSinceTheOrderOnTheServersClock()
        {
            var span = wcf.GetTimeSpanOrderDate(DateTime.Now.AddHours(-1));
            // A range of 59 to 61 minutes allows for the time the call takes and for rounding.
            Assert.InRange(span.TotalMinutes, 59, 61);
        }

        [Fact]
        public void CheckDatabaseConnection_IsTrueWhenTheServerAnswers_FalseOtherwise()
        {
            Assert.True(PPCServerDatalayer.CheckDatabaseConnection());
            // Nothing listens on port 1 of loopback, and the 2-second timeout keeps the failing
            // check short.
            ConnectionUtility.ConnectionString = "Data Source=127.0.0.1,1;Initial Catalog=POS;User ID=sa;Password=sa;Connect Timeout=2";
            try { Assert.False(PPCServerDatalayer.CheckDatabaseConnection()); }
            finally { ConnectionUtility.ConnectionString = ConnectionString; }
        }

        [Fact]
        public void Settings_KeepTheirDefaultsWhenMissingOrUnparsable()
        {
            // Unparsable values keep their defaults: "maybe" gives false, "soon" gives
            // DateTime.MinValue, and 9, which is not a SelectDescriptionType, gives All. Keys left
            // out keep defaults of 1, 1 and true.
            var s = PosSettings.FromValues(new Dictionary<int, string> { [(int)PostSymbolsEnum.ShowWPFConsole] = "maybe", [(int)PostSymbolsEnum.DateBasedDiscountFromDate] = "soon", [(int)PostSymbolsEnum.SelectDescriptionType] = "9" });
            Assert.Equal(new object[] { false, 1, 1, true, DateTime.MinValue, Zennenex.Infrastructure.Enums.SelectDescriptionType.All },
                new object[] { s.ShowWPFConsole, s.SWaiterMenuId, s.DigitalMenuUserId, s.CanEditFactureAfterPrintFacture, s.DateBasedDiscountFromDate, s.SelectDescriptionType });
            // Text that is not a number leaves the menu id at its default of 1.
            WithSetting(PostSymbolsEnum.SWaiterMenuId, "x1", () => Assert.Equal(1, Services.CurrentSettings.SWaiterMenuId));
            // "YES" in capitals still counts as true for this flag.
            WithSetting(PostSymbolsEnum.ShowWPFConsole, "YES", () => Assert.True(Services.CurrentSettings.ShowWPFConsole));
        }
    }
}
