/*
 * Provides a Stream that keeps its data in a MemoryStream until a per-instance or process-wide
 * memory limit would be exceeded, then copies the contents into a temporary file and continues
 * there. Every Stream member forwards to the current inner stream while holding the instance lock.
 * Write and SetLength first pass the number of bytes the operation would add to
 * _SwitchStreamIfRequired. The static UsingMemory counter is shared by all instances and changed
 * under _GlobalLocker; it sums the bytes held in memory streams and is adjusted after in-memory
 * size changes, after a move to disk and on disposal. A file recorded in _TemporaryFile is deleted
 * when the instance is disposed.
 */
using System;
using System.IO;
using Shark.Runtime;
using Shark.Utilities;

namespace Shark.IO
{
    [GUISupport("Runtime Utilities", "Data Stream Controller", "Provides settings and information about Shark.Runtime.DataStream instances")]
    public sealed class DataStream : Stream
    {
        #region Fields

        /// <summary>
        /// Guards the shared UsingMemory counter and temporary file name creation across all
        /// instances; where both locks are held, the per-instance _Locker is always taken first.
        /// </summary>
        private static Object _GlobalLocker = new Object();
        /// <summary>
        /// Per-instance memory cap, read from stored state when the type initializes and defaulting
        /// to 1,048,576 bytes (1 MiB) when nothing is stored under the key.
        /// </summary>
        private static long _InstanceUsableMemory = StoredStates.GetInt64<DataStream>("max-instance-usable-memory-size", sizeof(byte) * 1024 * 1024);
        /// <summary>
        /// Combined cap for all instances, defaulting to 536,870,912 bytes (512 MiB).
        /// </summary>
        private static long _TotalUsableMemory = StoredStates.GetInt64<DataStream>("max-total-usable-memory-size", sizeof(byte) * 1024 * 1024 * 512);

        /// <summary>
        /// Path of a file this instance deletes on Dispose: either the temporary file it created or
        /// a file passed with delete set; null when there is none.
        /// </summary>
        private String _TemporaryFile = null;
        /// <summary>
        /// The inner stream every member forwards to; it starts as a MemoryStream or a FileStream,
        /// and a memory stream can be replaced by a file stream.
        /// </summary>
        private Stream _CurrentStream = null;
        private Object _Locker = new Object();

        #endregion Fields

        #region Properties

        [GUISupport("Settings", "Usable memory per instance", "Number of bytes an instance of Shark.Runtime.DataStream is allowed to store into memory")]
        public static long InstanceUsableMemory
        {
            get { return _InstanceUsableMemory; }
            // Changes apply to later size checks in every instance and are persisted under the
            // same key that is read at startup.
            set
            {
                _InstanceUsableMemory = value;
                StoredStates.Set<DataStream>("max-instance-usable-memory-size", value);
            }
        }

        [GUISupport("Settings", "Total usable memory", "Total number of bytes all instances of Shark.Runtime.DataStream are allowed to store into memory")]
        public static long TotalUsableMemory
        {
            get { return _TotalUsableMemory; }
            // Changes apply to later size checks in every instance and are persisted under the
            // same key that is read at startup.
            set
            {
                _TotalUsableMemory = value;
                StoredStates.Set<DataStream>("max-total-usable-memory-size", value);
            }
        }

