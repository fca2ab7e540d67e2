using System;
using System.IO;
using System.Runtime.CompilerServices;
using Shark.Components;
using Shark.Utilities;

namespace Shark
{
    /// <summary>
    /// Starts and stops the framework: reads the component attributes of the loaded assemblies,
    /// which registers their services and automations, and runs the registered automations.
    /// </summary>
    /// <remarks>
    /// Its static state must not touch StoredStates or Log: both call back into it when first used.
    /// </remarks>
    public static class Framework
    {
        /// <summary>
        /// Master switch of <see cref="Log"/>; nothing is logged while it is off.
        /// </summary>
        public static bool LogEnabled { get; set; }

        /// <summary>
        /// Records the calling method with each log entry.
        /// </summary>
        public static bool TraceLogCaller { get; set; }

        /// <summary>
        /// Root of the application's data: the cache, the log folder and the data of the modules.
        /// </summary>
        public static string DataDirectory { get; set; } = Environment.CurrentDirectory;

        public static string ModuleDirectory { get; set; }

        /// <summary>
        /// Reads the component attributes of assemblies loaded after the start too.
        /// </summary>
        public static bool AutoLoadComponents { get; set; } = true;

        public static bool IsRunning { get; private set; }

        /// <summary>
        /// Raised for each log entry after it is written to its file.
        /// </summary>
        public static event OnLoggedHandler OnLogged;

        /// <summary>
        /// Raised first when the framework stops, before the automations are stopped.
        /// </summary>
        public static event Action Stopped;

        /// <summary>
        /// Appends one entry to its file in the 'log' folder under <see cref="DataDirectory"/>.
        /// Called by the single writer thread of <see cref="Log"/>, which must not die of it.
        /// </summary>
        internal static void WriteLog(Type owner, string trace, string fileName, LogType type, string message)
        {
            try
            {
                var directory = Path.Combine(DataDirectory, "log");
                Directory.CreateDirectory(directory);
                File.AppendAllText(Path.Combine(directory, fileName), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{type}] {trace}\r\n{message}\r\n\r\n");
            }
            catch (Exception) { }

            try { OnLogged?.Invoke(owner.GetFriendlyName(true), trace, type, message); }
            catch (Exception) { }
        }

        public static void Start()
        {
            // The static constructor reads the attributes of every loaded assembly; their own
            // constructors register the services and automations.
            RuntimeHelpers.RunClassConstructor(typeof(SharkComponentAttribute).TypeHandle);

            foreach (var automation in Automations.All)
                automation.Start();

            IsRunning = true;
        }

        public static void Stop()
        {
            Stopped?.Invoke();

            foreach (var automation in Automations.RunningAutomations)
                automation.Stop();

            IsRunning = false;
        }
    }
}
