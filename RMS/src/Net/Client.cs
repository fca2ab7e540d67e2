using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.IO;
using System.Net.Sockets;
using System.Threading;

using Shark;
using Shark.Components;
using Shark.Net;
using Shark.Net.Data;
using Shark.Utilities;

using RMS.Net;
using RMS.Runtime;
using RMS.Security;
using RMS.Data;
using RMS.Printing;

namespace RMS.Net
{
    public class RMSApplicationUpdator : Worker, IAutomation
    {
        private static RMSApplicationUpdator singleton = null;
        private static bool ForceToWork { get; set; } = false;

        #region Events

        /// <summary>
        /// Trigger before the downloading task started. This event is NOT triggered if the client is up-to-date or
        /// Operation System is not Android.
        /// </summary>
        public static event RMSUpdatorEventHandler OnDownloadStart;
        /// <summary>
        /// Trigger after the downloading task completed. This event is NOT triggered if server is not responding.
        /// </summary>
        public static event RMSUpdatorEventHandler OnDownloadCompleted;
        /// <summary>
        /// Trigger during the downloading task in progress. This event is NOT triggered if server is not responding,
        /// the client is up-to-date or Operation System is not Android.
        /// </summary>
        public static event RMSUpdatorEventHandler OnDownloadProgress;

        #endregion

        #region Instance managment

