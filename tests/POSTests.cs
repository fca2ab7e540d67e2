using System;
using POS.Business;
using POS.Common;
using POS.Net;
using RMS.Data;
using Shark.Net;
using Shark.Net.Protocols;
using Shark.Runtime;
using Xunit;

namespace Tests
{
    public class POSTests
    {
        [Fact]
        public void Shop_initialize_starts_the_terminal()
        {
            TestHost.StartShop();

            Assert.True(Server<Fat>.IsAcceptingSocket);
            Assert.True(Client._Singleton.IsRunning);
            Assert.True(Synchronizer._Singleton.IsRunning);
            Assert.True(Host._Singleton.IsRunning);
        }

        [Fact]
        public void Checkout_price_applies_item_fees_around_the_item_extra_and_order_fees_around_the_order_discount()
        {
            var now = DateTime.UtcNow;
            var item = OrderedItemData.Create(1, 1, 1, "tea", 2, Price.Create(10), 1, 1, OrderedItemStates.Ordered,
                new[] { AppliedFee.Create(0, 0, FeeTypes.ItemFlatIncrease, "service", 10M), AppliedFee.Create(0, 1, FeeTypes.ItemFlatCut, "coupon", Price.Create(-5)) },
                AppliedFee.Create(Price.Create(3)), null, "", now, now);
            var order = OrderData.Create(1, 1, OrderStates.Serving, new[] { AppliedFee.Create(0, 0, FeeTypes.OrderFlatIncrease, "night", 50M) },
                null, AppliedFee.Create(Price.Create(-2)), 1, 1, "", null, null, now, now);

            // (2 x 10 + 10% + 3 - 5) = 20, then + 50% - 2 = 28
            Assert.Equal(28M, HostHelper.GetOrderCheckoutPrice(order, new[] { item }).Value);
        }

        [Fact]
        public void An_order_that_is_paid_or_cancelled_no_longer_holds_its_table()
        {
            TestHost.StartShop();
            var now = DateTime.UtcNow;
            Cache<ulong, TableData>.Update(9001, TableData.Create(9001, "T1", 0, TableStates.Free, now, now));
            var table = Table.Get(9001);

            foreach (var state in new[] { OrderStates.Paid, OrderStates.Canceled })
            {
                Cache<ulong, OrderData>.Update(9002, OrderData.Create(9002, 9001, OrderStates.Serving, new AppliedFee[0], null, null, 1, 1, "", null, null, now, now));
                Assert.Equal(9002UL, table.Order?.ID);

                Cache<ulong, OrderData>.Update(9002, OrderData.Create(9002, 9001, OrderStates.Serving | state, new AppliedFee[0], null, null, 1, 1, "", null, null, now, now));
                Assert.Null(table.Order);
            }
        }
    }
}
