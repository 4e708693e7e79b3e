/*
 * Exercises order saving and editing through the Android and WCF services against the shared
 * database. Each test instance first writes its own user, table category, description priced 50
 * and ware priced 1000, all named with a random tag. Tests build orders with Order, save them with
 * Save, and check stored rows, totals and refusal messages. Settings change only inside
 * WithSettings, which records the prior values, writes the new ones and puts the old ones back in
 * a finally block. InBothBranches runs a body once with ShowWPFConsole "no" and once with "yes".
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using PPCServerAndroid;
using PPCServerWCFService;
using PPCServerWCFService.BaseClasses;
using Zennenex.POS.BusinessLogic.Console.Invoice;
using Table = Zennenex.POS.BusinessLogic.Console.Saloon.Table;
using Zennenex.POS.NewBusiness.PermissionBusiness;
using Zennenex.POS.NewBusiness.Security;
using Zennenex.POS.SettingController.Business;
using Xunit;
using static BackEnd.Tests.DatabaseFixture;
using AndroidFacture = PPCServerAndroid.Facture;

namespace BackEnd.Tests
{
    /// <summary>Saving and editing orders in both branches of ShowWPFConsole, and the member operations, on data each test writes.</summary>
    [Collection("Database")]
    public class OrderTests
    {
        /// <summary>
        /// One Android service per test; xUnit builds a new class instance for every test, so the
        /// constructor's rows are fresh each time.
        /// </summary>
        private readonly PPCServiceAndroid service = new PPCServiceAndroid();
        /// <summary>
        /// First ten hex characters of a new GUID, appended to names so rows of different tests and
        /// runs can be told apart and found by name.
        /// </summary>
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 10);
        /// <summary>
        /// Ids written by the constructor: the plain user without permissions, the 1000-priced
        /// ware, the description priced 50 and the table category that NewTable uses.
        /// </summary>
        private readonly int user, ware, description, kind;

        public OrderTests()
        {
            // Points notifications at localhost, taking the port from NOTIFICATION_PORT and
            // falling back to 8734; the first test reads the log the notification listener writes.
            Settings.NotificationServiceServerAddress = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("NOTIFICATION_PORT") ?? "8734") + "/FactureUpdateNotificationService";
            user = NewUser();
            kind = Insert("INSERT INTO FACTURE_OUTPUT_KIND (FACTURE_OUTPUT_KIND_NAME_VC, FACTURE_OUTPUT_KIND_TYPE_ID) VALUES (@p0, 1)", tag);
            // Each ordered unit that carries this description adds 50 to the price, so 2 + 1 units
            // of the ware come to 3 x 1050 = 3150.
            description = Insert("INSERT INTO [DESCRIPTION] (DESCRIPTION_VC, DESCRIPTION_PRICE_IN) VALUES (@p0, 50)", "D" + tag);
            ware = NewWare(1000);
        }

        /// <summary>
        /// Each call adds a new free table, so a test that needs an empty table calls it again
        /// rather than reusing one.
        /// </summary>
        private int NewTable() => Insert("INSERT INTO FACTURE_OUTPUT (FACTURE_OUTPUT_KIND_ID, FACTURE_OUTPUT_NAME_VC) VALUES (@p0, @p1)", kind, "T" + tag);

        /// <summary>
        /// Creates a ware and lists it on the waiter menu at the given price; a positive stock
        /// turns on ware transactions with that available quantity, and zero leaves them off.
        /// </summary>
        private int NewWare(int price, int stock = 0)
        {
            int id = Insert("INSERT INTO WARE (WARE_NAME_VC, WARE_USE_WARE_TRANSACTION_BL, WARE_AVAILABLE_QUANTITY_FL) VALUES (@p0, @p1, @p2)", "W" + tag + price, stock > 0, stock);
            Sql("INSERT INTO MENU_CONTAINER (MENU_ID, WARE_ID, WARE_PRICE_IN) VALUES (@p0, @p1, @p2)", Services.CurrentSettings.SWaiterMenuId, id, price);
            // Reads the menu through a session-less WCF service once the ware's menu row exists;
            // every new ware is followed by this read.
            new PPCWCFService(null).GetMenu();
            return id;
        }

        /// <summary>
        /// Creates a group holding the given permissions and a user in it, then returns the user
        /// id; with no arguments the user has no permissions.
        /// </summary>
        private static int NewUser(params PermissionConstant[] permissions)
        {
            int group = Insert("INSERT INTO USER_GROUP (USER_GROUP_NAME_VC) VALUES ('g')");
            foreach (var p in permissions) Sql("INSERT INTO PERMISSION_OF_USER_GROUP (USER_GROUP_ID, PERMISSION_ID) VALUES (@p0, @p1)", group, (int)p);
            return Insert("INSERT INTO USERS (USERS_NAME_VC, USER_GROUP_ID) VALUES ('u', @p0)", group);
        }

        /// <summary>
        /// Lines of the class's ware are priced 1000 and any other ware 500; a Description of 0
        /// gives the line an empty option list.
        /// </summary>
        private AndroidFacture Order(int table, int userId, params (int Ware, double Quantity, string Text, int Description)[] lines)
        {
            var order = new AndroidFacture { TableId = table, UserId = userId, Description = "for " + tag };
            foreach (var l in lines)
                order.FactureContainers.Add(new FactureContainer { WareId = l.Ware, Quantity = l.Quantity, Price = l.Ware == ware ? 1000 : 500, Description = l.Text,
                    Descriptions = l.Description == 0 ? new System.Collections.Generic.List<FactureContainerDescription>() : new System.Collections.Generic.List<FactureContainerDescription> { new FactureContainerDescription { DescriptionId = l.Description } } });
            return order;
        }

        /// <summary>
        /// Asserts that the Android save reports success, then reads the id from the invoice now on
        /// the table and writes it into order.Id, so the same object can be saved again as an edit.
        /// </summary>
        private int Save(AndroidFacture order, bool edit = false)
        {
            Assert.True(service.SaveFacture("device", order, edit));
            return order.Id = Invoice.GetInvoiceOnTable(order.TableId).Id;
        }

        private static void WithSettings(Action test, params (PostSymbolsEnum Id, string Value)[] settings)
        {
            // Old values are read before any write, so restoring puts back what was there before
            // this call; a missing row yields null.
            var old = settings.Select(s => Sql("SELECT SETTING_VALUE_VC FROM SETTINGS WHERE SETTING_ID = @p0", (int)s.Id)).ToList();
            foreach (var s in settings) SetSetting(s.Id, s.Value);
            try { test(); }
            finally
            {
                // This runs in finally, so a failing assertion still restores each setting: a
                // setting that had no row is deleted, and the others get their old value back.
                for (int i = 0; i < settings.Length; i++)
                    Sql(old[i] == null ? "DELETE SETTINGS WHERE SETTING_ID = @p0" : "UPDATE SETTINGS SET SETTING_VALUE_VC = @p1 WHERE SETTING_ID = @p0", (int)settings[i].Id, old[i]);
                PPCMonitor.Program.Configure(ConnectionString);
            }
        }

        /// <summary>
        /// Each branch runs inside its own WithSettings, so the given settings are restored between
        /// the "no" run and the "yes" run.
        /// </summary>
        private static void InBothBranches(Action test, params (PostSymbolsEnum Id, string Value)[] settings)
        {
            foreach (var branch in new[] { "no", "yes" })
                WithSettings(test, settings.Concat(new[] { (PostSymbolsEnum.ShowWPFConsole, branch) }).ToArray());
        }

        /// <summary>
        /// Passes when save throws an exception of any type whose message contains the given text;
        /// a save that returns without throwing fails the test.
        /// </summary>
        private static void Refused(string message, Action save) => Assert.Contains(message, Assert.ThrowsAny<Exception>(save).Message);

        /// <summary>
        /// Expects a single stored line, because repeated lines of the same ware, text and
        /// description are merged into one; quantity is their sum and total is the whole order's
        /// price.
        /// </summary>
        private void AssertStored(int id, double quantity, int total)
        {
            var stored = service.GetFactureByID("device", id);
            var line = stored.FactureContainers.Single();
            Assert.Equal(new object[] { "for " + tag, ware, quantity, 1000, "hot", description, total },
                new object[] { stored.Description, line.WareId, line.Quantity, line.Price, line.Description, line.Descriptions.Single().DescriptionId, stored.TotalPrice });
        }

        [Fact]
        public void SaveFacture_FirstBranch_StoresTheOrderAndItsEdit_TheTableBusy_TheNotificationServerTold()
        {
            // Without the log variable the test stops here, before it touches the database.
            string log = Environment.GetEnvironmentVariable("NOTIFICATION_LOG");
            Assert.True(log != null, "NOTIFICATION_LOG names the notification stand-in's record (start-services.sh sets it)");
            int table = NewTable();
            WithSettings(() =>
            {
                // Two lines of the same ware, text and description are stored as one line of 3: 3
                // x (1000 + 50) = 3150.
                int id = Save(Order(table, user, (ware, 2, "hot", description), (ware, 1, "hot", description)));
                AssertStored(id, 3, 3150);
                Assert.Equal(1, service.GetTableStatus("device", table));
                // The listener's log gains one "update <id>" line per save.
                Assert.Contains("update " + id, File.ReadAllLines(log));

                // The edit replaces the lines with 4 units under the same id: 4 x 1050 = 4200, one
                // history row and a second notification line.
                var edit = Order(table, user, (ware, 4, "hot", description));
                edit.Id = id;
                Save(edit, true);
                AssertStored(id, 4, 4200);
                Assert.Equal(1, Convert.ToInt32(Sql("SELECT COUNT(*) FROM FACTURE_HISTORY WHERE FACTURE_ID = @p0", id)));
                Assert.Equal(2, File.ReadAllLines(log).Count(l => l == "update " + id));

                // With the ware's menu row gone, the edit is refused and the stored order keeps
                // its 4 units and 4200.
                Sql("DELETE MENU_CONTAINER WHERE WARE_ID = @p0", ware);
                Refused("به دلیل عدم بروزرسانی محصولات منو", () => service.SaveFacture("device", edit, true));
                AssertStored(id, 4, 4200);
            }, (PostSymbolsEnum.ShowWPFConsole, "no"));
        }

        [Fact]
        public void SaveFacture_SecondBranch_StoresTheOrderAndItsEdit_TheTableBusy()
        {
            int table = NewTable();
            WithSettings(() =>
            {
                // These are the same figures as in the first branch: 3 x 1050 = 3150, then 4 x
                // 1050 = 4200 after the edit.
                int id = Save(Order(table, user, (ware, 2, "hot", description), (ware, 1, "hot", description)));
                AssertStored(id, 3, 3150);
                Assert.Equal(1, service.GetTableStatus("device", table));
                // In this branch the table token reads Guid.Empty after the save.
                Assert.Equal(Guid.Empty, Table.GetTableToken(table));

                var edit = Order(table, user, (ware, 4, "hot", description));
                edit.Id = id;
                Save(edit, true);
                AssertStored(id, 4, 4200);
                // After the save and one edit, the kitchen monitor holds one row in state 1 and
                // one in state 2 for this order.
                Assert.Equal(new[] { 1, 1 }, Enumerable.Range(1, 2).Select(s => Convert.ToInt32(Sql("SELECT COUNT(*) FROM KITCHEN_MONITOR WHERE FACTURE_ID = @p0 AND KITCHEN_MONITOR_STATE_IN = @p1", id, s))));
                Assert.Equal(1, Convert.ToInt32(Sql("SELECT COUNT(*) FROM FACTURE_HISTORY WHERE FACTURE_ID = @p0", id)));
            }, (PostSymbolsEnum.ShowWPFConsole, "yes"));
        }

        [Fact]
        public void SaveFacture_DigitalMenuOrder_IsSavedUnderTheDigitalMenuUser_WithTheCustomerFoundOrCreated()
        {
            // A separate user is set as the digital-menu user; orders go in with the class user
            // but must be stored under this one.
            int digitalMenuUser = NewUser(), first = NewTable(), second = NewTable();
            string mobile = "09" + tag;
            WithSettings(() =>
            {
                // Both orders carry the same mobile and name, so the query below must find one
                // member id that both stored orders share.
                foreach (int table in new[] { first, second })
                {
                    var order = Order(table, user, (ware, 1, "", 0));
                    // Source type 7 is sent with a mobile and a member name; the stored order
                    // keeps 7 as SourceTypeId.
                    order.FactureSourceType = 7;
                    order.Mobile = mobile;
                    order.MemberName = "M" + tag;
                    Save(order);
                }
                int member = Convert.ToInt32(Sql("SELECT MEMBER_ID FROM MEMBER WHERE MEMBER_MOBILE_VC = @p0 AND MEMBER_NAME_VC = @p1", mobile, "M" + tag));
                foreach (int table in new[] { first, second })
                {
                    var saved = Invoice.GetInvoiceOnTable(table);
                    Assert.Equal(new object[] { digitalMenuUser, 7, member }, new object[] { saved.UserId, saved.SourceTypeId, saved.MemberId });
                }
            }, (PostSymbolsEnum.DigitalMenuUserId, digitalMenuUser.ToString()), (PostSymbolsEnum.ShowWPFConsole, "no"));
        }

        [Fact]
        public void ChangingMemberByTableID_SetsTheMemberOfTheTablesOrder_RefusesAFreeTable()
        {
            // The member's name and mobile are both the tag.
            int table = NewTable(), member = Insert("INSERT INTO MEMBER (MEMBER_NAME_VC, MEMBER_MOBILE_VC) VALUES (@p0, @p0)", tag);
            // Before anything is saved the table has no order, so changing its member is refused.
            Refused("سفارش موجود نمی باشد", () => service.ChangingMemberByTableID(table, member));
            int id = Save(Order(table, user, (ware, 1, "", 0)));
            Assert.True(service.ChangingMemberByTableID(table, member));
            Assert.Equal(member, Convert.ToInt32(Sql("SELECT MEMBER_ID FROM FACTURE WHERE FACTURE_ID = @p0", id)));
        }

        [Fact]
        public void GetMemberSummaryLastOrder_GivesAMembersOrdersNewestFirst_PagedWithTheirLines()
        {
            int member = Insert("INSERT INTO MEMBER (MEMBER_NAME_VC) VALUES (@p0)", "M" + tag);
            // Three orders on three new tables, with quantities 1, 2 and 3, each tied to the same
            // member; ids keeps them in saving order.
            var ids = Enumerable.Range(1, 3).Select(q =>
            {
                int table = NewTable(), id = Save(Order(table, user, (ware, q, "hot", description)));
                service.ChangingMemberByTableID(table, member);
                return id;
            }).ToList();
            // With pages of two, page 0 holds the two newest orders and page 1 the remaining one,
            // so together they run ids[2], ids[1], ids[0].
            var page0 = service.GetMemberSummaryLastOrder(member, 0, 2);
            var page1 = service.GetMemberSummaryLastOrder(member, 1, 2);
            Assert.Equal(new[] { ids[2], ids[1], ids[0] }, page0.Concat(page1).Select(f => f.Id));
            // page0[0] is the newest order, the one of quantity 3; it carries the member's name
            // and the ware's name as NewWare made it.
            var line = page0[0].FactureContainers.Single();
            Assert.Equal(new object[] { "M" + tag, ware, "W" + tag + 1000, 3.0, "hot", description },
                new object[] { page0[0].MemberName, line.WareId, line.WareName, line.Quantity, line.Description, line.Descriptions.Single().DescriptionId });
        }

        [Fact]
        public void SaveFactureForNewConsole_WantsTheTablesCurrentToken_AndAFreeTable()
        {
            int table = NewTable();
            var wcf = new PPCWCFService(new Session { UserId = user });
            var dataset = new DatasetFacture();
            // One new order row with FACTURE_ID 0 and one line of 2 x ware at 1000 with no
            // description, so the saved total is 2000; the member is left null, and the stored
            // order comes back with member 1.
            dataset.FACTURE.AddFACTURERow("for " + tag, table, user, 0, 0, 0, 0, 0, DateTime.Now, 0, "", 0, 1, 1, null).FACTURE_ID = 0;
            dataset.FACTURE_CONTAINER.AddFACTURE_CONTAINERRow(dataset.FACTURE[0], 1, ware, 2, 1000, "", 1);
            dataset.FACTURE[0].SetMEMBER_IDNull();
            // Taking a second token makes the first one stale, and a save that presents the stale
            // token is refused.
            Guid stale = wcf.ChangeTableToken(table), current = wcf.ChangeTableToken(table);
            Refused(".کاربر دیگری در حال ذخیره کردن فاکتور بر روی این میز می باشد", () => wcf.SaveFactureForNewConsole(dataset, false, stale));
            var saved = wcf.SaveFactureForNewConsole(dataset, false, current)[0];
            Assert.Equal(new object[] { true, 2000 }, new object[] { saved.IsSaved, saved.TotalPrice });
            var onTable = Invoice.GetInvoiceOnTable(table);
            Assert.Equal(new object[] { saved.Id, 1 }, new object[] { onTable.Id, onTable.MemberId });
            // Once the order is saved the table is busy: no new token is issued, and saving the
            // same new order again with the current token is refused.
            Refused("امکان ثبت فاکتور بر روی میز پر وجود ندارد", () => wcf.ChangeTableToken(table));
            Refused("این میز دارای سفارش است.", () => wcf.SaveFactureForNewConsole(dataset, false, current));
        }

        [Fact]
        public void SaveFactureAccountingAndInventory_PostsTheSaleOnce_ReplacingAnEarlierPosting()
        {
            // The new accounts receive the posting; the ware's formula takes 0.5 of the item per
            // unit from the new inventory.
            int type = Insert("INSERT INTO ACCOUNT_TYPE (ACCOUNT_TYPE_NAME_VC) VALUES ('t')");
            int sales = Insert("INSERT INTO ACCOUNT (ACCOUNT_NAME_VC, ACCOUNT_TYPE_ID) VALUES ('sales', @p0)", type), cash = Insert("INSERT INTO ACCOUNT (ACCOUNT_NAME_VC, ACCOUNT_TYPE_ID) VALUES ('cash', @p0)", type);
            int item = Insert("INSERT INTO ITEM (ITEM_NAME_VC) VALUES (@p0)", tag), inventory = Insert("INSERT INTO INVENTORY (INVENTORY_NAME_VC) VALUES (@p0)", tag);
            Sql("INSERT INTO WARE_FORMULA (MENU_ID, WARE_ID, ITEM_ID, SOURCE_INVENTORY_ID, ITEM_SECONDARY_QUANTITY_FL) VALUES (@p0, @p1, @p2, @p3, 0.5)", Services.CurrentSettings.SWaiterMenuId, ware, item, inventory);
            // The order is 2 x 1000 with no description, so the sale amounts to 2000 and the
            // formula takes 2 x 0.5 = 1 item.
            int id = Save(Order(NewTable(), user, (ware, 2, "", 0)));
            // The two settings given by raw ids hold the sales and cash account ids while the
            // postings run; posting twice must still leave a single bill.
            WithSettings(() =>
            {
                PPCServerDatalayer.SaveFactureAccountingAndInventory(id);
                PPCServerDatalayer.SaveFactureAccountingAndInventory(id);
            }, ((PostSymbolsEnum)1044, sales.ToString()), ((PostSymbolsEnum)1045, cash.ToString()));
            int bill = Convert.ToInt32(Sql("SELECT ACCOUNTING_BILL_ID FROM FACTURE WHERE FACTURE_ID = @p0 AND FACTURE_ACCOUNTING_SAVED_BL = 1", id));
            // On the bill stored with the order, cash sums to 2000 and sales to -2000; an account
            // id of 0 turns the query into a count of the bill's articles, which is 2.
            Assert.Equal(new[] { 2000L, -2000L, 2L }, new[] { cash, sales, 0 }.Select(a => Convert.ToInt64(Sql("SELECT " + (a == 0 ? "COUNT(*)" : "SUM(ARTICLE_PRICE_IN)") + " FROM ARTICLE WHERE ACCOUNTING_BILL_ID = @p0 AND (ACCOUNT_ID = @p1 OR @p1 = 0)", bill, a))));
            Assert.Equal(1, Convert.ToInt32(Sql("SELECT COUNT(*) FROM ACCOUNTING_BILL WHERE ACCOUNTING_BILL_DESCRIPTION_VC = @p0", "Sale facture " + id)));
            // The item's inventory transactions sum to -1: one item out for 2 units at 0.5 each.
            Assert.Equal(-1.0, Convert.ToDouble(Sql("SELECT SUM(Quantity) FROM LegacyInventoryTransaction WHERE ForeignId = @p0 AND ItemId = @p1", id, item)));
        }

        [Fact]
        public void InventoryTransactions_OfTheSale_AreWrittenWhenEnabled()
        {
            int item = Insert("INSERT INTO ITEM (ITEM_NAME_VC) VALUES (@p0)", tag);
            // The formula takes 2 items per unit from inventory 1, so 3 units take 6 and an edit
            // down to 1 unit leaves 2.
            Sql("INSERT INTO WARE_FORMULA (MENU_ID, WARE_ID, ITEM_ID, SOURCE_INVENTORY_ID, ITEM_SECONDARY_QUANTITY_FL) VALUES (@p0, @p1, @p2, 1, 2)", Services.CurrentSettings.SWaiterMenuId, ware, item);
            int table = NewTable();
            // Polls up to 50 times, 100 ms apart, while no transaction for the item exists, then
            // returns the summed quantity; the polling lets the transactions appear after the save
            // has returned.
            double Taken() { for (int i = 0; i < 50 && Sql("SELECT COUNT(*) FROM LegacyInventoryTransaction WHERE ItemId = @p0", item) as int? == 0; i++) Thread.Sleep(100); return Convert.ToDouble(Sql("SELECT SUM(Quantity) FROM LegacyInventoryTransaction WHERE ItemId = @p0", item)); }
            WithSettings(() =>
            {
                var order = Order(table, user, (ware, 3, "", 0));
                Save(order);
                Assert.Equal(-6.0, Taken());
                // The same object is edited down to 1 unit, and the loop waits up to another 5
                // seconds for the sum to move from -6 to -2.
                order.FactureContainers[0].Quantity = 1;
                Save(order, true);
                for (int i = 0; i < 50 && Taken() != -2.0; i++) Thread.Sleep(100);
                Assert.Equal(-2.0, Taken());
            }, (PostSymbolsEnum.IsInventoryTransactionForSaleFactureEnable, "yes"), (PostSymbolsEnum.ShowWPFConsole, "no"));
        }

        [Fact]
        public void ConditionalDiscounts_ByPriceAndByDate_AddUp_InBothBranches()
        {
            // The date range runs from yesterday to tomorrow, so the date discount applies. The 3
            // x 1000 = 3000 order clears the 2000 minimum, so 10% plus 5% gives 15% and 3000 x
            // 0.85 = 2550. The 1000 order gets only the 5%, giving 950.
            InBothBranches(() =>
            {
                int big = Save(Order(NewTable(), user, (ware, 3, "", 0))), small = Save(Order(NewTable(), user, (ware, 1, "", 0)));
                Assert.Equal(new object[] { 15, 2550, 5, 950 }, new object[] { service.GetFactureByID("d", big).DampingPercent, service.GetFactureByID("d", big).TotalPrice,
                    service.GetFactureByID("d", small).DampingPercent, service.GetFactureByID("d", small).TotalPrice });
            }, (PostSymbolsEnum.PriceBasedDiscountIsActive, "yes"), (PostSymbolsEnum.PriceBasedDiscountMinPrice, "2000"), (PostSymbolsEnum.PriceBasedDiscountPercent, "10"),
               (PostSymbolsEnum.DateBasedDiscountIsActive, "yes"), (PostSymbolsEnum.DateBasedDiscountFromDate, DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd")),
               (PostSymbolsEnum.DateBasedDiscountToDate, DateTime.Now.AddDays(1).ToString("yyyy-MM-dd")), (PostSymbolsEnum.DateBasedDiscountPercent, "5"));
        }

        [Fact]
        public void AnEdit_IsRefusedAfterPrinting_UnlessTheSettingAllowsIt_InBothBranches()
        {
            // The outer settings forbid editing after printing. A print count of 1 written
            // straight to the order gets the edit refused, and a nested WithSettings that allows
            // it lets the same edit through before the outer value is restored.
            InBothBranches(() =>
            {
                var order = Order(NewTable(), user, (ware, 1, "", 0));
                int id = Save(order);
                Sql("UPDATE FACTURE SET FACTURE_LAST_PRINT_NO_IN = 1 WHERE FACTURE_ID = @p0", id);
                Refused("پس از چاپ فاکتور نمی توان فاکتور را ویرایش کرد", () => service.SaveFacture("d", order, true));
                WithSettings(() => Save(order, true), (PostSymbolsEnum.CanEditFactureAfterPrintFacture, "yes"));
            }, (PostSymbolsEnum.CanEditFactureAfterPrintFacture, "no"));
        }

        [Fact]
        public void AnEdit_OfAnotherUsersOrder_NeedsThePermission_OrTheOrdersWaiter_InBothBranches()
        {
            InBothBranches(() =>
            {
                int table = NewTable(), id = Save(Order(table, user, (ware, 1, "", 0)));
                // Same table and id, but saved by a fresh user without permissions, so the edit is
                // refused as another user's order.
                var other = Order(table, NewUser(), (ware, 2, "", 0));
                other.Id = id;
                Refused("این فاکتور توسط شما ثبت نشده و نمی توانید آن را تغییر دهید", () => service.SaveFacture("d", other, true));
                other.UserId = NewUser(PermissionConstant.PPCCan_EditFactureCreatedByOtherUsers);
                Save(other, true);
                // The waiter rule is checked only in the ShowWPFConsole "yes" run: a plain new
                // user becomes the order's delivering waiter through a GARCON row, and the edit is
                // then accepted.
                if (!Services.CurrentSettings.ShowWPFConsole) return;
                other.UserId = NewUser();
                Sql("UPDATE FACTURE SET FACTURE_OUTPUT_DELIVEREDBY_ID = @p0 WHERE FACTURE_ID = @p1", Insert("INSERT INTO GARCON (USERS_ID) VALUES (@p0)", other.UserId), id);
                Save(other, true);
            });
        }

        [Fact]
        public void ANewOrder_OnABusyTable_IsRefused_InBothBranches()
        {
            InBothBranches(() =>
            {
                int table = NewTable();
                Save(Order(table, user, (ware, 1, "", 0)));
                // The expected refusal text depends on the branch and is read from the settings
                // that WithSettings wrote.
                Refused(Services.CurrentSettings.ShowWPFConsole ? "امکان ثبت فاکتور بر روی میز پر وجود ندارد" : "این میز دارای سفارش است.",
                    () => service.SaveFacture("d", Order(table, user, (ware, 1, "", 0)), false));
            });
        }

        [Fact]
        public void ConvertDatasetFactureToFacture_MergesLinesOfTheSameWarePriceDescriptionsAndText()
        {
            var dataset = new DatasetFacture();
            // Five lines of the same ware: the first two match in price, text and option and merge
            // into quantity 3, while the others differ in text, option or price and stay apart.
            dataset.FACTURE.AddFACTURERow("", NewTable(), user, 0, 0, 0, 0, 0, DateTime.Now, 0, "", 0, 1, 1, null).FACTURE_ID = 0;
            foreach (var (quantity, price, text, option) in new[] { (1, 1000, "hot", true), (2, 1000, "hot", true), (1, 1000, "cold", true), (1, 1000, "hot", false), (1, 900, "hot", true) })
            {
                var row = dataset.FACTURE_CONTAINER.AddFACTURE_CONTAINERRow(dataset.FACTURE[0], 1, ware, quantity, price, text, 1);
                if (option) dataset.FACTURE_CONTAINER_DESCRIPTION.AddFACTURE_CONTAINER_DESCRIPTIONRow(row, description);
            }
            var facture = new PPCWCFService(null).ConvertDatasetFactureToFacture(dataset, false);
            Assert.Equal(new[] { "3 1000 hot 1", "1 1000 cold 1", "1 1000 hot 0", "1 900 hot 1" },
                facture.FactureContainers.Select(c => $"{c.Quantity} {c.UnitPrice} {c.Descriptions} {c.FactureContainerDescriptions.Count}"));
            // Each unit that carries the option adds 50: 3 x 1050 + 1050 + 1000 + (900 + 50) =
            // 6150.
            Assert.Equal(3 * 1050 + 1050 + 1000 + 950, facture.TotalPrice);
        }

        [Fact]
        public void SecondBranch_RefusesEditingAnOnlineOrder_ReducingLinesWithoutThePermission_AndAFinishedWare()
        {
            // A second ware priced 500, which is marked finished near the end of the test.
            int finished = NewWare(500);
            WithSettings(() =>
            {
                var order = Order(NewTable(), user, (ware, 3, "", 0));
                int id = Save(order);
                // Reducing 3 units to 1 needs a permission the plain user lacks; the new user also
                // needs the edit-others permission because it did not create the order.
                order.FactureContainers[0].Quantity = 1;
                Refused("شما مجوز کم کردن محصولات فاکتور را ندارید", () => service.SaveFacture("d", order, true));
                order.UserId = NewUser(PermissionConstant.CanReduceFactureContainer, PermissionConstant.PPCCan_EditFactureCreatedByOtherUsers);
                Save(order, true);
                Assert.Equal(1.0, service.GetFactureByID("d", id).FactureContainers.Single().Quantity);

                // Source type 3 makes the stored order count as online, and after that the edit is
                // refused.
                Sql("UPDATE FACTURE SET SOURCE_TYPE_ID = 3 WHERE FACTURE_ID = @p0", id);
                Refused("امکان ویرایش فاکتور انلاین وجود ندارد", () => service.SaveFacture("d", order, true));

                // WareStatus 0 marks the ware finished, and a new order for it is refused with a
                // message naming the ware.
                Sql("UPDATE WARE SET WareStatus = 0 WHERE WARE_ID = @p0", finished);
                Refused(" موجودی  محصولات W" + tag + "500 به اتمام رسیده است ", () => service.SaveFacture("d", Order(NewTable(), user, (finished, 1, "", 0)), false));
            }, (PostSymbolsEnum.ShowWPFConsole, "yes"));
        }

        [Fact]
        public void SecondBranch_ALowInventoryWare_AsksForConfirmation_RefusedWhenNobodyConfirms()
        {
            // A ware with 1 in stock and an order line for 2, saved through the WCF path while
            // ware inventory is on.
            int scarce = NewWare(500, stock: 1), table = NewTable();
            var dataset = new DatasetFacture();
            dataset.FACTURE.AddFACTURERow("", table, user, 0, 0, 0, 0, 0, DateTime.Now, 0, "", 0, 1, 1, null).FACTURE_ID = 0;
            dataset.FACTURE_CONTAINER.AddFACTURE_CONTAINERRow(dataset.FACTURE[0], 1, scarce, 2, 500, "", 1);
            var wcf = new PPCWCFService(new Session { UserId = user });
            WithSettings(() =>
            {
                // With no handler attached the save is cancelled; each attempt takes a fresh table
                // token.
                Assert.Throws<OperationCanceledException>(() => wcf.SaveFactureForNewConsole(dataset, false, wcf.ChangeTableToken(table)));
                string asked = null;
                // The handler records the question and answers with the field confirm, read at
                // call time, so it refuses until confirm is set below.
                wcf.OnLowInventoryConfirmation += (sender, e) => { asked = e.Message; e.UserConfirmed = confirm; };
                Assert.Throws<OperationCanceledException>(() => wcf.SaveFactureForNewConsole(dataset, false, wcf.ChangeTableToken(table)));
                Assert.Contains("W" + tag + "500 - موجودی: 1", asked);
                // When finished wares may not be sold, the save is refused outright, with the same
                // name and stock in the message.
                WithSettings(() => Refused("W" + tag + "500 - موجودی: 1", () => wcf.SaveFactureForNewConsole(dataset, false, wcf.ChangeTableToken(table))),
                    (PostSymbolsEnum.CanSaleFinishedWaresInPPCWCF, "no"));
                confirm = true;
                // Once confirmed, the save goes through and the stock drops from 1 to 1 - 2 = -1.
                Assert.True(wcf.SaveFactureForNewConsole(dataset, false, wcf.ChangeTableToken(table))[0].IsSaved);
                Assert.Equal(-1.0, Convert.ToDouble(Sql("SELECT WARE_AVAILABLE_QUANTITY_FL FROM WARE WHERE WARE_ID = @p0", scarce)));
            }, (PostSymbolsEnum.IsWareInventoryActive, "yes"));
        }

        /// <summary>
        /// The answer the low-inventory handler gives; it stays false until the last step of that
        /// test.
        /// </summary>
        private bool confirm;
    }
}
