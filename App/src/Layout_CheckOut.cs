/*
 * Fills the checkout panel: it shows the order total in the selected currency, primes the cash box
 * with the adapter's display price, and recomputes the change each time the cash text is parsed.
 * Both methods resolve the currency the same way, falling back to the first populated currency.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

using Business = POS.Business;
using Data = RMS.Data;

[System.Serializable]
public class Layout_CheckOut : Layout
{
    internal GO_CheckOut go;

    public KBInput kbInput;
    public KBBox kbBoxCash;

    public UILabel lbTotal;
    public UILabel lbChange;
    public UILabel lbHint;
    
    protected override void OnDoLayout()
    {
        Business.Currency[] currencies;
        Business.Currency curCurrency;

        Business.Currency.Populate(out currencies);
        curCurrency = currencies.FirstOrDefault();
        try {
            // An out-of-range index is swallowed, leaving the first currency, or null when there
            // are none.
            curCurrency = currencies[VALS.CurCurrencyIndex];
        } catch (Exception) { }

        lbTotal.text = Localization.Get("str-OrderTotal") + ":\n" + go.adapter.checkOutPrice.ToString((Data.CurrencyData)curCurrency);
        lbChange.text = lbHint.text = string.Empty;
        // The box starts at 0 so that DisplayChange clears the labels before the keyboard and
        // suggestions are attached to it.
        kbBoxCash.strVal = "0";
        DisplayChange(kbBoxCash.strVal);
        kbInput.curBox = kbBoxCash;
        kbInput.SuggestionsOrSearch();
        // The display price then replaces 0 and passes through suggestion choice, data conversion
        // and a click that selects the box.
        kbBoxCash.strVal = go.adapter.displayPrice.ToString();
        kbInput.SuggestionsChose(kbBoxCash.strVal);
        kbBoxCash.StringToDATAthenDISPLAY();
        kbBoxCash.OnClick();
    }

    public void DisplayChange(string str)
    {
        // Every non-digit is stripped before parsing, so "12,500" reads as 12500 and "12.50" as
        // 1250; unparsable text yields 0.
        decimal checkout = 0;
        decimal change = 0;
        // parse cash amount
        decimal.TryParse(Regex.Replace(str, "([^0-9])", string.Empty), out checkout);
        // calucate change amount and display
        decimal tocheckout = 0;

        Business.Currency[] currencies;
        Business.Currency curCurrency;

        Business.Currency.Populate(out currencies);
        curCurrency = currencies.FirstOrDefault();
        try {
            curCurrency = currencies[VALS.CurCurrencyIndex];
        } catch (Exception) { }

        // The checkout price is converted into the same currency before comparing; cash at or
        // below it clears both labels.
        tocheckout = MT.ShorterDecimal(go.adapter.checkOutPrice.ConvertTo((Data.CurrencyData)curCurrency).Value);
        if (checkout <= tocheckout) {
            change = 0;
            lbChange.text = string.Empty;
            lbHint.text = string.Empty;
        }
        else if (checkout > tocheckout) {
            change = checkout - tocheckout;
            lbChange.text = Localization.Get("str-ChkOutChange") + ": " + (string)Data.Price.Create(change, (Data.CurrencyData)curCurrency);
            // When the change divided by 10000 prints with a separator, as 5000 giving 0.5, and
            // the language is Vietnamese, up to eight 1000 increments are tried for a hint showing
            // a larger tendered amount and its change.
            string ends = (change / 10000).ToString();
            if (Localization.language == "Tiếng Việt")
                if (ends.Contains(".") || ends.Contains(",")) {
                    for (int i = 1; i < 9; i++) {
                        ends = ((checkout - (change + 1000 * i)) / 10000).ToString();
                        if (!ends.Contains(".")) {
                            lbHint.text = "Gợi ý: Nếu khách đưa " + (string)Data.Price.Create(checkout + 1000 * i, (Data.CurrencyData)curCurrency) +
                                " thì\ntrả lại tròn " + (string)Data.Price.Create(checkout + 1000 * i - tocheckout, (Data.CurrencyData)curCurrency);
                            break;
                        }
                    }
                }
        }
    }
    
    protected override void OnReSet()
    {
        kbBoxCash.ReSet();
        kbInput.curBox = null;
    }
}
