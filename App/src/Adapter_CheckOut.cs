/*
 * Copies the current price into the checkout price and shows the smallest cash amount KBInput
 * suggests for it, in the current order's checkout currency.
 */
using System;
using UnityEngine;

using Business = POS.Business;
using Data = RMS.Data;

[System.Serializable]
public class Adapter_CheckOut : Adapter
{
    internal GO_CheckOut go;
    
    public Data.Price curPrice;
    public Data.Price checkOutPrice;
    public Data.Price displayPrice;
    
    protected override void OnBindData()
    {
        checkOutPrice = curPrice;
        float[] suggests = KBInput.SuggestCash((float)checkOutPrice.Value, 0);
        // With no suggestions the result is 0; for suggestions 50, 20 and 100 the loop keeps 20.
        float minProper = suggests.Length > 0 ? suggests[0] : 0;
        for (int i = 1; i < suggests.Length; i++) minProper = Math.Min(minProper, suggests[i]);
        displayPrice = Data.Price.Create((decimal)minProper, MGUI.CurOrder.CheckoutPrice.Currency);
    }
}
