/*
 * Lays out a cell for browsing finished orders in one of two MGUI.UIState modes. In ViewFODates it
 * shows a day from daData as weekday and dd/MM on the bgDA background. In ViewFO it shows one
 * finished order from foData, with table, time, staff and price, on bgFO. A cell with no data for
 * the current mode, or in any other state, is renamed "zhidden" and deactivated. The string fields
 * keep the last values rendered.
 */
using System;
using POS.Business;
using RMS.Data;
using UnityEngine;

[Serializable]
public class Layout_FinishedDatesOrdersCell : LayoutCell
{

    internal string dayOfWeek;
    internal string date;
    internal string tableName;
    internal string staffName;
    internal string time;
    internal string price;
    internal string oid;

    internal GO_FinishedDatesOrdersCell go;

    public UILabel lbName;
    public UILabel lbDetail;
    public UISprite bgDA;
    public UISprite bgFO;



    protected override void OnOnDoLayout()
    {
        // Without a linked cell nothing is changed, not even the name prefix at the end.
        if (go == null)
            return;
        if (go.adapter == null)
        {
            go.gameObject.name = "zhidden";
            go.gameObject.SetActive(false);
        }
        else if (MGUI.UIState == GUIState.ViewFODates && go.adapter.daData != null)
        {
            dayOfWeek = go.adapter.daData.Value.DayOfWeek.LocalizedDayOfWeek();
            lbName.text = "\n" + dayOfWeek;
            // dd/MM gives for example "05/03" for 5 March; the same text names the GameObject.
            date = go.adapter.daData.Value.ToString("dd/MM");
            string s;
            go.gameObject.name = s = date;
            lbDetail.text = s;
            lbDetail.text += "\n";

            bgDA.gameObject.SetActive(true);
            bgFO.gameObject.SetActive(false);
            go.gameObject.SetActive(true);
        }
        else if (MGUI.UIState == GUIState.ViewFODates && go.adapter.daData == null)
        {
            go.gameObject.name = "zhidden";
            go.gameObject.SetActive(false);
        }
        else if (MGUI.UIState == GUIState.ViewFO && go.adapter.foData != null)
        {
            if (go.adapter.foData.Order != null)
            {
                // Time comes from the order's last update after CorrectTime, formatted in 24-hour
                // HH:mm such as "14:05".
                var ft = go.adapter.foData.Order.LastUpdate.CorrectTime();
                dayOfWeek = ft.DayOfWeek.LocalizedDayOfWeek();
                date = ft.ToString("dd/MM");
                time = ft.ToString("HH:mm");
                price = (string)go.adapter.foData.Order.CheckoutPrice;
                oid = go.adapter.foData.Order.ID.ToString();
                // A table or staff member that can't be found is shown by ID instead, e.g. table
                // 12 becomes "#12".
                var tt = BusinessEntity<Table, TableData>.Get(go.adapter.foData.Order.TableID);
                tableName = tt != null ? tt.Name : "#" + go.adapter.foData.Order.TableID;
                var st = BusinessEntity<Staff, StaffData>.Get(go.adapter.foData.Order.LastStaffID);
                staffName = st != null ? st.Name : "#" + go.adapter.foData.Order.LastStaffID;

                string s;
                go.gameObject.name = s = tableName;
                lbName.text = s;
                lbName.text += "\n[sub] " + time;
                lbDetail.text = staffName + "\n" + price.LbColor(MC.JalmezaOrange);
            }
            else
            {
                // With no Order, the cell shows only the friendly name with hyphens turned into
                // spaces, so "a-b" reads "a b".
                go.gameObject.name = "Order==null";
                lbName.text = string.Empty;
                lbDetail.text = go.adapter.foData.FriendlyName.Replace("-", " ");
            }

            bgDA.gameObject.SetActive(false);
            bgFO.gameObject.SetActive(true);
            go.gameObject.SetActive(true);
        }
        else if (MGUI.UIState == GUIState.ViewFO && go.adapter.foData == null)
        {
            go.gameObject.name = "zhidden";
            go.gameObject.SetActive(false);
        }
        else
        {
            go.gameObject.name = "zhidden";
            go.gameObject.SetActive(false);
        }

        // Every branch sets the name first, so the "_" prefix never stacks across layouts:
        // "zhidden" becomes "_zhidden" and "05/03" becomes "_05/03".
        go.gameObject.name = "_" + go.gameObject.name;
    }
}