        /// <summary>
        /// Sum of bytes held by in-memory instances; once it reaches TotalUsableMemory, new
        /// instances try to start on disk and growing ones switch to disk.
        /// </summary>
        [GUISupport("Information", "Using memory", "Total number of bytes all instances of Shark.Runtime.DataStream are currently stored in memory")]
        public static long UsingMemory { get; private set; } = 0L;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Copies the in-memory contents to a new temporary file when the pending growth would
        /// break a limit, and does nothing once the inner stream is a file. Example with defaults:
        /// an instance holding 1,000,000 bytes that is asked to grow by 60,000 would need 1,060,000
        /// bytes, which is above 1,048,576, so it switches even though the process total is far
        /// below 512 MiB.
        /// </summary>
        private void _SwitchStreamIfRequired(long additionSize)
        {
            lock (_Locker)
            {
                if (_CurrentStream is MemoryStream)
                {
                    // Check if limitation over
                    if (UsingMemory >= TotalUsableMemory || _CurrentStream.Length + additionSize > InstanceUsableMemory || UsingMemory + additionSize >= TotalUsableMemory)
                    {
                        // Switch to FileStream
                        FileStream fileStream = null;
                        // Set only after the copy and repositioning succeed; the finally block
                        // uses it to either commit the switch or remove the partial file.
                        bool succeed = false;

                        try
                        {
                            lock (_GlobalLocker)
                            {
                                // GetTempFileName creates an empty file on disk, so the cleanup
                                // below must delete it even if opening or copying fails.
                                _TemporaryFile = Path.GetTempFileName();
                            }

                            fileStream = new FileStream(_TemporaryFile, FileMode.OpenOrCreate, FileAccess.ReadWrite);

                            // Save current position
                            Int64 previousPosition = Position;

                            // Write all MemoryStream data into FileStream
                            (_CurrentStream as MemoryStream).WriteTo(fileStream);

                            // Back to saved position
                            fileStream.Position = previousPosition;

                            // Everything is done successfully
                            succeed = true;
                        }
                        finally
                        {
                            if (succeed == true)
                            {
                                // The memory stream is disposed only after the file holds a full
                                // copy of its data.
                                _CurrentStream.Dispose();

                                // Switch stream instance
                                _CurrentStream = fileStream;

                                // fileStream will be closed when Dispose() method is called.
                                if (Framework.LogEnabled) Log<DataStream>.Information("Succeed to switch to file", "Instance: " + GetHashCode());
                                lock (_GlobalLocker)
                                {
                                    // The new file started empty, so its length equals the bytes
                                    // just copied out of memory; for example, moving a
                                    // 1,000,000-byte stream lowers UsingMemory by 1,000,000.
                                    UsingMemory -= fileStream.Length;
                                }
                            }
                            else
                            {
                                // Close handle to temporary file                            
                                fileStream?.Dispose();

                                // Delete temporary file
                                if (_TemporaryFile != null && File.Exists(_TemporaryFile))
                                {
                                    // A failed deletion is only logged; _TemporaryFile is cleared
                                    // either way, so Dispose will not try this path again.
                                    try
                                    {
                                        File.Delete(_TemporaryFile);
                                        if (Framework.LogEnabled) Log<DataStream>.Information("Temporary file is deleted", "Instance: " + GetHashCode(), "File: " + _TemporaryFile, "Stage: Switching");
                                    }
                                    catch (Exception)
                                    {
                                        if (Framework.LogEnabled) Log<DataStream>.Warning("Failed to delete temporary file", "Instance: " + GetHashCode(), "File: " + _TemporaryFile, "Stage: Switching");
                                    }
                                    finally
                                    {
                                        _TemporaryFile = null;
                                    }
                                }

                                if (Framework.LogEnabled) Log<DataStream>.Warning("Failed to switch to file", "Instance: " + GetHashCode());
                            }

                            // If an abort is pending on this thread, Abort is called again once
                            // the cleanup above has run.
                            if (System.Threading.Thread.CurrentThread.ThreadState == System.Threading.ThreadState.AbortRequested)
                                System.Threading.Thread.CurrentThread.Abort();
                        }
                    }
                }
            }
        }

        #endregion Methods

        #region Stream

        /// <summary>
        /// Each Stream member below takes _Locker, so it cannot interleave with a switch of
        /// _CurrentStream on another thread.
        /// </summary>
        public override bool CanRead
        {
            get
            {
                lock (_Locker)
                {
                    return _CurrentStream.CanRead;
                }
            }
        }

        public override bool CanWrite
        {
            get
            {                 
                lock (_Locker)
                {
                    return _CurrentStream.CanWrite;
                }
            }
        }
              
        public override bool CanSeek
        {
            get
            {
                lock (_Locker)
                {
                    return _CurrentStream.CanSeek;
                }
            }
        }
                         
        public override bool CanTimeout
        {
            get
            {
                lock (_Locker)
                {
                    return _CurrentStream.CanTimeout;
                }
            }
        }
               
        public override long Length
        {
            get
            {
                lock (_Locker)
                {
                    return _CurrentStream.Length;
                }
            }
        }

        public override long Position
        {
            get
            {
                lock (_Locker)
                {
                    return _CurrentStream.Position;
                }
            }
            set
            {
                lock (_Locker)
                {
                    _CurrentStream.Position = value;
                }
            }
        }

        public override void Flush()
        {
            lock (_Locker)
            {
                _CurrentStream.Flush();
            }
        }

