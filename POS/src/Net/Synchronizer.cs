/*
 * Runs a repeating worker that uploads locally queued synchronization packages and, on the host,
 * pulls newer shop data back down. Queue and LateQueue serialize instruction packages into ".si2"
 * files under a "synchronization" folder in the data directory. SynchronizationTask reads a batch
 * of those files, sends them either to the server (when Host is started) or to the host (when only
 * Client is started), and deletes the files the reply lists as succeeded. On the host it then
 * compares local modification times with the server's and applies the downloaded records. The
 * writers and the task share the static Locker so that they do not use the folder at the same
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using POS.Data;
using POS.Data.Synchronization;
using System.IO;
using RMS.Runtime;

namespace POS.Net
{
    /// <summary>
    /// Worker whose Startup mounts cached language text and whose Initialise registers the
    /// repeating synchronization task. All of its state is static, so every instance shares it.
    /// </summary>
    public class Synchronizer : Shark.Worker, Shark.Components.IAutomation
    {
        /// <summary>
        /// Time of the last upload that got a non-null reply. SynchronizationTask uses it to decide
        /// whether an idle pass may skip contacting the peer.
        /// </summary>
        public static DateTime LastSynced { get; private set; }

        public static DateTime LastSync { get; private set; }

        protected override void Startup()
        {
            #region Initialize

            Shark.Utilities.Log<Synchronizer>.Information("Initializing Synchronizer");

            // Set to the current UTC time minus SynchronizationDelay seconds; for example, with a
            // delay of 30 it is 30 seconds in the past.
            LastSync = RMSTime.UtcNow.AddSeconds(-RMS.Common.GlobalSettings.SynchronizationDelay);
            // Starting at BeginOfTime makes the elapsed time since the last sync very large. The
            // first pass therefore contacts the peer even when there are no packages to send.
            LastSynced = RMS.Common.GlobalSettings.BeginOfTime;

            // Indexes and Data are read as parallel arrays, so the key at a given position belongs
            // to the value at the same position. A key such as "language.Save" is mounted under
            // "Save".
            var indexes = RMSStateCache<string>.Indexes;
            var datas = Shark.Runtime.Cache<string, string>.Data;
            var languageData = new Dictionary<string, string>();
            for (var index = 0; index < indexes.Length; index++)
                if (indexes[index].IndexOf("language.") == 0)
                    languageData[indexes[index].Substring("language.".Length)] = datas[index];

            // Mounts the language text already held in the state cache, so text is available
            // before the first download replaces it.
            RMS.Common.Language.Mount(languageData);
            Shark.Utilities.Log<Synchronizer>.Information("Language data is mounted using cached data");

            #endregion

            Shark.Utilities.Log<Synchronizer>.Information("Synchronizer started");
        }

        protected override void Initialise()
        {
            // Registers SynchronizationTask with a null state object; the task ignores its state
            // argument.
            RegisterTask(new Shark.Task(SynchronizationTask), null, true);
        }

        /// <summary>
        /// Runs one synchronization pass. It loads a bounded batch of stored packages, uploads
        /// them, removes the files that were acknowledged and, on the host only, downloads changed
        /// records and updates readiness. Each path through the pass ends with a one-second pause,
        /// except the early returns on folder or IO failure.
        /// </summary>
        private void SynchronizationTask(object state)
        {
            #region UploadData
            SyncResult syncResult = null;

            var instructionPackages = new List<SyncInstructionPackage>();
            // Maps each shop ID to the package IDs of every parseable ".si2" file in the folder.
            // It covers all stored packages, not only those loaded into this batch.
            var requestObject = new Dictionary<ulong, List<ulong>>();
            var synchronizationBasePath = Path.Combine(Shark.Framework.DataDirectory, SynchronizationBaseDirectory);
            if (!Directory.Exists(synchronizationBasePath))
            {
                try { Directory.CreateDirectory(synchronizationBasePath); }
                catch (System.IO.IOException ioe)
                {
                    Shark.Utilities.Log<Synchronizer>.Error("Synchronizer could not continue due to:\n" + ioe.ToString());
                    // Failing to create the folder stops the worker entirely instead of retrying
                    // on the next pass.
                    Stop();
                    return;
                }
                catch (UnauthorizedAccessException ue)
                {
                    Shark.Utilities.Log<Synchronizer>.Error("Synchronizer could not continue due to:\n" + ue.ToString());
                    Stop();
                    return;
                }
                catch (ArgumentException ae)
                {
                    Shark.Utilities.Log<Synchronizer>.Error("Synchronizer could not continue due to:\n" + ae.ToString());
                    Stop();
                    return;
                }
                catch (NotSupportedException nse)
                {
                    Shark.Utilities.Log<Synchronizer>.Error("Synchronizer could not continue due to:\n" + nse.ToString());
                    Stop();
                    return;
                }
            }

            // Held while listing and reading files, so Queue and LateQueue, which take the same
            // lock, cannot write files during the scan.
            lock (Locker)
            {
                // Dictionary of stored packages
                var synchronizationFiles = Directory.EnumerateFiles(synchronizationBasePath, "*.si2");
                var syncIDs = new List<POS.Data.Synchronization.SyncID>();
                foreach (var synchronizationFile in synchronizationFiles)
                {
                    try
                    {
                        // The file name without its extension must parse as a SyncID. Names that
                        // throw FormatException are skipped and are neither uploaded nor listed in
                        // requestObject.
                        var syncID = POS.Data.Synchronization.SyncID.Parse(Path.GetFileNameWithoutExtension(synchronizationFile));
                        syncIDs.Add(syncID);
                        if (!requestObject.ContainsKey(syncID.ShopID))
                            requestObject[syncID.ShopID] = new List<ulong>();
                        requestObject[syncID.ShopID].Add(syncID.PackageID);
                    }
                    catch (FormatException) { }
                }
                // Sorted by SyncID's own ordering, so each batch takes the first IDs in that order
                // and later ones wait for following passes.
                syncIDs.Sort();

                try
                {
                    // Loads at most SynchronizationPackageSize packages; for example, with 10
                    // stored files and a size of 4, only the first four sorted IDs are read this
                    // pass. An IOException while reading ends the pass immediately without
                    // waiting.
                    for (var index = 0; index < syncIDs.Count && instructionPackages.Count < RMS.Common.GlobalSettings.SynchronizationPackageSize; index++)
                    {
                        MemoryStream ms = new MemoryStream(File.ReadAllBytes(Path.Combine(synchronizationBasePath, syncIDs[index] + ".si2")));
                        // A file that fails to deserialize is skipped for this pass but stays on
                        // disk.
                        try { instructionPackages.Add(Shark.Runtime.Serialization.Serializer.Default.Deserialize(ms, typeof(SyncInstructionPackage)) as SyncInstructionPackage); }
                        catch (System.Runtime.Serialization.SerializationException) { continue; }
                        ms.Close();
                    }
                }
                catch (IOException) { return; }
            }

            // Wait if there are no packages to synchronize and last synchronization is occured previously
            if (instructionPackages.Count == 0 && (RMSTime.UtcNow - LastSynced).TotalSeconds < RMS.Common.GlobalSettings.SynchronizationDelay)
                System.Threading.Thread.CurrentThread.Join(1000);
            else
            {
                // Reached when there are packages to send, or when SynchronizationDelay seconds
                // have passed since LastSynced, so an idle peer is still contacted periodically.
                // The host submits to the server, a client submits to the host, and if neither is
                // started syncResult stays null.
                if (Host.Started)
                    syncResult = RMS.Net.RMSCommunicator.Request<SyncRequest, SyncResult>("Coffee.SubmitData",
                      new SyncRequest(RMS.Net.RMSApplicationUpdator.CurrentVersion.ToString(), requestObject, instructionPackages.ToArray()), null);
                else if (Client.Started)
                    syncResult = Client.RequestCasual<SyncResult>("Host.LateSynchronize",
                      new SyncRequest(RMS.Net.RMSApplicationUpdator.CurrentVersion.ToString(), requestObject, instructionPackages.ToArray()), null);

                // A null reply leaves LastSynced and the files unchanged, so the same batch is
                // retried on the next pass.
                if (syncResult != null)
                {
                    LastSynced = RMSTime.UtcNow;

                    #region Remove uploaded local package
                    // Deletes only the files named in Succeed. Packages missing from that list
                    // stay queued, and a delete that hits an IOException is left for a later pass.
                    if (syncResult.Succeed != null)
                        for (var index = 0; index < syncResult.Succeed.Length; index++)
                            if (File.Exists(Path.Combine(synchronizationBasePath, syncResult.Succeed[index] + ".si2")))
                                try { File.Delete(Path.Combine(synchronizationBasePath, syncResult.Succeed[index] + ".si2")); }
                                catch (IOException) { }
                    #endregion

                    // A client stops here after uploading; only the host downloads shop data.
                    if (!Host.Started)
                    {
                        // Wait for next synchronization
                        System.Threading.Thread.CurrentThread.Join(1000);
                        return;
                    }

                    #endregion

                    #region Collect indexes
                    // Collects the local last-modified time for each data type that is older than
                    // the server's time for that type. Only those types are requested, and each is
                    // asked for changes since its local time.
                    var dataRequest = new Dictionary<DataTypes, DateTime>();
                    if (Business.Configuration.LastUpdate < syncResult.LastConfigurationUpdate)
                        dataRequest[DataTypes.Configuration] = Business.Configuration.LastUpdate;
                    if (Business.SynchronizedEntity<RMS.Data.MenuItemData>.LastDataModifiedUtc < syncResult.LastMenuItemUpdate)
                        dataRequest[DataTypes.MenuItem] = Business.SynchronizedEntity<RMS.Data.MenuItemData>.LastDataModifiedUtc;
                    if (Business.SynchronizedEntity<RMS.Data.MenuGroupData>.LastDataModifiedUtc < syncResult.LastMenuGroupUpdate)
                        dataRequest[DataTypes.MenuGroup] = Business.SynchronizedEntity<RMS.Data.MenuGroupData>.LastDataModifiedUtc;
                    if (Business.SynchronizedEntity<RMS.Data.OrderData>.LastDataModifiedUtc < syncResult.LastOrderUpdate)
                        dataRequest[DataTypes.Order] = Business.SynchronizedEntity<RMS.Data.OrderData>.LastDataModifiedUtc;
                    if (Business.SynchronizedEntity<RMS.Data.OrderedItemData>.LastDataModifiedUtc < syncResult.LastOrderedItemUpdate)
                        dataRequest[DataTypes.OrderedItem] = Business.SynchronizedEntity<RMS.Data.OrderedItemData>.LastDataModifiedUtc;
                    if (Business.SynchronizedEntity<RMS.Data.StaffData>.LastDataModifiedUtc < syncResult.LastStaffUpdate)
                        dataRequest[DataTypes.Staff] = Business.SynchronizedEntity<RMS.Data.StaffData>.LastDataModifiedUtc;
                    if (Business.SynchronizedEntity<RMS.Data.TableData>.LastDataModifiedUtc < syncResult.LastTableUpdate)
                        dataRequest[DataTypes.Table] = Business.SynchronizedEntity<RMS.Data.TableData>.LastDataModifiedUtc;
                    if (Business.SynchronizedEntity<RMS.Data.TableGroupData>.LastDataModifiedUtc < syncResult.LastTableGroupUpdate)
                        dataRequest[DataTypes.TableGroup] = Business.SynchronizedEntity<RMS.Data.TableGroupData>.LastDataModifiedUtc;
                    if (Business.SynchronizedEntity<RMS.Data.FeeData>.LastDataModifiedUtc < syncResult.LastFeeUpdate)
                        dataRequest[DataTypes.Fee] = Business.SynchronizedEntity<RMS.Data.FeeData>.LastDataModifiedUtc;
                    if (Business.SynchronizedEntity<RMS.Data.CurrencyData>.LastDataModifiedUtc < syncResult.LastCurrencyUpdate)
                        dataRequest[DataTypes.Currency] = Business.SynchronizedEntity<RMS.Data.CurrencyData>.LastDataModifiedUtc;

                    // Notes, printers and printing groups use the same newer-than-local test as
                    // the types above.
                    if (Business.SynchronizedEntity<RMS.Data.NoteData>.LastDataModifiedUtc < syncResult.LastNoteUpdate)
                        dataRequest[DataTypes.Note] = Business.SynchronizedEntity<RMS.Data.NoteData>.LastDataModifiedUtc;
                    if (Business.SynchronizedEntity<RMS.Data.PrinterData>.LastDataModifiedUtc < syncResult.LastPrinterUpdate)
                        dataRequest[DataTypes.Printer] = Business.SynchronizedEntity<RMS.Data.PrinterData>.LastDataModifiedUtc;
                    if (Business.SynchronizedEntity<RMS.Data.PrintingGroupData>.LastDataModifiedUtc < syncResult.LastPrintingGroupUpdate)
                        dataRequest[DataTypes.PrintingGroup] = Business.SynchronizedEntity<RMS.Data.PrintingGroupData>.LastDataModifiedUtc;

                    #endregion

                    #region Download from server
                    // An empty request means everything local is current, so the code goes
                    // straight to the readiness step in the else branch.
                    if (dataRequest.Count > 0)
                    {
                        // Passed to Request as its third argument. Getting this same instance back
                        // is treated as no answer: nothing is applied and readiness is not
                        // recomputed.
                        ShopData emptyData = ShopData.Create();
                        ShopData shopData = RMS.Net.RMSCommunicator.Request<Dictionary<DataTypes, DateTime>, ShopData>("POS.Data.Get_5_1_1015", dataRequest, emptyData);
                        if (!ReferenceEquals(shopData, emptyData) && shopData != null && shopData.ExistingRecords != null)
                        {
                            // All entity updates run inside Host.LockDataSynchronization. A type
                            // is updated only when ExistingRecords has a key for it, and each
                            // Update gets that type's records, its existing IDs and the server's
                            // last-update time.
                            Host.LockDataSynchronization(new Action(() =>
                            {
                                if (shopData.ExistingRecords.ContainsKey(DataTypes.Order))
                                {
                                    Business.SynchronizedEntity<RMS.Data.OrderData>.Update(shopData.Orders, shopData.ExistingRecords[DataTypes.Order], syncResult.LastOrderUpdate);
                                }

                                if (shopData.ExistingRecords.ContainsKey(DataTypes.OrderedItem))
                                {
                                    Business.SynchronizedEntity<RMS.Data.OrderedItemData>.Update(shopData.OrderedItems, shopData.ExistingRecords[DataTypes.OrderedItem], syncResult.LastOrderedItemUpdate);
                                }

                                if (shopData.ExistingRecords.ContainsKey(DataTypes.Table))
                                {
                                    // Adds ID 0 to the existing-record list and a matching
                                    // "Disposal" table with state Disposable to the table list.
                                    // This keeps that local table present after every table
                                    // update, even when the server sends no tables (Tables is
                                    // null).
                                    var newTableID = new List<ulong>(shopData.ExistingRecords[DataTypes.Table]);
                                    newTableID.Add(0);
                                    var newTables = shopData.Tables == null ? new List<RMS.Data.TableData>() : new List<RMS.Data.TableData>(shopData.Tables);
                                    newTables.Add(RMS.Data.TableData.Create(0, "Disposal", 0, RMS.Data.TableStates.Disposable, RMSTime.BeginOfTime, RMSTime.UtcNow));
                                    Business.SynchronizedEntity<RMS.Data.TableData>.Update(newTables.ToArray(), newTableID.ToArray(), syncResult.LastTableUpdate);
                                }

                                if (shopData.ExistingRecords.ContainsKey(DataTypes.TableGroup))
                                {
                                    Business.SynchronizedEntity<RMS.Data.TableGroupData>.Update(shopData.TableGroups, shopData.ExistingRecords[DataTypes.TableGroup], syncResult.LastTableGroupUpdate);
                                }

                                if (shopData.ExistingRecords.ContainsKey(DataTypes.MenuItem))
                                {
                                    Business.SynchronizedEntity<RMS.Data.MenuItemData>.Update(shopData.MenuItems, shopData.ExistingRecords[DataTypes.MenuItem], syncResult.LastMenuItemUpdate);
                                }

                                if (shopData.ExistingRecords.ContainsKey(DataTypes.MenuGroup))
                                {
                                    Business.SynchronizedEntity<RMS.Data.MenuGroupData>.Update(shopData.MenuGroups, shopData.ExistingRecords[DataTypes.MenuGroup], syncResult.LastMenuGroupUpdate);
                                }

                                if (shopData.ExistingRecords.ContainsKey(DataTypes.Staff))
                                {
                                    Business.SynchronizedEntity<RMS.Data.StaffData>.Update(shopData.Staffs, shopData.ExistingRecords[DataTypes.Staff], syncResult.LastStaffUpdate);
                                }

                                if (shopData.ExistingRecords.ContainsKey(DataTypes.Currency))
                                {
                                    Business.SynchronizedEntity<RMS.Data.CurrencyData>.Update(shopData.Currencies, shopData.ExistingRecords[DataTypes.Currency], syncResult.LastCurrencyUpdate);
                                }

                                if (shopData.ExistingRecords.ContainsKey(DataTypes.Fee))
                                {
                                    Business.SynchronizedEntity<RMS.Data.FeeData>.Update(shopData.Fees, shopData.ExistingRecords[DataTypes.Fee], syncResult.LastFeeUpdate);
                                }

                                if (shopData.ExistingRecords.ContainsKey(DataTypes.Note))
                                {
                                    Business.SynchronizedEntity<RMS.Data.NoteData>.Update(shopData.Notes, shopData.ExistingRecords[DataTypes.Note], syncResult.LastNoteUpdate);
                                }

                                if (shopData.ExistingRecords.ContainsKey(DataTypes.Printer))
                                {
                                    Business.SynchronizedEntity<RMS.Data.PrinterData>.Update(shopData.Printers, shopData.ExistingRecords[DataTypes.Printer], syncResult.LastPrinterUpdate);
                                }

                                if (shopData.ExistingRecords.ContainsKey(DataTypes.PrintingGroup))
                                {
                                    Business.SynchronizedEntity<RMS.Data.PrintingGroupData>.Update(shopData.PrintingGroups, shopData.ExistingRecords[DataTypes.PrintingGroup], syncResult.LastPrintingGroupUpdate);
                                }

                                // The configuration is applied whenever it is present, whether or
                                // not ExistingRecords includes a configuration entry.
                                if (shopData.Configuration != null)
                                {
                                    // Fetching the language text and the bill header runs in the
                                    // background, so the data lock is not held during these
                                    // requests.
                                    Shark.Runtime.Parallel.Start(() =>
                                    {
                                        // Stores the downloaded language text in the state cache
                                        // with the "language." prefix that Startup reads on the
                                        // next launch, then mounts it right away.
                                        var languageData = RMS.Net.RMSCommunicator.Request<string, Dictionary<string, string>>("Coffee.GetLanguage",
                                          shopData.Configuration.LanguageName, null);
                                        if (languageData != null)
                                        {
                                            foreach (var data in languageData)
                                                RMS.Runtime.RMSStateCache<string>.Update("language." + data.Key, data.Value);
                                            RMS.Common.Language.Mount(languageData);
                                        }

                                        // Writes the returned bytes to templates/bill-header.jpg
                                        // in the data directory, creating the folder if needed. A
                                        // null reply leaves any existing file as it is.
                                        var headerBytes = RMS.Net.RMSCommunicator.Request<string, byte[]>("POS.Shop:BillHeader", null, null);
                                        if (headerBytes != null)
                                        {
                                            try
                                            {
                                                var templatePath = Path.Combine(Shark.Framework.DataDirectory, "templates");
                                                if (!Directory.Exists(templatePath)) Directory.CreateDirectory(templatePath);
                                                File.WriteAllBytes(Path.Combine(templatePath, "bill-header.jpg"), headerBytes);
                                            }
                                            catch (IOException) { }
                                        }
                                    });

                                    // Set after the background work has been started, so the new
                                    // configuration does not wait for the language or header
                                    // requests.
                                    Business.Configuration.Data = shopData.Configuration;
                                }
                            }));
                        }

                        // Any real answer, including one that could not be applied, leads to the
                        // first-run image loading and a readiness check.
                        if (!ReferenceEquals(shopData, emptyData))
                        {
                            // _FirstSynchronization is static and cleared here, so staff and menu
                            // item images are queued for loading only once per process.
                            if (_FirstSynchronization)
                            {
                                _FirstSynchronization = false;
                                Shark.Runtime.Parallel.Queue(new Action(() =>
                                {
                                    var users = Business.BusinessEntity<Business.Staff, RMS.Data.StaffData>.All.Where(user => !user.ImageLoaded).ToArray();
                                    foreach (var user in users)
                                        user.LoadImage();

                                    var menus = Business.BusinessEntity<Business.MenuItem, RMS.Data.MenuItemData>.All.Where(menu => !menu.ImageLoaded).ToArray();
                                    foreach (var menu in menus)
                                        menu.LoadImage();
                                }));
                            }

                            // Host and Client readiness both require at least one staff member,
                            // one table and one menu item; if any count is zero, both become not
                            // ready.
                            Client.Ready = Host.Ready = Business.BusinessEntity<Business.Staff, RMS.Data.StaffData>.Count > 0
                              && Business.BusinessEntity<Business.Table, RMS.Data.TableData>.Count > 0
                              && Business.BusinessEntity<Business.MenuItem, RMS.Data.MenuItemData>.Count > 0;
                        }
                    }
                    #endregion

                    #region Ready
                    else
                    {
                        // Same one-time image loading as the download branch, for the case where
                        // no data needed downloading.
                        if (_FirstSynchronization)
                        {
                            _FirstSynchronization = false;
                            Shark.Runtime.Parallel.Queue(new Action(() =>
                            {
                                var users = Business.BusinessEntity<Business.Staff, RMS.Data.StaffData>.All.Where(user => !user.ImageLoaded).ToArray();
                                foreach (var user in users)
                                    user.LoadImage();

                                var menus = Business.BusinessEntity<Business.MenuItem, RMS.Data.MenuItemData>.All.Where(menu => !menu.ImageLoaded).ToArray();
                                foreach (var menu in menus)
                                    menu.LoadImage();
                            }));
                        }

                        // Readiness is recomputed from local counts even though nothing was
                        // downloaded.
                        Client.Ready = Host.Ready = Business.BusinessEntity<Business.Staff, RMS.Data.StaffData>.Count > 0
                          && Business.BusinessEntity<Business.Table, RMS.Data.TableData>.Count > 0
                          && Business.BusinessEntity<Business.MenuItem, RMS.Data.MenuItemData>.Count > 0;
                    }
                    #endregion
                }

                // Pauses about one second before the task runs again. Joining the current thread
                // returns only when the timeout expires.
                System.Threading.Thread.CurrentThread.Join(1000);
            }
        }

        /// <summary>
        /// Shared by SynchronizationTask, Queue and LateQueue so that directory scans and package
        /// writes do not overlap.
        /// </summary>
        public static object Locker { get; private set; } = new object();

        /// <summary>
        /// True once RMSTime is either synchronized or cached. Queue and LateQueue refuse to store
        /// anything until then.
        /// </summary>
        public static bool Ready
        {
            get { return RMSTime.Synchronized || RMSTime.Cached; }
        }

        protected override void Shutdown()
        {
            Shark.Utilities.Log<Synchronizer>.Information("Synchronizer stopped");
        }

        internal static Synchronizer _Singleton = new Synchronizer();

        /// <summary>
        /// Static flag that ensures image loading is queued only on the first synchronization pass
        /// that reaches the readiness step.
        /// </summary>
        private static bool _FirstSynchronization = true;

        /// <summary>
        /// Folder name under Shark.Framework.DataDirectory where ".si2" package files are kept. Its
        /// file names are parsed back into SyncIDs by the task.
        /// </summary>
        private static string SynchronizationBaseDirectory = "synchronization";

        /// <summary>
        /// Synchronized static methods lock on the type, so LateQueue and Queue never run at the
        /// same time as each other.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        internal static SyncID[] LateQueue(SyncInstructionPackage[] packages)
        {
            // Returns an empty array when not ready or when there are no packages. The logged
            // message names the empty-input case first.
            if (!Ready || packages == null || packages.Length == 0)
            {
                Shark.Utilities.Log<Synchronizer>.Warning(packages == null || packages.Length == 0 ? "Try to queue null as instructor" : "Synchronizer is not ready");
                return new SyncID[0];
            }

            // Stores packages that already carry their own SyncID. It returns the IDs that were
            // newly written and successfully read back; an empty result means nothing was stored.
            var synchronizationBasePath = Path.Combine(Shark.Framework.DataDirectory, SynchronizationBaseDirectory);
            if (!Directory.Exists(synchronizationBasePath))
            {
                try
                {
                    Shark.Utilities.Log<Synchronizer>.Information("Trying to create synchronization base folder");
                    Directory.CreateDirectory(synchronizationBasePath);
                    Shark.Utilities.Log<Synchronizer>.Information("Synchronization base folder is created");
                }
                catch (System.IO.IOException)
                {
                    Shark.Utilities.Log<Synchronizer>.Error("Could not create synchronization base folder due to IOException");
                    return new SyncID[0];
                }
                catch (UnauthorizedAccessException)
                {
                    Shark.Utilities.Log<Synchronizer>.Error("Could not create synchronization base folder due to UnauthorizedAccessException");
                    return new SyncID[0];
                }
                catch (ArgumentException)
                {
                    Shark.Utilities.Log<Synchronizer>.Error("Could not create synchronization base folder due to ArgumentException");
                    return new SyncID[0];
                }
                catch (NotSupportedException)
                {
                    Shark.Utilities.Log<Synchronizer>.Error("Could not create synchronization base folder due to NotSupportedException");
                    return new SyncID[0];
                }
            }

            // Takes Locker and then ConfigurationLock, the same order Queue uses.
            lock (Locker) lock (POS.Common.HostHelper.ConfigurationLock)
                {
                    Exception ex = null;
                    var ids = new List<POS.Data.Synchronization.SyncID>();
                    try
                    {
                        for (var index = 0; index < packages.Length; index++)
                        {
                            // A null entry ends the loop, so packages after it are not stored. For
                            // example, in [A, null, B] only A is processed.
                            if (packages[index] == null)
                                break;

                            var pathToStore = Path.Combine(synchronizationBasePath, packages[index].SyncID + ".si2");
                            // A package whose file already exists is skipped and its ID is left
                            // out of the returned array, so a resubmitted package is not written
                            // twice.
                            if (!File.Exists(pathToStore))
                            {
                                var ms = new MemoryStream();
                                try
                                {
                                    Shark.Runtime.Serialization.Serializer.Default.Serialize(ms, packages[index]);
                                    ms.Close();
                                }
                                catch (System.Runtime.Serialization.SerializationException)
                                {
                                    Shark.Utilities.Log<Synchronizer>.Error("Package is not a valid synchronization package (" + packages[index] + ")");
                                    ms.Close();
                                    break;
                                }

                                try
                                {
                                    File.WriteAllBytes(pathToStore, ms.ToArray());
                                    ms.Close();

                                    // Reads the written file back and deserializes it as a check.
                                    // The ID is returned only if that read-back succeeds.
                                    ms = new MemoryStream(File.ReadAllBytes(pathToStore));
                                    try
                                    {
                                        Shark.Runtime.Serialization.Serializer.Default.Deserialize(ms, typeof(SyncInstructionPackage));
                                        ms.Close();

                                        // The first failure of any kind breaks the loop, so the
                                        // result holds the IDs stored before the failure.
                                        ids.Add(packages[index].SyncID);
                                    }
                                    catch (System.Runtime.Serialization.SerializationException)
                                    {
                                        ms.Close();
                                        break;
                                    }
                                }
                                catch (Exception e)
                                {
                                    Shark.Utilities.Log<Synchronizer>.Error("Could not save instruction package into synchronization base folder due to " + e.GetType().Name);
                                    break;
                                }
                            }
                        }
                    }
                    catch (System.Threading.ThreadAbortException e)
                    {
                        // A thread abort is logged and rethrown after the locks are released, so
                        // the partial ID list is not returned.
                        ex = e;
                        Shark.Utilities.Log<Synchronizer>.Error("Could not save instruction package into synchronization base folder due to " + e.GetType().Name);
                    }
                    if (ex != null) throw ex;

                    return ids.ToArray();
                }
        }

        /// <summary>
        /// Wraps each instruction in its own newly numbered package and stores them as one
        /// all-or-nothing batch. It returns false and deletes the files already written if any
        /// instruction fails.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        internal static bool Queue(params SyncInstruction[] instructors)
        {
            // A null array is rejected, but an empty array goes through the loop unchanged and
            // returns true.
            if (!Ready || instructors == null)
            {
                Shark.Utilities.Log<Synchronizer>.Warning(instructors == null ? "Try to queue null as instructor" : "Synchronizer is not ready");
                return false;
            }

            var synchronizationBasePath = Path.Combine(Shark.Framework.DataDirectory, SynchronizationBaseDirectory);
            if (!Directory.Exists(synchronizationBasePath))
            {
                try
                {
                    Shark.Utilities.Log<Synchronizer>.Information("Trying to create synchronization base folder");
                    Directory.CreateDirectory(synchronizationBasePath);
                    Shark.Utilities.Log<Synchronizer>.Information("Synchronization base folder is created");
                }
                catch (System.IO.IOException)
                {
                    Shark.Utilities.Log<Synchronizer>.Error("Could not create synchronization base folder due to IOException");
                    return false;
                }
                catch (UnauthorizedAccessException)
                {
                    Shark.Utilities.Log<Synchronizer>.Error("Could not create synchronization base folder due to UnauthorizedAccessException");
                    return false;
                }
                catch (ArgumentException)
                {
                    Shark.Utilities.Log<Synchronizer>.Error("Could not create synchronization base folder due to ArgumentException");
                    return false;
                }
                catch (NotSupportedException)
                {
                    Shark.Utilities.Log<Synchronizer>.Error("Could not create synchronization base folder due to NotSupportedException");
                    return false;
                }
            }

            lock (Locker) lock (POS.Common.HostHelper.ConfigurationLock)
                {
                    // Every package in this call uses the configured shop ID; only the package
                    // part of the SyncID varies.
                    var shopID = Business.Configuration.ShopID;

                    string pathToStore;
                    var storedPackages = new List<string>();
                    var result = true;
                    Exception ex = null;
                    try
                    {
                        for (var index = 0; index < instructors.Length; index++)
                        {
                            // Null instructions are skipped, unlike LateQueue, which stops at its
                            // first null package.
                            if (instructors[index] == null) continue;

                            POS.Data.Synchronization.SyncID syncID = null;

                            // Builds an ID from the current tick count since BeginOfTime and
                            // retries after about a millisecond while a file with that name
                            // exists. This gives each package in a fast loop its own file.
                            while (true)
                            {
                                syncID = new POS.Data.Synchronization.SyncID(shopID, RMSTime.TicksFromBeginOfTime);
                                pathToStore = Path.Combine(synchronizationBasePath, syncID + ".si2");
                                if (!File.Exists(pathToStore)) break;
                                System.Threading.Thread.CurrentThread.Join(1);
                            }

                            var ms = new MemoryStream();
                            try
                            {
                                // Package IDs come from the generated SyncID, so the file name and
                                // the package contents carry the same ID.
                                var package = SyncInstructionPackage.Create(syncID.PackageID, syncID.ShopID, instructors[index]);
                                if (package != null)
                                {
                                    Shark.Runtime.Serialization.Serializer.Default.Serialize(ms, package);
                                    ms.Close();
                                }
                                else
                                {
                                    // A null package stops the batch with result false; the
                                    // finally block then deletes the earlier files.
                                    Shark.Utilities.Log<Synchronizer>.Error("Fail to create synchronization package for instructor (" + instructors + ")");
                                    ms.Close();
                                    result = false;
                                    break;
                                }
                            }
                            catch (System.Runtime.Serialization.SerializationException)
                            {
                                Shark.Utilities.Log<Synchronizer>.Error("Instructor is not satisfy Synchronization Instructor's requirements (" + instructors + ")");
                                ms.Close();
                                result = false;
                                break;
                            }

                            try
                            {
                                File.WriteAllBytes(pathToStore, ms.ToArray());
                                ms.Close();

                                // Recorded before the read-back check, so a file that fails
                                // verification is deleted too during rollback.
                                storedPackages.Add(pathToStore);

                                ms = new MemoryStream(File.ReadAllBytes(pathToStore));
                                try
                                {
                                    Shark.Runtime.Serialization.Serializer.Default.Deserialize(ms, typeof(SyncInstructionPackage));
                                    ms.Close();
                                }
                                catch (System.Runtime.Serialization.SerializationException)
                                {
                                    ms.Close();
                                    result = false;
                                    break;
                                }
                            }
                            catch (Exception e)
                            {
                                Shark.Utilities.Log<Synchronizer>.Error("Could not save instruction package into synchronization base folder due to " + e.GetType().Name);
                                result = false;
                                break;
                            }
                        }
                    }
                    catch (System.Threading.ThreadAbortException e)
                    {
                        ex = e;
                        result = false;
                        Shark.Utilities.Log<Synchronizer>.Error("Could not save instruction package into synchronization base folder due to " + e.GetType().Name);
                    }
                    finally
                    {
                        // Runs on any failure, including a thread abort. For example, with three
                        // instructions where the third fails, the first two files are deleted and
                        // the call returns false.
                        if (!result)
                        {
                            for (var index = 0; index < storedPackages.Count; index++)
                                File.Delete(storedPackages[index]);
                        }
                    }
                    // A thread abort is rethrown only after the rollback in the finally block has
                    // run.
                    if (ex != null) throw ex;

                    // True only when every non-null instruction was written and read back
                    // successfully.
                    return result;
                }
        }
    }
}
