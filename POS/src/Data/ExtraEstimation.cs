/*
 * Estimates an order's checkout total and clamps a fee so that the total cannot go below zero. A
 * constructor first folds the order, an item or a bare price into a cached running total, and
 * sorts order-level fees into two lists. GetCheckoutPrice then adds a candidate fee to that total
 * and the lists. For an Order, each item adds its price, its own extra and discount, and any
 * item-level fees.
 */
using System;
using RMS.Data;
using POS.Business;

namespace POS.Data
{
    /// <summary>
    /// Holds state only after construction; the instance can then be asked for several candidate
    /// fees without rebuilding the totals.
    /// </summary>
    public class ExtraEstimation
    {
        /// <summary>
        /// This variable works just like a cache memory so checkout estimation can run faster. 
        /// </summary>
        Price totalWithFees = new Price();

        /// <summary>
        /// Order fees added before the candidate fee. These are filled from OrderDiscount fees.
        /// Empty when not built from an order.
        /// </summary>
        AppliedFee[] beforeExtra = new AppliedFee[0];
        /// <summary>
        /// Order fees added after the candidate fee. These are filled from OrderExtra fees.
        /// </summary>
        AppliedFee[] afterExtra = new AppliedFee[0];

        public ExtraEstimation(Price price)
        {
            totalWithFees = price;
        }
        public ExtraEstimation(OrderedItem item)
        {
            // A null item leaves the default empty price and no fees.
            if (item == null)
                return;

            totalWithFees = item.Price;
        }
        public ExtraEstimation(Order order)
        {
            if (order == null)
                return;

            // Multiplying the order total by zero starts the sum at zero while taking its value
            // from the order's own price.
            totalWithFees = order.TotalPrice * 0;
            for (int i = 0; i < order.Items.Length; i++)
            {
                var fees = order.Items[i].Fees;

                var itemBeforeFee = new AppliedFee[0];
                var itemAfterFee = new AppliedFee[0];
                if (fees != null)
                {
                    for (int j = 0; j < fees.Length; j++)
                    {
                        switch (fees[j].Type)
                        {
                            // Only these two item fee types are gathered. Fees of any other type
                            // are ignored here.
                            case FeeTypes.ItemExtra:    itemBeforeFee += fees[j]; break;
                            case FeeTypes.ItemDiscount: itemAfterFee += fees[j]; break;
                        }
                    }
                }

                totalWithFees += order.Items[i].Price + itemAfterFee + (order.Items[i].ExtraFee + order.Items[i].Discount) + itemBeforeFee;
            }
            var orderFees = order.Fees;
            if (orderFees != null)
            {
                for (int i = 0; i < orderFees.Length; i++)
                {
                    switch (orderFees[i].Type)
                    {
                        case FeeTypes.OrderExtra:     afterExtra += orderFees[i]; break;
                        case FeeTypes.OrderDiscount: beforeExtra += orderFees[i]; break;
                    }
                }
            }
        }

        public Price GetCheckoutPrice(ref AppliedFee subject, AppliedFee addition)
        {
            // Suppose the cached total is 100 and the order discounts are -10, giving 90. With no
            // after-fees, a subject of -95 and an addition of 0, the candidate is -5.
            var mergedBeforeFees = totalWithFees + beforeExtra;
            var totalPriceCandidate = mergedBeforeFees + (subject + addition) + afterExtra;
            if (totalPriceCandidate < 0)
            {
                var currentState = (AppliedFee)(Price.Create(0, totalPriceCandidate.Currency) - afterExtra - (mergedBeforeFees + addition));
                // In that example currentState is 0 - 0 - 90 = -90. The subject becomes -90, or
                // that amount turned into a percentage of 90 if the subject was percentage based.
                subject = subject.PercentageValue != 0 ? currentState.ToPercentage(mergedBeforeFees) : currentState;
            }

            // The result is the candidate computed before subject was adjusted. Callers read the
            // adjusted fee back through the ref parameter.
            return totalPriceCandidate;
        }
    }
}