        /// <summary>
        /// A read never changes the size, so there is no switch check or accounting here.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (_Locker)
            {
                return _CurrentStream.Read(buffer, offset, count);
            }
        }
        
        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (_Locker)
            {
                // Only bytes written past the current end count as growth. At Position 90 with
                // Length 100, writing 30 bytes gives 90 + 30 - 100 = 20; overwriting bytes inside
                // the existing data gives 0.
                long sizeDelta = Math.Max(0L, _CurrentStream.Position + count - _CurrentStream.Length);

                // The check runs before writing, so the bytes land in the file when the limit
                // would be crossed.
                _SwitchStreamIfRequired(sizeDelta);

                _CurrentStream.Write(buffer, offset, count);

                // Accounting runs after the write and only if the stream is still in memory, so
                // bytes that went to a file are not counted.
                if (_CurrentStream is MemoryStream)
                {
                    lock (_GlobalLocker)
                    {
                        UsingMemory += sizeDelta;
                    }
                }
            }
        }
        
        /// <summary>
        /// Seeking past the end adds nothing to the count; the gap is counted when a later Write or
        /// SetLength extends Length.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            lock (_Locker)
            {
                return _CurrentStream.Seek(offset, origin);
            }
        }

        public override void SetLength(long value)
        {
            lock(_Locker)
            {
                // Negative when shrinking, so the count below drops by the removed bytes; for
                // example, cutting 500 bytes down to 200 gives -300.
                long sizeDelta = value - _CurrentStream.Length;

                _SwitchStreamIfRequired(sizeDelta);
                
                _CurrentStream.SetLength(value);

                if (_CurrentStream is MemoryStream)
                {
                    lock (_GlobalLocker)
                    {
                        UsingMemory += sizeDelta;
                    }
                }
            }
        }

        /// <summary>
        /// Releases the inner stream and removes its bytes from the shared count, then deletes any
        /// recorded file, which also happens when disposing is false.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing == true)
            {
                // A disposed MemoryStream reports CanSeek as false, so a repeated Dispose skips
                // the subtraction instead of reading Length from a closed stream.
                if (_CurrentStream is MemoryStream && _CurrentStream.CanSeek)
                {
                    lock (_GlobalLocker)
                    {
                        UsingMemory -= _CurrentStream.Length;
                    }
                }

                _CurrentStream?.Dispose();
            }

            // Delete temporary file
            if (_TemporaryFile != null)
            {
                try
                {
                    File.Delete(_TemporaryFile);
                    if (Framework.LogEnabled) Log<DataStream>.Information("Temporary file is deleted", "Instance: " + GetHashCode(), "File: " + _TemporaryFile, "Stage: Disposing");
                    // Cleared only after a successful delete; on failure the path stays set, so a
                    // later Dispose call tries again.
                    _TemporaryFile = null;
                }
                catch (Exception)
                {
                    if (Framework.LogEnabled) Log<DataStream>.Warning("Failed to delete temporary file", "Instance: " + GetHashCode(), "File: " + _TemporaryFile, "Stage: Disposing");
                }
            }

            base.Dispose(disposing);
        }

        #endregion Stream

        #region Constructors & Destructors

        /// <summary>
        /// Starts on a temporary file when shared memory use has already reached TotalUsableMemory;
        /// otherwise it starts in memory.
        /// </summary>
        public DataStream()
        {
            if(UsingMemory >= TotalUsableMemory)
            {
                _TemporaryFile = null;

                try
                {
                    lock (_GlobalLocker)
                    {
                        _TemporaryFile = Path.GetTempFileName();
                    }

                    _CurrentStream = new FileStream(_TemporaryFile, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                }
                catch (Exception e)
                {
                    // Any failure other than a thread abort is logged, the created file is removed
                    // if it exists, and the instance falls back to memory in spite of the limit.
                    if ((e is System.Threading.ThreadAbortException) == false)
                    {
                        if (Framework.LogEnabled) Log<DataStream>.Warning("Failed to initialize using temporary file", "Instance: " + GetHashCode());

                        // Delete temporary file
                        if (_TemporaryFile != null && File.Exists(_TemporaryFile))
                        {
                            try
                            {
                                File.Delete(_TemporaryFile);
                                if (Framework.LogEnabled) Log<DataStream>.Information("Temporary file is deleted", "Instance: " + GetHashCode(), "File: " + _TemporaryFile, "Stage: Initializing");
                            }
                            catch (Exception)
                            {
                                if (Framework.LogEnabled) Log<DataStream>.Warning("Failed to temporary file", "Instance: " + GetHashCode(), "File: " + _TemporaryFile, "Stage: Initializing");
                            }
                        }

                        // Use memory for instead
                        _CurrentStream = new MemoryStream();
                    }
                }
            }
            else
            {
                _CurrentStream = new MemoryStream();
            }

            if (Framework.LogEnabled) Log<DataStream>.Information("Instance is constructed", "Instance: " + GetHashCode());
        }

        /// <summary>
        /// Wraps an existing file opened with FileMode.Open, so a missing file throws; with delete
        /// set to true the path is recorded and Dispose removes the file. The memory limits do not
        /// apply here because the inner stream is a file.
        /// </summary>
        public DataStream(String path, FileAccess access, bool delete = false)
        {
            _CurrentStream = new FileStream(path, FileMode.Open, access);
            if (delete) _TemporaryFile = path;
            if (Framework.LogEnabled) Log<DataStream>.Information("Instance is constructed", "Instance: " + GetHashCode());
        }
        
        ~DataStream()
        {
            // The finalizer runs Dispose(true), so the shared count and the inner stream are also
            // released when callers never dispose the instance.
            Dispose(true);
            _CurrentStream = null;
            if (Framework.LogEnabled) Log<DataStream>.Information("Instance is destroyed", "Instance: " + GetHashCode());
        }

        #endregion Constructors & Destructors
    }
}
