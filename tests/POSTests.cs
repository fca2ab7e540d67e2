/*
 * Checks HostHelper.GetOrderCheckoutPrice on one order holding one item, where the item carries
 * two fees and an extra and the order carries one fee and a discount. The expected total is worked
 * out by hand.
 */
using System;
using POS.Common;
using RMS.Data;
using Xunit;

namespace Tests
{
    public class POSTests
    {
        [Fact]
        public void Checkout_price_applies_item_fees_around_the_item_extra_and_order_fees_around_the_order_discount()
        {
            var now = DateTime.UtcNow;
            // Quantity 2 at a price of 10, with a service fee, a coupon cut and an extra of 3.
            var item = OrderedItemData.Create(1, 1, 1, "tea", 2, Price.Create(10), 1, 1, OrderedItemStates.Ordered,
                new[] { AppliedFee.Create(0, 0, FeeTypes.ItemFlatIncrease, "service", 10M), AppliedFee.Create(0, 1, FeeTypes.ItemFlatCut, "coupon", Price.Create(-5)) },
                AppliedFee.Create(Price.Create(3)), null, "", now, now);
            // The order adds a night fee of 50M and a discount of -2, both applied to the item
            // subtotal.
            var order = OrderData.Create(1, 1, OrderStates.Serving, new[] { AppliedFee.Create(0, 0, FeeTypes.OrderFlatIncrease, "night", 50M) },
                null, AppliedFee.Create(Price.Create(-2)), 1, 1, "", null, null, now, now);

            // (2 x 10 + 10% + 3 - 5) = 20, then + 50% - 2 = 28
            Assert.Equal(28M, HostHelper.GetOrderCheckoutPrice(order, new[] { item }).Value);
        }
    }
}
