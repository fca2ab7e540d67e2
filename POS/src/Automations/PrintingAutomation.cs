/*
 * Runs a recurring task that keeps the shared printer records in step with the printers installed
 * on this machine, and prints pages sent by the server. About every five minutes, records of
 * printers no longer installed are deleted and newly installed printers are added. On every pass,
 * pages after LastPrintedID are requested and rebuilt as table fragments. Each page is printed on
 * a default printer record or, failing that, through the fallback print path. The ID advances only
 * on success, so failed pages are requested again, and each pass ends with a ten-second pause.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using POS.Business;
using POS.Common;
using POS.Data.Synchronization;
using POS.Net;
using POS.Runtime;
using POS.UI;
using RMS.Common;
using RMS.Data;
using RMS.Net;
using RMS.Printing;
using RMS.Runtime;
using RMS.Runtime.Data;
using Shark;
using Shark.Components;
using Shark.Runtime;

namespace POS.Automations
{
    public class PrintingAutomation : Worker, IAutomation
    {
        /// <summary>
        /// Printer names already known to have a record. Names are only ever added, so each
        /// installed printer is created at most once while this process runs.
        /// </summary>
        private static List<string> registered = new List<string>();
        private static DateTime LastPrinterUpdate = GlobalSettings.BeginOfTime;
        /// <summary>
        /// ID of the last page printed, sent with each request for pages. It starts at 0 and is
        /// held only in memory.
        /// </summary>
        private static ulong LastPrintedID = 0;

        protected override void Initialise()
        {
            this.RegisterTask(new Task(PrinterSynchronizingTask));
        }

        private static void PrinterSynchronizingTask(object state)
        {
            if (Host.Started && Synchronizer.Ready && SystemInfo.PrintingSupport)
            {
                // Printer sync runs when more than five minutes have passed since the last one.
                // Because LastPrinterUpdate starts at BeginOfTime, the first pass always runs it.
                if ((RMSTime.UtcNow - LastPrinterUpdate).TotalMinutes > 5)
                {
                    PrinterData[] data = Cache<ulong, PrinterData>.Data;
                    PrinterInfo[] printers = SystemInfo.Printers;
                    List<string> names = new List<string>();
                    List<ulong> deletePrinters = new List<ulong>();

                    for (int i = 0; i < printers.Length; i++)
                        names.Add(printers[i].PrinterName);

                    // Records whose name matches no installed printer are collected for deletion.
                    for (int i = 0; i < data.Length; i++)
                        if (!names.Contains(data[i].Name))
                            deletePrinters.Add(data[i].ID);

                    for (int i = 0; i < data.Length; i++)
                        if (!registered.Contains(data[i].Name))
                            registered.Add(data[i].Name);

                    // Deleted records are removed from the local cache only when the delete was
                    // queued.
                    if (deletePrinters.Count > 0 && Synchronizer.Queue(new SyncInstruction[]
                    {
                        new DeletePrintersInstruction(deletePrinters.ToArray())
                    }))
                        for (int i = 0; i < deletePrinters.Count; i++)
                            Cache<ulong, PrinterData>.Delete(deletePrinters[i]);

                    // A record is created for an installed printer whose name is not registered.
                    // The name is registered only when the create was queued, so a failed queue is
                    // tried again at the next sync.
                    for (int i = 0; i < printers.Length; i++)
                        if (!registered.Contains(printers[i].PrinterName) && Synchronizer.Queue(new SyncInstruction[]
                        {
                            new CreatePrintersInstruction(PrinterData.Create(Identification<PrinterData>.GenerateUniqueIdentifier(),
                                printers[i].PrinterName, null, null, (uint)printers[i].PaperWidth, printers[i].IsDefault, RMSTime.UtcNow, RMSTime.UtcNow))
                        }))
                            registered.Add(printers[i].PrinterName);

                    LastPrinterUpdate = RMSTime.UtcNow;
                }

                PrintPageData[] serverSource = RMSCommunicator.Request<ulong, PrintPageData[]>("Coffee.RequestPrintingData", LastPrintedID, null);

                if (serverSource != null)
                for (int i = 0; i < serverSource.Length; i++)
                {
                    if (serverSource[i] == null || serverSource[i].Fragments == null)
                        continue;

                    // Each server fragment is copied into a TableFragment. Columns and rows go
                    // through Language.Get, and null column settings or rows are skipped.
                    TableFragment[] fragments = new TableFragment[serverSource[i].Fragments.Length];

                    for (int j = 0; j < serverSource[i].Fragments.Length; j++)
                    {
                        fragments[j] = new TableFragment();
                        fragments[j].DrawHeaderBorder = serverSource[i].Fragments[j].DrawHeaderBorder;
                        fragments[j].DrawBodyBorder = serverSource[i].Fragments[j].DrawBodyBorder;
                        fragments[j].CellSpacing = serverSource[i].Fragments[j].CellSpacing;

                        if (serverSource[i].Fragments[j].Columns != null) fragments[j].SetColumns(Language.Get(serverSource[i].Fragments[j].Columns));
                        if (serverSource[i].Fragments[j].ColAligns != null) fragments[j].SetAligns(serverSource[i].Fragments[j].ColAligns);
                        if (serverSource[i].Fragments[j].ColEllipsis != null) fragments[j].SetEllipsis(serverSource[i].Fragments[j].ColEllipsis);
                        if (serverSource[i].Fragments[j].ColWraps != null) fragments[j].SetWraps(serverSource[i].Fragments[j].ColWraps);

                        if (serverSource[i].Fragments[j].Rows != null)
                            for (int k = 0; k < serverSource[i].Fragments[j].Rows.Length; k++)
                                if (serverSource[i].Fragments[j].Rows[k] != null)
                                    fragments[j].AddRow(Language.Get(serverSource[i].Fragments[j].Rows[k]));
                    }

                    PrinterData[] printers = Cache<ulong, PrinterData>.Data;
                    PrintPage page = new PrintPage(0f, fragments);
                    bool result = false;

                    // Uses the first default printer record whose print succeeds, sizing the page
                    // to that printer's paper width.
                    for (int j = 0; j < printers.Length; j++)
                    {
                        if (printers[j].IsDefault)
                        {
                            page.Width = (float)printers[j].PaperWidth;

                            if (page.Print(printers[j].Name))
                            {
                                LastPrintedID = serverSource[i].ID;

                                UIOperator.Alert(Language.Get("alert-back-printing", ""));

                                result = true;

                                break;
                            }
                        }
                    }

                    // The fallback prints with a null printer name at the configured paper width.
                    // If it fails, the loop stops so later pages are not printed ahead of this
                    // one, and all of them are requested again from LastPrintedID.
                    if (!result)
                    {
                        page.Width = (float)Configuration.DefaultPaperWidth;

                        if (page.Print(null))
                        {
                            LastPrintedID = serverSource[i].ID;

                            UIOperator.Alert(Language.Get("alert-back-printing", ""));
                        }
                        else
                            break;
                    }
                }
            }

            Thread.CurrentThread.Join(10000);
        }
    }
}
