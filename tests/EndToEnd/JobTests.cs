using System;
using System.Linq;
using System.Threading;
using POS.Business;
using RMS.Data;
using RMS.Security;
using Xunit;

namespace EndToEnd
{
    /// <summary>
    /// The terminal's jobs, driven through the calls the app's screens make.
    /// </summary>
    [Collection("Terminals")]
    public class JobTests
    {
        readonly Terminals _Terminals;

        public JobTests(Terminals terminals) => _Terminals = terminals;

        [Fact]
        public void Staff_log_in_with_their_pin_and_out_and_a_wrong_pin_is_refused()
        {
            var ben = Staff.Get(2);
            Assert.Equal(LoginResult.RejectedAccessDenied, Terminals.Async<LoginResult>(cb => ben.LoginASync("9999", cb)));
            Assert.Equal(LoginResult.Succeeded, Terminals.Async<LoginResult>(cb => ben.LoginASync("2222", cb)));
            Assert.Equal(2UL, Staff.Current.ID);

            Assert.True(ben.Logout());
            Assert.Null(Staff.Current);
        }

        [Fact]
        public void Items_added_to_a_free_table_create_its_order_and_later_ones_join_it_and_both_reach_the_server()
        {
            Terminals.LoginStaff(1, "1111");
            var table = Table.Get(2);
            Assert.Null(table.Order);

            Assert.True(table.AddItems(new[] { OrderingItem.Create(1, null, null, 1, "") }));
            var order = table.Order;
            Assert.NotNull(order);
            Assert.True(table.AddItems(new[] { OrderingItem.Create(3, null, null, 2, "no onions") }));
            Assert.Equal(order.ID, table.Order.ID);
            Assert.Equal(new ulong[] { 1, 3 }, OrderedItem.Get(order).Select(i => i.MenuItemID).OrderBy(id => id));

            Assert.True(SpinWait.SpinUntil(() =>
            {
                var central = Terminals.Central();
                return central?.Orders?.Any(o => o.ID == order.ID) == true && central.OrderedItems?.Count(i => i.OrderID == order.ID) == 2;
            }, 60000));
        }

        [Fact]
        public void A_checked_out_order_frees_its_table_and_is_listed_among_the_finished_orders()
        {
            Terminals.LoginStaff(1, "1111");
            var table = Table.Get(3);
            Assert.True(table.AddItems(new[] { OrderingItem.Create(2, null, null, 1, "") }));
            var order = table.Order;

            Assert.True(order.Checkout(false));
            Assert.True(SpinWait.SpinUntil(() => table.Order == null, 10000));

            var day = FinishedOrder.AllDays.Last();
            Assert.True(FinishedOrder.Count(day) >= 1);
            var finished = FinishedOrder.Get(day, 100, 0).Single(f => f.Order.ID == order.ID);
            Assert.Equal(3.30M, finished.Order.CheckoutPrice.Value); // with the shop's 10% service fee
            Assert.True(finished.Reprint());
        }
    }
}
