/*
 * Static entry point for a point-of-sale terminal. Initialize sets the framework paths, the server
 * domain and logging. Then, on a background worker, it configures and starts the local server,
 * loads the business caches and starts the client, synchronizer and host. Initialize returns
 * before that work finishes, and Initialised reports whether the local server is running. The
 * other members pass login, logout, emergency-mode and clock requests to Host and RMSCommunicator.
 * Logout, IsEmergencyModeReady and ActiveEmergencyMode return false until the server runs.
 */
using System;
using System.Net;

using Shark;
using Shark.Runtime;
using Shark.Net;
using Shark.Net.Protocols;

using RMS.Data;
using RMS.Net;

using POS.Net;

namespace POS.Business
{
    public static class Shop
    {
        /// <summary>
        /// Where a client that has not joined looks for its host; runs and tests on one machine
        /// point it at 127.0.0.1.
        /// </summary>
        public static IPAddress HostSearchAddress { get; set; } = IPAddress.Broadcast;

        /// <summary>
        /// True only once the local server has started, which happens on the worker launched by
        /// Initialize rather than when Initialize returns.
        /// </summary>
        public static bool Initialised
        {
            get
            {
                return Server<Fat>.IsRunning;
            }
        }
        
        #region Session
        
        public static void Initialize(string modulePath, string dataPath, string serverDomain, OnLoggedHandler logHandler = null)
        {
            Framework.ModuleDirectory = modulePath;
            Framework.DataDirectory = dataPath;
            Shark.Workers.StopTimeout = 100;

            RMSCommunicator.ServerDomain = serverDomain;
            
            // Logging is switched on only when a handler is given, and each call with a handler
            // subscribes it again.
            Framework.LogEnabled = logHandler != null;
            if (logHandler != null)
                Framework.OnLogged += logHandler;
            
            // Everything below runs on a background worker, so the caller is not blocked while the
            // framework starts.
            Parallel.Start(() =>
            {
                Server<Fat>.ConnectionIdleTimeout = 10000;
                Server<Fat>.MaxConcurrentConnections = 100u;

                Parallel.MaxNumberOfQueueProcessingThreads = 100u;
                Server<Fat>.LoopbackTestEnabled = false;
                // The terminal serves its own local services on 2802 and falls back to the next
                // port; the others are the central server's ports, which RMSCommunicator tries.
                Server<Fat>.Ports = new int[] { 2802, 2017, 1805, 2801, 2803, 2804, 80, 88, 8080 };

                // Sets the .NET thread pool minimum to 1 worker thread and 100 I/O completion
                // threads.
                System.Threading.ThreadPool.SetMinThreads(1, 100);
                
                // Start our business POS framework
                Framework.Start();
                
                #region Synchronize entities        
                // Orders and tables are initialized before items because an item's session data
                // looks up its order and table. This relies on the cache that Framework.Start has
                // just loaded.
                Order._Initialize();
                Table._Initialize();
                OrderedItem._Initialize();
                TableGroup._Initialize();
                PrintingGroup._Initialize();
                #endregion
                
                // Disable fox connection
                Server<Fox>.Ports = null;

                // Wait until we are accepting socket
                while (!Server<Fat>.IsAcceptingSocket)
                    System.Threading.Thread.CurrentThread.Join(100);

                // Set client/server ready state
                bool canServe = BusinessEntity<Staff, StaffData>.Count > 0 && BusinessEntity<Table, TableData>.Count > 0 && BusinessEntity<MenuItem, MenuItemData>.Count > 0;
                
                // The terminal counts as ready only if at least one staff member, table and menu
                // item is cached, and the same flag is given to both Client and Host.
                Client.Ready = canServe;
                Host.Ready = canServe;
                
                // Start our client/server framework
                Client._Singleton.Start();
                Synchronizer._Singleton.Start();
                Host._Singleton.Start();
            });
        }
        
        public static void Stop()
        {
            Framework.Stop();
        }
            
        #endregion
            
        #region RMS
        
        /// <summary>
        /// IsConnected and IsLoggedIn both read RMSCommunicator.IsLoggedIn.
        /// </summary>
        public static bool IsConnected
        {
            get
            {
                return RMSCommunicator.IsLoggedIn;
            }
        }
        
        /// <summary>
        /// Login goes through Host and, unlike Logout, does not check Initialised first.
        /// </summary>
        public static bool Login(string username, string password)
        {
            return Host.Login(username, password);
        }
        
        /// <summary>
        /// Runs the blocking Login on a Parallel worker, then reports the result and the caller's
        /// state to the handler on that worker.
        /// </summary>
        public static void LoginASync(string username, string password, AsyncOperationCallback<bool> handler = null, object state = null)
        {
            Parallel.Start(() =>
            {
                bool result = Login(username, password);
                handler?.Invoke(result, state);
            });
        }

        public static bool Logout(string password)
        {
            if (!Initialised)
                return false;

            return RMSCommunicator.Logout(password);
        }
        
        public static void LogoutASync(string password, AsyncOperationCallback<bool> handler = null, object state = null)
        {
            Parallel.Start(() =>
            {
                bool result = Logout(password);
                handler?.Invoke(result, state);
            });
        }
        #endregion
            
        #region Emergency mode
        
        public static bool IsLoggedIn
        {
            get
            {
                return RMSCommunicator.IsLoggedIn;
            }
        }
        
        public static bool IsEmergencyModeReady
        {
            get
            {
                if (!Initialised)
                    return false;

                return RMSCommunicator.IsEmergencyModeReady;
            }
        }
        
        public static string GenerateEmergencyModeActivationKey()
        {
            return RMSCommunicator.GenerateEmergencyModeActivationKey();
        }
        
        /// <summary>
        /// Returns false without contacting the communicator until the local server is running.
        /// </summary>
        public static bool ActiveEmergencyMode(string clientToken, string serverToken)
        {
            if (!Initialised)
                return false;

            return RMSCommunicator.ActivateEmergencyMode(clientToken, serverToken);
        }

        #endregion

        #region About
                
        public static IPEndPoint ServerEndPoint
        {
            get
            {
                return RMSCommunicator.ServerEndPoint;
            }
        }
        
        /// <summary>
        /// Local time is the RMS clock's UTC plus Configuration.TimeZoneOffset hours; for example,
        /// 03:00 UTC with an offset of 7 gives 10:00.
        /// </summary>
        public static DateTime Now
        {
            get
            {
                return RMS.Runtime.RMSTime.UtcNow.AddHours(Configuration.TimeZoneOffset);
            }
        }
        
        public static DateTime UtcNow
        {
            get
            {
                return RMS.Runtime.RMSTime.UtcNow;
            }
        }

        #endregion
    }
}