        /// <summary>
        /// Gets the singleton of (only accessable) RMSApplicationUpdator object.
        /// </summary>
        public static RMSApplicationUpdator Singleton
        {
            get
            {
                if (singleton == null)
                {
                    try { new RMSApplicationUpdator(); }
                    catch (InvalidOperationException) { }
                }

                return singleton;
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets current operation system being used.
        /// </summary>
        public static OS OperationSystem { get; set; }
        /// <summary>
        /// Gets or sets name of client application.
        /// </summary>
        public static string ApplicationName { get; set; }
        /// <summary>
        /// Gets or sets the directory where storing client binaries.
        /// </summary>
        public static string UpdateDirectory { get; set; }

        /// <summary>
        /// Gets the download tracker in progress.
        /// </summary>
        public static AppInfoResponseData DownloadingInformation { get; private set; } = null;
        /// <summary>
        /// Gets amount of data downloaded in byte.
        /// </summary>
        public static long DownloadedByteCount { get; private set; } = 0;

        /// <summary>
        /// Gets or sets max amount of data downloaded in one command. Default size is 512KB.
        /// </summary>
        public static long MaxBinaryPackageSize { get; set; } = 512 * 1024;

        /// <summary>
        /// Gets the current version of VRMS (Android)
        /// </summary>
        public static Version CurrentVersion
        {
            get
            {
                try { return new Version(File.Exists(Path.Combine(Framework.DataDirectory, "vr.udt")) ? File.ReadAllText(Path.Combine(Framework.DataDirectory, "vr.udt")) : "0.0.0.0"); }
                catch (Exception ex) { if (ex is System.Threading.ThreadAbortException) throw; return new Version(0, 0, 0, 0); }
            }
            set
            {
                try
                {
                    if (value == null) value = new Version(0, 0, 0, 0);
                    File.WriteAllText(Path.Combine(Framework.DataDirectory, "vr.udt"), value.ToString());
                    Log<RMSApplicationUpdator>.Information("Application version set to " + value);
                }
                catch (Exception ex) { if (ex is System.Threading.ThreadAbortException) throw; }
            }
        }
        /// <summary>
        /// Gets the last version of VRMS (Android) downloaded.
        /// </summary>
        public static Version LastUpdateVersion
        {
            get
            {
                try
                {
                    if (!Directory.Exists(UpdateDirectory)) return null;

                    string updateExtension;
                    switch (OperationSystem)
                    {
                        case OS.Android: updateExtension = "*.apk"; break;
                        case OS.Windows: updateExtension = "*.zip"; break;
                        default: updateExtension = "*.bin"; break;
                    }
                    string[] files = Directory.GetFiles(UpdateDirectory, updateExtension);
                    Version lastVersion = new Version(0, 0, 0, 0);
                    for (int i = 0; i < files.Length; i++)
                        try
                        {
                            Version current = new Version(Path.GetFileNameWithoutExtension(files[i]));
                            if (current > lastVersion) lastVersion = current;
                        }
                        catch (Exception ex) { if (ex is System.Threading.ThreadAbortException) throw; }

                    return lastVersion == new Version(0, 0, 0, 0) ? null : lastVersion;
                }
                catch (Exception ex) { if (ex is System.Threading.ThreadAbortException) throw; return null; }
            }
        }

        /// <summary>
        /// Gets a value indicates whether update is available or no
        /// </summary>
        public static bool UpdateAvailable
        {
            get
            {
                return RMSApplicationUpdator.CurrentVersion < RMSApplicationUpdator.LastUpdateVersion;
            }
        }
        /// <summary>
        /// Gets list of updates available.
        /// </summary>
        public static Version[] Updates
        {
            get
            {
                try
                {
                    if (!Directory.Exists(UpdateDirectory)) return new Version[0];

                    string updateExtension;
                    switch (OperationSystem)
                    {
                        case OS.Android: updateExtension = "*.apk"; break;
                        case OS.Windows: updateExtension = "*.zip"; break;
                        default: updateExtension = "*.bin"; break;
                    }
                    string[] files = Directory.GetFiles(UpdateDirectory, updateExtension);
                    List<Version> answer = new List<Version>();
                    for (int i = 0; i < files.Length; i++)
                        try { answer.Add(new Version(Path.GetFileNameWithoutExtension(files[i]))); }
                        catch (Exception ex) { if (ex is System.Threading.ThreadAbortException) throw; }

                    return answer.ToArray();
                }
                catch (Exception ex) { if (ex is System.Threading.ThreadAbortException) throw; return new Version[0]; }
            }
        }

        /// <summary>
        /// Gets the last update path
        /// </summary>
        public static string LastUpdatePath { get { return RMSApplicationUpdator.GetUpdatePath(LastUpdateVersion); } }


        #region Methods

        static RMSApplicationUpdator()
        {
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Win32NT: OperationSystem = OS.Windows; break;
                case PlatformID.Win32Windows: OperationSystem = OS.Windows; break;
                default: OperationSystem = default(OS); break;
            }
        }

        /// <summary>
        /// Create a new instance of RMSApplicationUpdator object.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">
        /// Exception is thrown when there already is an RMSApplicationUpdator object running, system is limited to ONE RMSApplicationUpdator object.
        /// </exception>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public RMSApplicationUpdator()
            : base()
        {
            if (singleton == null)
            {
                singleton = this;
            }
            else
            {
                throw new InvalidOperationException("Only one instance of this class could be created.");
            }
        }

        /// <summary>
        /// Returns information whether the library has required version or not.
        /// version parameter could be null; this function returns false in this case.
        /// </summary>
        /// <param name="version">Version to check</param>
        /// <returns>Returns information whether the library has required version or not.</returns>
        public static bool HasUpdate(Version version)
        {
            if (version == null) return false;
            return HasUpdate(version.ToString());
        }
        /// <summary>
        /// Returns information whether the library has required version or not.
        /// version parameter could be null or empty; this function returns false in this case.
        /// </summary>
        /// <param name="version">Version to check</param>
        /// <returns>Returns information whether the library has required version or not.</returns>
        public static bool HasUpdate(string version)
        {
            if (String.IsNullOrEmpty(version)) return false;
            string path = Path.Combine(UpdateDirectory, version);
            switch (OperationSystem)
            {
                case OS.Windows: path += ".zip"; break;
                case OS.Android: path += ".apk"; break;
                default: path += ".bin"; break;
            }
            return File.Exists(path);
        }
        /// <summary>
        /// Gets an accessing path to the required version. parameter version could be null or empty.
        /// If version is not existing, this function returns null.
        /// </summary>
        /// <param name="version">Version to search for</param>
        /// <returns>If version is not existing, this function returns null;
        /// otherwise, it will return path to the required version.</returns>
        public static string GetUpdatePath(Version version)
        {
            if (version == null) return null;
            return GetUpdatePath(version.ToString());
        }
        /// <summary>
        /// Gets an accessing path to the required version. parameter version could be null or empty.
        /// If version is not existing, this function returns null.
        /// </summary>
        /// <param name="version">Version to search for</param>
        /// <returns>If version is not existing, this function returns null;
        /// otherwise, it will return path to the required version.</returns>
        public static string GetUpdatePath(string version)
        {
            if (String.IsNullOrEmpty(version)) return null;
            string path = Path.Combine(UpdateDirectory, version);
            switch (OperationSystem)
            {
                case OS.Windows: return path + ".zip";
                case OS.Android: return path + ".apk";
            }
            return path += ".bin";
        }

        /// <summary>
        /// Deletes a list of version
        /// </summary>
        /// <param name="version">List of updates which has to be deleted</param>
        public static void DeleteUpdate(params Version[] version)
        {
            List<string> toDelete = new List<string>();
            for (int i = 0; i < version.Length; i++)
            {
                if (version[i] == null) continue;
                toDelete.Add(version[i].ToString());
            }

            DeleteUpdate(toDelete.ToArray());
        }

        /// <summary>
        /// Deletes a list of version
        /// </summary>
        /// <param name="version">List of updates which has to be deleted</param>
        public static void DeleteUpdate(params string[] version)
        {
            for (int i = 0; i < version.Length; i++)
            {
                if (!HasUpdate(version[i])) continue;
                try { File.Delete(GetUpdatePath(version[i])); }
                catch (Exception ex) { if (ex is System.Threading.ThreadAbortException) throw; }
            }
        }
        /// <summary>
        /// Manual start the application update process
        /// </summary>
        public static void ManualStart()
        {
            ForceToWork = true;
            RMSApplicationUpdator.Singleton.Start();
        }

        /// <summary>
        /// Manual stop the application update process
        /// </summary>
        public static void ManualStop()
        {
            ForceToWork = false;
            RMSApplicationUpdator.Singleton.Stop();
        }

        #endregion


        /// <summary>
        /// Download update from RMS Server.
        /// </summary>
        /// <param name="state"></param>
        private static void DownloadUpdateTask(object state)
        {
            if (OperationSystem == OS.Android || ForceToWork)
            {
                UpdateDirectory = Path.Combine(Framework.DataDirectory, "updates");
                if (!Directory.Exists(UpdateDirectory))
                {
                    Log<RMSApplicationUpdator>.Information("Creating folder to store update data");
                    try { Directory.CreateDirectory(UpdateDirectory); }
                    catch (Exception ex) { if (ex is System.Threading.ThreadAbortException) throw; Log<RMSApplicationUpdator>.Error("Could not create folder to store update data\n" + ex); }
                }

                if (Directory.Exists(UpdateDirectory))
                {
                    AppInfoResponseData info = RMSCommunicator.Request<AppInfoResponseData>("RMS.App.Newest_5_0_1000", new AppInfoRequestData { Name = ApplicationName, OS = OperationSystem });
                    if (info != null)
                    {
                        FileStream stream = null;
                        string outputPath = Path.Combine(UpdateDirectory, info.FileName);
                        try
                        {
                            if (!IsInsideDirectory(outputPath, UpdateDirectory))
                                throw new InvalidDataException("Update file name does not resolve inside the update folder: " + info.FileName);

                            if (info.Size > 0 && !HasUpdate(info.Version))
                            {
                                long downloaded = File.Exists(outputPath + ".dl") ? new FileInfo(outputPath + ".dl").Length : 0;
                                if (downloaded < info.Size)
                                {
                                    OnDownloadStart?.Invoke();
                                    Log<RMSApplicationUpdator>.Information((downloaded > 0 ? "Resuming download update " : "Starting download update ") + info.Version + " (" + info.Size + ")");
                                    DownloadingInformation = info;
                                    DownloadedByteCount = downloaded;
                                    stream = File.Exists(outputPath + ".dl") ? File.OpenWrite(outputPath + ".dl") : File.Create(outputPath + ".dl");
                                    stream.Seek(downloaded, SeekOrigin.Begin);

                                    RMSCommunicator.KeepAlive(() =>
                                    {
                                        while (downloaded < info.Size)
                                        {
                                            byte[] response = RMSCommunicator.Request<byte[]>("RMS.App.Download_5_0_1000", new AppBinaryRequestData(ApplicationName, OperationSystem, info.Version, downloaded, MaxBinaryPackageSize));
                                            if (response != null && response.Length > 0)
                                            {
                                                stream.Write(response, 0, response.Length);
                                                downloaded += response.Length;
                                                DownloadedByteCount = downloaded;
                                                stream.Flush();

                                                OnDownloadProgress?.Invoke();
                                            }
                                            else break;

                                            Thread.CurrentThread.Join(10);
                                        }
                                    });
                                    stream.Close();
                                }

                                if (downloaded == info.Size)
                                {
                                    DownloadingInformation = null;
                                    DownloadedByteCount = 0;

                                    File.Move(outputPath + ".dl", outputPath);
                                    Log<RMSApplicationUpdator>.Information("Update " + info.Version + " is downloaded");
                                    OnDownloadCompleted?.Invoke();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (stream != null) stream.Close();
                            Log<RMSApplicationUpdator>.Error("Error while getting update from server\n" + ex);
                        }
                    }
                }

                Thread.CurrentThread.Join(60 * 1000);
            }
            else
            {
                Thread.CurrentThread.Join(1 * 1000);
            }
        }

        private static bool IsInsideDirectory(string path, string directory)
        {
            string basePath = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.Ordinal);
        }

        #region Override IAutomation

        protected override void Initialise()
        {
            RegisterTask(new Task(DownloadUpdateTask), null, true);
        }

        bool IAutomation.IsRunning { get { return this.IsRunning; } }
        void IAutomation.Start() { this.Start(); }
        void IAutomation.Stop() { this.Stop(); }

        #endregion
    }

    /// <summary>
    /// Defines a method that is used to hanlde events of RMSApplicationUpdator.
    /// </summary>
    public delegate void RMSUpdatorEventHandler();
}
