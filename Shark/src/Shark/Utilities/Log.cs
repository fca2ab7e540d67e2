/*
 * Collects log entries in a locked queue and writes them on one background thread, which Write
 * starts when no writer thread exists. The writer takes a batch of entries, passes each to
 * Framework.WriteLog with a per-owner file name, and exits after 100 idle passes in a row; the
 * next Write then starts a new thread.
 */
using Shark.Runtime;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Shark.Utilities
{
    /// <summary>
    /// Provides methods to write logs.
    /// </summary>
    /// <remarks>
    /// <para>By default, logs are written to files asynchronously in the shared 'log' folder.</para>
    /// </remarks>
    public static class Log
    {
        private struct Data
        {
            public Type Owner;
            public string Trace;
            public LogType Type;
            public string Message;
        }

        private static Queue<Data> _Logs = new Queue<Data>();
        private static Thread _Thread = null;
        /// <summary>
        /// Maps each owner type to its file name; only the writer thread reads or fills it.
        /// </summary>
        private static Dictionary<Type, string> _FileLookup = new Dictionary<Type, string>();

        private static void _ThreadHandler()
        {
            try
            {
                var _IdleCount = 0;

                while (_Thread != null)
                {
                    Data[] _Buffer;

                    lock (_Logs)
                    {
                        _Buffer = _Logs.ToArray();

                        if (_Buffer.Length == 0)
                        {
                            // With a wait of about 10 ms per pass, the thread exits after roughly
                            // a second with no new entries.
                            if (++_IdleCount >= 100)
                            {
                                // _Thread is cleared while the queue lock is still held, so a
                                // Write that enqueues after this point sees null and starts a new
                                // writer instead of leaving its entry in the queue.
                                _Thread = null;

                                return;
                            }
                        }
                        else
                        {
                            _Logs.Clear();
                            _IdleCount = 0;
                        }
                    }

                    foreach (var _Data in _Buffer)
                    {
                        try
                        {
                            // The name is "[yyMMdd-pid] Owner.log", built from the process start
                            // date and id, with angle brackets in generic type names replaced by
                            // braces.
                            if (!_FileLookup.ContainsKey(_Data.Owner))
                                _FileLookup[_Data.Owner] = string.Format("[{0}-{1}] {2}.log", Process.GetCurrentProcess().StartTime.ToString("yyMMdd"), Process.GetCurrentProcess().Id, _Data.Owner.GetFriendlyName(true).Replace("<", "{").Replace(">", "}"));

                            Framework.WriteLog(_Data.Owner, _Data.Trace, _FileLookup[_Data.Owner], _Data.Type, _Data.Message);
                        }
                        catch (ThreadAbortException)
                        {
                            // A thread abort is rethrown so the outer handler ends the thread
                            // instead of the per-entry catch swallowing it.
                            throw;
                        }
                        catch (Exception)
                        {
                            // An entry that cannot be written is skipped so the writer keeps running.
                        }
                    }

                    Thread.CurrentThread.Join(10);
                }
            }
            catch (ThreadAbortException) { }
        }

        /// <summary>
        /// Writes the log.
        /// </summary>
        /// <param name="ownerType">Type of the owner.</param>
        /// <param name="logType">Type of the log.</param>
        /// <param name="messages">The messages.</param>
        public static void Write(Type ownerType, LogType logType, int skipTrace, params string[] messages)
        {
            // When logging is off, Write returns before any message joining or stack walking
            // happens.
            if (!Framework.LogEnabled)
                return;

            var _Data = new Data() { Message = string.Join("\r\n", messages), Type = logType, Owner = ownerType };
            
            if (Framework.TraceLogCaller)
            {
                // StackFrame(1 + skipTrace) skips this method plus skipTrace wrapper frames, so
                // the trace names the method that made the logging call.
                var _Method = new StackFrame(1 + skipTrace).GetMethod();

                _Data.Trace = _Method.GetFriendlyName(true) + " of " + _Method.ReflectedType.GetFriendlyName(true);
            }
            else
                _Data.Trace = string.Empty;

            lock (_Logs)
            {
                _Logs.Enqueue(_Data);

                if (_Thread == null)
                {
                    _Thread = new Thread(_ThreadHandler);
                    _Thread.IsBackground = true;
                    _Thread.Start();
                }
            }
        }

        public static void Write(Type ownerType, LogType logType, params string[] messages)
        {
            Write(ownerType, logType, 1, messages);
        }

        public static void Write(object owner, LogType logType, int skipTrace, Func<ICollection<string>> generator)
        {
            if (!Framework.LogEnabled)
                return;

            var _Messages = generator == null ? null : generator();

            // The generator runs only when logging is on; a null generator or a null result
            // becomes an empty message list, a null owner gives a null owner type, and the added 1
            // covers this overload's own frame.
            Write(owner?.GetType(), logType, skipTrace + 1, _Messages == null ? new string[0] : _Messages.ToArray());
        }

        public static void Write(object owner, LogType logType, params string[] messages)
        {
            // Passing 1 skips this overload's frame, so the trace still names this method's
            // caller.
            Write(owner?.GetType(), logType, 1, messages);
        }
    }
}
