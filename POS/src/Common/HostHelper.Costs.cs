/*
 * Computes an order's checkout total and a per-fee breakdown from its items and its order-level
 * fees. The With and Without variants build an item set from the shared OrderedItemData cache,
 * either substituting or removing the given items, and pass it to the pricing overload.
 * GetOrderFees follows the same steps as that overload, but records each fee's fixed amount under
 * its name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RMS.Common;
using RMS.Data;
using Shark.Runtime;

namespace POS.Common
{
	static partial class HostHelper
	{
		/// <summary>
		/// Given items replace cached items with the same ID, and the order's other cached items
		/// are appended. With no items given, the result is just the order's cached items.
		/// </summary>
		public static Price GetOrderCheckoutPriceWith(OrderData order, params OrderedItemData[] items)
		{
			var xs = Cache<UInt64, OrderedItemData>.Data;
			var iids = new UInt64[items.Length];
			var xis = new List<OrderedItemData>();
			for (var i = 0; i < iids.Length; i++)
			{
				xis.Add(items[i]);
				iids[i] = items[i].ID;
			}
			for (var i = 0; i < xs.Length; i++)
				if (xs[i].OrderID == order.ID && Array.IndexOf(iids, xs[i].ID) < 0) xis.Add(xs[i]);

			return GetOrderCheckoutPrice(order, xis.ToArray());
		}

		/// <summary>
		/// Prices the order as if the given items were gone: only the order's cached items whose
		/// IDs are not listed are priced.
		/// </summary>
		public static Price GetOrderCheckoutPriceWithout(OrderData order, params OrderedItemData[] items)
		{
			var xs = Cache<UInt64, OrderedItemData>.Data;
			var iids = new UInt64[items.Length];
			for (var i = 0; i < iids.Length; i++) iids[i] = items[i].ID;
			var xis = new List<OrderedItemData>();
			for (var i = 0; i < xs.Length; i++)
				if (xs[i].OrderID == order.ID && Array.IndexOf(iids, xs[i].ID) < 0) xis.Add(xs[i]);

			return GetOrderCheckoutPrice(order, xis.ToArray());
		}

		public static Price GetOrderCheckoutPrice(OrderData order)
		{
			return GetOrderCheckoutPriceWith(order, new OrderedItemData[0]);
		}

		public static Price GetOrderCheckoutPrice(OrderData order, OrderedItemData[] items)
		{
			// Of an item's fees, only ItemFlatIncrease and ItemFlatCut are used; at order level,
			// only OrderFlatIncrease and OrderFlatCut. Every other fee type is ignored here.
			var sum = new Price();
			for (var i = 0; i < items.Length; i++)
			{
				var fees = items[i].Fees;
				AppliedFee[] xfs = new AppliedFee[0], rfs = new AppliedFee[0];

				if (fees != null)
				{
					for (var j = 0; j < fees.Length; j++)
					{
						switch (fees[j].Type)
						{
							case FeeTypes.ItemFlatIncrease:
								xfs += fees[j];
								break;
							case FeeTypes.ItemFlatCut:
								rfs += fees[j];
								break;
						}
					}
				}

				// Each item's terms combine in a fixed order: scaled price, then increases, then
				// the item's extra fee plus discount, then cuts. The order level repeats this
				// shape on the running sum.
				sum += items[i].Scale * items[i].Price + xfs + (items[i].ExtraFee + items[i].Discount) + rfs;
			}

			AppliedFee[] xts = new AppliedFee[0], rts = new AppliedFee[0];

			if (order.Fees != null)
			{
				for (var j = 0; j < order.Fees.Length; j++)
				{
					switch (order.Fees[j].Type)
					{
						case FeeTypes.OrderFlatIncrease:
							xts += order.Fees[j];
							break;
						case FeeTypes.OrderFlatCut:
							rts += order.Fees[j];
							break;
					}
				}
			}

			sum = sum + xts + (order.ExtraFee + order.Discount) + rts;
			// A total that is not above zero is replaced by zero in the same currency, so
			// discounts never yield a negative checkout price.
			return sum > 0 ? sum : Price.Create(0, sum.Currency);
		}

		public static AppliedFee[] GetOrderFees(OrderData order, OrderedItemData[] items)
		{
			// Maps each fee name to its accumulated fee, so amounts from every item and from the
			// order level that share a name add into one entry.
			var foss = new Dictionary<String, AppliedFee>();
			// A zero price carrying the order total's currency, used as the running cost.
			var cost = order.TotalPrice * 0;

			for (var i = 0; i < items.Length; i++)
			{
				var fees = items[i].Fees;
				AppliedFee[] xfs = new AppliedFee[0], rfs = new AppliedFee[0];

				if (fees != null)
				{
					for (var j = 0; j < fees.Length; j++)
					{
						switch (fees[j].Type)
						{
							case FeeTypes.ItemFlatIncrease:
								xfs += fees[j];
								break;
							case FeeTypes.ItemFlatCut:
								rfs += fees[j];
								break;
						}
					}
				}

				var sum = items[i].Price.Clone() * items[i].Scale;
				// Fixed amounts of the item's increase fees, measured against the item's scaled
				// price.
				var cs = sum.GetFixedFees(xfs);

				var sp = AppliedFee.Create((new AppliedFee() + items[i].ExtraFee + items[i].Discount).PercentageValue);
				for (var k = 0; k < cs.Length; k++)
				{
					if (!foss.ContainsKey(cs[k].Name)) foss[cs[k].Name] = AppliedFee.Create(cs[k].Name, 0);
					foss[cs[k].Name].FixedValue += cs[k].FixedValue + sp;
				}

				sum = sum + sp + cs + (new AppliedFee() + items[i].ExtraFee + items[i].Discount).FixedValue;
				// Cuts are measured against the item sum after its increases and its extra fee and
				// discount have been added.
				cs = sum.GetFixedFees(rfs);

				for (var k = 0; k < cs.Length; k++)
				{
					if (!foss.ContainsKey(cs[k].Name)) foss[cs[k].Name] = AppliedFee.Create(cs[k].Name, 0);
					foss[cs[k].Name].FixedValue += cs[k].FixedValue;
				}

				cost += sum + cs;
			}

			AppliedFee[] xts = new AppliedFee[0], rts = new AppliedFee[0];

			if (order.Fees != null)
			{
				for (var j = 0; j < order.Fees.Length; j++)
				{
					switch (order.Fees[j].Type)
					{
						case FeeTypes.OrderFlatIncrease:
							xts += order.Fees[j];
							break;
						case FeeTypes.OrderFlatCut:
							rts += order.Fees[j];
							break;
					}
				}
			}

			// Order-level increases are measured against the summed item cost. The order's extra
			// fee or discount is then measured against the cost after those increases, and
			// order-level cuts come last, against the cost after both.
			var xvs = cost.GetFixedFees(xts);
			for (var i = 0; i < xvs.Length; i++)
			{
				if (!foss.ContainsKey(xvs[i].Name)) foss[xvs[i].Name] = AppliedFee.Create(xvs[i].Name, 0);
				foss[xvs[i].Name].FixedValue += xvs[i].FixedValue;
			}

			cost += xvs;
			var ffs = new AppliedFee() + order.ExtraFee + order.Discount;
			var ss = ffs.ToFixed(cost);
			if (ss.FixedValue != 0)
			{
				// The entry name is a localized extra-fee or discount label, chosen by the sign of
				// the amount, followed by the fee's percentage of the cost in brackets. Entries
				// with the same label and percentage therefore merge.
				var on = Language.Get(ss.FixedValue > 0 ? "print-label-order-extra-fee" : "print-label-order-discount", "") + " (" + (String)ffs.ToPercentage(cost) + ")";
				if (!foss.ContainsKey(on))
				{
					ss.Name = on;
					foss[on] = ss;
				}
				else foss[on].FixedValue += ss.FixedValue;
				cost += ss;
			}

			xvs = cost.GetFixedFees(rts);
			for (var i = 0; i < xvs.Length; i++)
			{
				if (!foss.ContainsKey(xvs[i].Name)) foss[xvs[i].Name] = AppliedFee.Create(xvs[i].Name, 0);
				foss[xvs[i].Name].FixedValue += xvs[i].FixedValue;
			}

			var vs = new AppliedFee[foss.Count];
			foss.Values.CopyTo(vs, 0);
			return vs;
		}
	}
}
