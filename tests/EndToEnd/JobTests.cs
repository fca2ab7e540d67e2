/*
 * Drives a terminal in this process, a second terminal and the central server replacement, all
 * supplied by the shared Terminals fixture, through the jobs the app's screens perform: staff and
 * shop login, table locks, ordering, changing, moving and checking out orders, bartender mode,
 * online orders, updates, emergency mode and the player's start. The tests share live state: the
 * logged-in staff member, each table's order and lock, and the server's shop.xml, which ChangeShop
 * edits in place. DeclarationOrder runs them in the order they are written, so the tests that stop
 * or replace the server or this terminal come last. Many steps finish asynchronously, so tests
 * poll with SpinWait.SpinUntil and call WaitUnlocked before taking a table's lock again.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using POS.Business;
using POS.Data;
using RMS.Net;
using RMS.Data;
using RMS.Security;
using Xunit;

namespace EndToEnd
{
    /// <summary>
    /// The terminal's jobs, driven through the calls the app's screens make.
    /// </summary>
    [Collection("Terminals")]
    [TestCaseOrderer("EndToEnd.DeclarationOrder", "EndToEnd")]
    public class JobTests
    {
        /// <summary>
        /// The "Terminals" collection's fixture, created once for the run and passed to each test
        /// instance through the constructor; it provides the data root and the second terminal.
        /// </summary>
        readonly Terminals _Terminals;

        public JobTests(Terminals terminals) => _Terminals = terminals;

        [Fact]
        public void Staff_log_in_with_their_pin_and_out_and_a_wrong_pin_is_refused()
        {
            var ben = Staff.Get(2);
            // Terminals.Async blocks until the login callback fires, so the result is compared
            // directly; a wrong PIN comes back as RejectedAccessDenied rather than as an
            // exception.
            Assert.Equal(LoginResult.RejectedAccessDenied, Terminals.Async<LoginResult>(cb => ben.LoginASync("9999", cb)));
            Assert.Equal(LoginResult.Succeeded, Terminals.Async<LoginResult>(cb => ben.LoginASync("2222", cb)));
            // After a successful login, Staff.Current holds the staff member who logged in, here
            // ID 2.
            Assert.Equal(2UL, Staff.Current.ID);

            // Logout reports success and clears Staff.Current, so the next test finds no one
            // logged in unless it logs someone in itself.
            Assert.True(ben.Logout());
            Assert.Null(Staff.Current);
        }

        [Fact]
        public void A_table_locked_by_one_client_is_refused_to_another_and_freed_by_its_unlock()
        {
            Terminals.LoginStaff(1, "1111");
            // The second terminal logs its own staff member in across its application domain; its
            // login does not change Staff.Current in this domain.
            Assert.Equal(LoginResult.Succeeded, _Terminals.Second.StaffLogin(2, "2222"));
            var table = Table.Get(1);

            Assert.True(table.Lock());
            // While this terminal holds table 1's lock, the second terminal's attempt to lock it
            // returns false.
            Assert.False(_Terminals.Second.Lock(1));

            Assert.True(table.Unlock());
            // Once this terminal has unlocked it, the second terminal can lock it; it then unlocks
            // it again so later tests find table 1 free.
            Assert.True(_Terminals.Second.Lock(1));
            Assert.True(_Terminals.Second.Unlock(1));
        }

        [Fact]
        public void Items_added_to_a_free_table_create_its_order_and_later_ones_join_it_and_both_reach_the_server()
        {
            Terminals.LoginStaff(2, "2222");
            var table = Table.Get(2);
            // Table 2 must start with no order, because the first AddItems is expected to create
            // one.
            Assert.Null(table.Order);

            Assert.True(table.AddItems(new[] { OrderingItem.Create(1, null, null, 1, "") }));
            var order = table.Order;
            Assert.NotNull(order);
            // AddItems ends with an asynchronous unlock, so waiting here keeps the second AddItems
            // from running while the first one's lock is still held.
            WaitUnlocked(table);
            Assert.True(table.AddItems(new[] { OrderingItem.Create(3, null, null, 2, "no onions") }));
            Assert.Equal(order.ID, table.Order.ID);
            // Both additions end up in the same order: menu item 1, then menu item 3 with its
            // note.
            Assert.Equal(new ulong[] { 1, 3 }, OrderedItem.Get(order).Select(i => i.MenuItemID).OrderBy(id => id));

            // Polls the central server's data for up to 60 s until it holds the order and both of
            // its items, because the terminal passes changes on during its synchronisation cycles.
            Assert.True(SpinWait.SpinUntil(() =>
            {
                var central = Terminals.Central();
                return central?.Orders?.Any(o => o.ID == order.ID) == true && central.OrderedItems?.Count(i => i.OrderID == order.ID) == 2;
            }, 60000));
            WaitUnlocked(table);
            // Cancelling leaves table 2 free for the later tests that use it.
            Assert.True(order.Cancel());
        }

        [Fact]
        public void A_checked_out_order_frees_its_table_is_not_checked_out_again_and_is_listed_among_the_finished_orders()
        {
            // NewOrder puts menu item 2 on table 3 and returns with this terminal holding the
            // table's lock.
            var order = NewOrder(3, 2);
            // A paid order leaves the terminal's cache, and its ID with it.
            ulong id = order.ID;
            var table = Table.Get(3);
            // Staff member 4 performs the checkout, replacing the waiter that NewOrder logged in.
            Terminals.LoginStaff(4, "4444");

            Assert.True(order.Checkout(false));
            // The checkout frees the table asynchronously, so the test polls until table 3 has no
            // order and no lock.
            Assert.True(SpinWait.SpinUntil(() => table.Order == null && !table.IsLocked, 10000));
            // A second tap on the checkout button: the paid order is no longer live.
            Assert.Null(Order.Get(id));
            Assert.False(order.Checkout(false));

            FinishedOrder finished = null;
            // Searches every day of finished orders until one carries the saved ID; the assignment
            // inside the lambda keeps the match for the asserts that follow.
            Assert.True(SpinWait.SpinUntil(() => FinishedOrder.AllDays.Any(day => FinishedOrder.Count(day) >= 1
                && (finished = FinishedOrder.Get(day, 100, 0).SingleOrDefault(f => f.Order.ID == id)) != null), 30000));
            Assert.Equal(3.30M, finished.Order.CheckoutPrice.Value); // with the shop's 10% service fee
            // Reprint is only reachable through the FinishedOrder, since the order itself is no
            // longer live.
            Assert.True(finished.Reprint());
        }

        /// <summary>
        /// Changes the central server's data file, which it reads again.
        /// </summary>
        void ChangeShop(string text, string by)
        {
            // Replaces every occurrence of text in the shop.xml under the fixture's root; if the
            // text does not match exactly, the file is left as it was and the waiting test times
            // out.
            string shop = Path.Combine(_Terminals.Root, "shop.xml");
            File.WriteAllText(shop, File.ReadAllText(shop).Replace(text, by));
        }

        /// <summary>
        /// Waits until the tables are free of locks: adding items, cancelling and checking out end
        /// with an UnlockASync that would undo a lock taken right after them.
        /// </summary>
        static void WaitUnlocked(params Table[] tables) => Assert.True(SpinWait.SpinUntil(() => tables.All(t => !t.IsLocked), 10000));

        /// <summary>
        /// The waiter puts the menu items on the free table.
        /// </summary>
        static Order NewOrder(ulong table, params ulong[] menuItems)
        {
            // Every order is placed by staff member 2, so callers that check out log someone else
            // in afterwards.
            Terminals.LoginStaff(2, "2222");
            var t = Table.Get(table);
            Terminals.AddItems(t, menuItems);
            // The order screen holds the table's lock while the order is changed.
            WaitUnlocked(t);
            // The lock must succeed: a lock still held from an earlier step fails the test here
            // rather than later.
            Assert.True(t.Lock());
            // This is the order that AddItems created, and the table stays locked by this
            // terminal.
            return t.Order;
        }

        /// <summary>
        /// Returns the first ordered item of that menu item that has not been cancelled; First
        /// throws if there is none.
        /// </summary>
        static OrderedItem Item(Order order, ulong menuItem) => OrderedItem.Get(order).First(i => i.MenuItemID == menuItem && !i.IsCanceled);

        [Fact]
        public void The_shops_data_texts_and_bill_header_reach_the_terminal_and_a_change_on_the_server_follows()
        {
            // These counts must match the shop data the fixture copies into its root; a test that
            // edits shop.xml must not change them.
            Assert.Equal(5, Staff.Count);
            Assert.Equal(new[] { "D1", "T1", "T2", "T3" }, Table.Search(null).Where(t => t.ID != 0).Select(t => t.Name).OrderBy(n => n));
            Assert.Equal(2, MenuGroup.Count);
            Assert.Equal(4, MenuItem.Count);
            Assert.Equal(1, Fee.Count);
            Assert.Equal("EUR", Currency.DefaultCurrency.Name);
            Assert.Equal(2, Printer.Count);
            Assert.Equal("Demo Restaurant", Configuration.ShopName);
            // Language texts and the bill header's image reach the terminal after the shop's data,
            // so each is polled for up to 30 s.
            Assert.True(SpinWait.SpinUntil(() => RMS.Common.Language.Get("print-label-total") == "Total", 30000));
            Assert.True(SpinWait.SpinUntil(() => File.Exists(Path.Combine(Shark.Framework.DataDirectory, "templates", "bill-header.jpg")), 30000));

            // Renames menu item 3 in the server's file; the terminal receives the new name on a
            // later synchronisation, hence the 60 s wait.
            ChangeShop("name=\"Soup\"", "name=\"Soup of the day\"");
            Assert.True(SpinWait.SpinUntil(() => MenuItem.Get(3).Name == "Soup of the day", 60000));
        }

        [Fact]
        public void Tables_and_menu_items_are_found_by_part_of_their_name_or_code_as_the_search_box_is_typed()
        {
            // The table and menu screens search with each letter typed, narrowing the last results.
            Assert.Equal(new[] { "T1", "T2", "T3" }, Table.Search("t", true).Select(t => t.Name).OrderBy(n => n));
            // "t" matched all three T tables, so matching is case-insensitive; "t2" narrows the
            // result to one table.
            Assert.Equal(new[] { "T2" }, Table.Search("t2", true).Select(t => t.Name));
            Assert.Equal(new[] { "D1" }, Table.Search("d1", true).Select(t => t.Name));

            // "Co" and "cof" both match only menu item 2, so a longer search text keeps the same
            // single result.
            Assert.Equal(new ulong[] { 2 }, MenuItem.Search("Co", true).Select(m => m.ID));
            Assert.Equal(new ulong[] { 2 }, MenuItem.Search("cof", true).Select(m => m.ID));
            Assert.Equal(new ulong[] { 4 }, MenuItem.Search("by weight", false).Select(m => m.ID));
            // A text that matches nothing yields an empty result, not null.
            Assert.Empty(MenuItem.Search("pizza", true));
        }

        [Fact]
        public void Staff_and_menu_images_load_from_the_server()
        {
            // The staff image is polled for both its loaded flag and non-empty data, together with
            // menu item 1's image.
            Assert.True(SpinWait.SpinUntil(() => Staff.Get(1).ImageLoaded && Staff.Get(1).ImageData?.Length > 0 && MenuItem.Get(1).ImageData?.Length > 0, 30000));
        }

        [Fact]
        public void Ordered_items_are_cancelled_and_their_fee_note_and_scale_updated()
        {
            // Puts menu items 1, 2 and 4 on table 1, one of each, and keeps the table locked.
            var order = NewOrder(1, 1, 2, 4);
            OrderedItem tea = Item(order, 1), coffee = Item(order, 2), rice = Item(order, 4);

            // The callback reports that the request succeeded, but the item's IsCanceled flag
            // changes later, so the flag is polled.
            Assert.True(Terminals.Async<bool>(cb => OrderedItem.CancelASync(cb, null, coffee)));
            Assert.True(SpinWait.SpinUntil(() => coffee.IsCanceled, 10000));

            // Gives the tea a fixed extra fee of 1, which is read back through
            // ExtraFee.FixedValue.
            Assert.True(Terminals.Async<bool>(cb => OrderedItem.UpdateFeeASync(cb, null, new OrderedItemUpdateData(tea, AppliedFee.Create(Price.Create(1M)), null))));
            Assert.True(SpinWait.SpinUntil(() => tea.ExtraFee?.FixedValue?.Value == 1M, 10000));
            Assert.True(Terminals.Async<bool>(cb => OrderedItem.UpdateNoteASync(new[] { new OrderedItemUpdateData(tea, "very hot") }, cb, null)));
            // The note is sent as "very hot", and the test expects it back as "Very Hot".
            Assert.True(SpinWait.SpinUntil(() => tea.NoteText == "Very Hot", 10000));
            // UpdateScale returns its result directly, without a callback, yet the item's Scale
            // still changes later and is polled.
            Assert.True(OrderedItem.UpdateScale(new OrderedItemUpdateData(rice, 0.5M)));
            Assert.True(SpinWait.SpinUntil(() => rice.Scale == 0.5M, 10000));

            // Cancelling the order frees table 1 for the next test, which uses it again.
            Assert.True(order.Cancel());
        }

        [Fact]
        public void An_order_takes_a_fee_and_a_note_and_a_cancelled_order_frees_its_table()
        {
            var order = NewOrder(1, 3);

            // Applies a 10 percent extra fee and a fixed discount of -1 in a single update.
            Assert.True(Terminals.Async<bool>(cb => order.UpdateASync(AppliedFee.Create(10M), AppliedFee.Create(Price.Create(-1M)), cb)));
            // The note is a separate update; the following poll waits for the fee, the discount
            // and the note to appear together.
            Assert.True(Terminals.Async<bool>(cb => order.UpdateASync("window seat", cb)));
            Assert.True(SpinWait.SpinUntil(() => order.ExtraFee?.PercentageValue == 10M && order.Discount?.FixedValue?.Value == -1M && order.NoteText == "window seat", 10000));

            Assert.True(order.Cancel());
            // A cancelled order is removed from its table asynchronously.
            Assert.True(SpinWait.SpinUntil(() => Table.Get(1).Order == null, 10000));
        }

        [Fact]
        public void Orders_move_split_and_merge_between_tables()
        {
            var order = NewOrder(1, 1, 3);
            Table t1 = Table.Get(1), t3 = Table.Get(3);

            // Moving keeps the order's ID: table 3 ends up holding the same order that table 1
            // held.
            Assert.True(t1.MoveOrderTo(t3));
            Assert.True(SpinWait.SpinUntil(() => t1.Order == null && t3.Order?.ID == order.ID, 10000));

            // Each move, split and merge ends with the asynchronous unlock of both tables, so the
            // test waits for them before the next step.
            WaitUnlocked(t1, t3);
            // Splitting menu item 3 onto the free table 1 creates a new order there, leaving one
            // item on each table.
            Assert.True(t3.SplitOrderTo(t1, new[] { Item(order, 3) }));
            Assert.True(SpinWait.SpinUntil(() => t1.Order != null && OrderedItem.Get(t1.Order).Length == 1 && OrderedItem.Get(t3.Order).Length == 1, 10000));

            WaitUnlocked(t1, t3);
            // Merging back empties table 1 and brings table 3's order to two items.
            Assert.True(t1.MergeOrderTo(t3));
            Assert.True(SpinWait.SpinUntil(() => t1.Order == null && OrderedItem.Get(t3.Order).Length == 2, 10000));

            WaitUnlocked(t1, t3);
            Assert.True(t3.Order.Cancel());
        }

        [Fact]
        public void In_bartender_mode_the_bar_marks_items_as_processing_then_served_and_only_a_served_order_is_checked_out()
        {
            // Switches the server's file to bartender mode; the finally block switches it back so
            // that later checkouts need no bar marking.
            ChangeShop("bartender=\"false\"", "bartender=\"true\"");
            try
            {
                Assert.True(SpinWait.SpinUntil(() => Configuration.UseBartenderMode, 60000));
                var order = NewOrder(1, 1, 2);
                var items = OrderedItem.Get(order);
                // Staff member 3 marks the items at the bar.
                Terminals.LoginStaff(3, "3333");

                // The bar staff member selects printing group 1 before marking the items.
                Assert.True(Staff.ViewPrintingGroup(PrintingGroup.Get(1)));
                Assert.True(Terminals.Async<bool>(cb => OrderedItem.MarkAsProcessingASync(cb, null, items)));
                Assert.True(SpinWait.SpinUntil(() => items.All(i => i.IsProccessing), 10000));
                Terminals.LoginStaff(4, "4444");
                // In bartender mode, items that are only processing block the checkout.
                Assert.False(order.Checkout(false));

                Terminals.LoginStaff(3, "3333");
                Assert.True(Terminals.Async<bool>(cb => OrderedItem.MarkAsServedASync(cb, null, items)));
                Assert.True(SpinWait.SpinUntil(() => items.All(i => i.IsServed), 10000));
                Terminals.LoginStaff(4, "4444");
                // The refused checkout unlocks the table after it.
                WaitUnlocked(Table.Get(1));
                // Once every item is served, the same checkout succeeds.
                Assert.True(order.Checkout(false));
            }
            finally
            {
                // Restores the file even when an assert fails, then waits until the terminal has
                // left bartender mode.
                ChangeShop("bartender=\"true\"", "bartender=\"false\"");
                Assert.True(SpinWait.SpinUntil(() => !Configuration.UseBartenderMode, 60000));
            }
        }

        [Fact]
        public void A_staffs_gross_amount_counts_the_orders_they_checked_out()
        {
            var dora = Terminals.LoginStaff(4, "4444");
            // Reads staff member 4's amount before the checkout, because orders checked out in
            // earlier tests already count towards it.
            var before = Terminals.Async<Price>(cb => dora.GetTodayGrossAmountASync(cb)).Value;
            var order = NewOrder(1, 3);

            // NewOrder logged in staff member 2, so staff member 4 logs in again; the checkout
            // counts towards whoever is logged in.
            Terminals.LoginStaff(4, "4444");
            Assert.True(order.Checkout(false));
            // 6.50 and the 10% service fee
            Assert.True(SpinWait.SpinUntil(() => Terminals.Async<Price>(cb => dora.GetTodayGrossAmountASync(cb)).Value >= before + 7.15M, 60000));
        }

        [Fact]
        public void The_servers_online_order_is_handed_out_once_then_accepted_and_sent_for_delivery()
        {
            Terminals.LoginStaff(5, "5555");
            Order order = null;
            // Waits up to 60 s for the terminal to receive an online order from the server.
            Assert.True(SpinWait.SpinUntil(() => (order = Order.Search(null).FirstOrDefault(o => o.IsOnline)) != null, 60000));
            // The online order holds menu items 2 and 3.
            Assert.Equal(new ulong[] { 2, 3 }, OrderedItem.Get(order).Select(i => i.MenuItemID).OrderBy(id => id));
            // A direct request to the server to accept 1001 is refused, and the order is not yet
            // listed among the waiting and accepted orders.
            Assert.False(RMSCommunicator.Request<ulong, bool>("Coffee.AcceptOnlineOrder", 1001, true));
            Assert.DoesNotContain(order.ID, Order.AllWaitingAndAccepted.Select(o => o.ID));

            // Accepting the order and sending it for delivery each succeed; both flags change
            // later and are polled.
            Assert.True(order.Accept());
            Assert.True(order.Delivery());
            Assert.True(SpinWait.SpinUntil(() => order.IsAccepted && order.IsDelivering, 10000));
            Assert.Contains(order.ID, Order.AllWaitingAndAccepted.Select(o => o.ID));

            // With a cashier at work the host sorts its queued orders by delivery time; an address
            // written on two lines does not stop the orders that come after it.
            Terminals.LoginStaff(4, "4444");
            // The XML entity inside the attribute becomes a line feed, so this address reaches the
            // terminal on two lines.
            AddOnlineOrder(1002, "Finn", "4 Example Road&#10;Flat 2");
            // This order is only found if the two-line address before it did not stop the orders
            // queued after it.
            AddOnlineOrder(1003, "Gus", "5 Example Road");
        }

        void AddOnlineOrder(ulong id, string name, string address)
        {
            // Inserts an onlineorder element before every "  <printpage" in the file; it costs
            // 2.50 for one tea plus a 3.50 fee.
            ChangeShop("  <printpage", "  <onlineorder id=\"" + id + "\" name=\"" + name + "\" phone=\"555-0101\" address=\"" + address
                + "\" fee=\"3.50\" distance=\"1\" minutes=\"30\"><item menuitem=\"1\" name=\"Tea\" price=\"2.50\" /></onlineorder>\n  <printpage");
            // Waits until the terminal lists an online order under this contact name.
            Assert.True(SpinWait.SpinUntil(() => Order.Search(null).Any(o => o.IsOnline && o.DeliveryContactName == name), 60000));
        }

        [Fact]
        public void A_newer_build_on_the_server_is_downloaded_and_offered()
        {
            Directory.CreateDirectory(Path.Combine(_Terminals.Root, "updates"));
            File.WriteAllBytes(Path.Combine(_Terminals.Root, "updates", "99.0.0.0.apk"), new byte[3000]);
            // What the app's settings screen sets when it starts on an Android tablet.
            RMSApplicationUpdator.OperationSystem = OS.Android;
            RMSApplicationUpdator.ApplicationName = GO_AppSettings.ApplicationName;

            // The updater finds and downloads the build by itself once its platform and name are
            // set, so the test polls for up to 60 s.
            Assert.True(SpinWait.SpinUntil(() => RMSApplicationUpdator.UpdateAvailable, 60000));
            Assert.Equal(new Version(99, 0, 0, 0), RMSApplicationUpdator.LastUpdateVersion);
            // The downloaded file has the same length as the one on the server.
            Assert.Equal(3000, new FileInfo(RMSApplicationUpdator.LastUpdatePath).Length);
        }

        [Fact]
        public void A_second_terminal_joins_as_a_client_with_the_hosts_data_and_its_order_reaches_the_host()
        {
            Assert.True(_Terminals.Second.Joined());
            // The second terminal places menu item 1 on table 2 and returns the new order's ID.
            ulong order = _Terminals.Second.Order(2, 1);
            // The host learns of the client's order within 10 s.
            Assert.True(SpinWait.SpinUntil(() => Table.Get(2).Order?.ID == order, 10000));

            Terminals.LoginStaff(1, "1111");
            WaitUnlocked(Table.Get(2));
            // Cancelling on the host frees table 2.
            Assert.True(Table.Get(2).Order.Cancel());
        }

        [Fact]
        public void The_shop_logs_out_only_with_its_password_and_logs_in_again_but_not_with_a_wrong_one()
        {
            // A wrong password leaves the shop logged in.
            Assert.False(Shop.Logout("wrong"));
            Assert.True(Shop.Logout("secret"));
            Assert.False(Shop.IsLoggedIn);

            // The shop's login callback reports false for a wrong password.
            Assert.False(Terminals.Async<bool>(cb => Shop.LoginASync("shop", "wrong", cb)));
            Assert.True(Terminals.Async<bool>(cb => Shop.LoginASync("shop", "secret", cb)));
            // After the login, the terminal's client starts again and reloads the tables, which is
            // awaited before later tests run.
            Assert.True(SpinWait.SpinUntil(() => POS.Net.Client.Started && Table.Count >= 4, 60000));
        }

        [Fact]
        public void Emergency_mode_starts_with_the_servers_token_for_the_terminals_key_and_not_with_another()
        {
            // The terminal holds the host session that its client recorded, then loses touch with
            // the server: the shop's login no longer reaches it.
            Assert.True(SpinWait.SpinUntil(() => Shop.IsEmergencyModeReady, 60000));
            // Stops the server for this test; the finally block starts it again for the player's
            // test.
            _Terminals.StopCentral();
            try
            {
                // Without the server, the ordinary shop login fails.
                Assert.False(Shop.Login("shop", "secret"));
                string key = Shop.GenerateEmergencyModeActivationKey();
                Assert.NotNull(key);

                // A token that does not belong to the key is refused.
                Assert.False(Shop.ActiveEmergencyMode(key, "1"));
                // The token the server replacement prints for this key activates emergency mode
                // and logs the shop in.
                Assert.True(Shop.ActiveEmergencyMode(key, _Terminals.Token(key)));
                Assert.True(Shop.IsLoggedIn);
            }
            finally { _Terminals.StartCentral(); }
        }

        [Fact]
        public void The_player_starts_the_terminal_through_the_apps_start_class_against_the_central_server()
        {
            // The player's terminal takes the ports of this process's terminals, which stop first.
            _Terminals.Second.Stop();
            // Stops this process's terminal so that the player's terminal can take the ports.
            Shop.Stop();
            string data = Path.Combine(_Terminals.Root, "player");
            // The player gets a data folder of its own and the server's address as a preference.
            var player = Terminals.Mono("Player.exe", "--data \"" + data + "\" --pref serverAddress=127.0.0.1", _Terminals.Root);
            var lines = new BlockingCollection<string>();
            // Collects the player's output lines from another thread for the loop below.
            player.OutputDataReceived += (sender, e) => { if (e.Data != null) lines.Add(e.Data); };
            player.BeginOutputReadLine();
            try
            {
                bool accepting = false, synchronised = false;
                // Ends once both lines have been seen, or once 60 s pass without any new line; the
                // timeout applies per line, not to the whole wait.
                while (!(accepting && synchronised) && lines.TryTake(out string line, 60000))
                {
                    accepting |= line.StartsWith("Terminal: Fat server accepting on port ");
                    synchronised |= line.StartsWith("Terminal: time synchronised with the central server at 127.0.0.1: ");
                }
                Assert.True(accepting && synchronised);
            }
            finally
            {
                // Closing the player's input asks it to stop; if it has not exited after 30 s, it
                // is killed.
                player.StandardInput.Close();
                if (!player.WaitForExit(30000))
                    player.Kill();
            }
        }
    }
}
