using System;
using System.IO;
using System.Security.Permissions;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace SydaRio.DtmManager.Communication.BusMapping.Logging
{
    /// <summary>
    /// Provides exclusive access to the stream of a file across processes by a named mutex.
    /// Call AcquireLock to get the stream and ReleaseLock when writing is finished.
    /// </summary>
    public class StreamLocker : IDisposable
    {
        #region Member variables

        /// <summary>
        /// The underlying stream.
        /// </summary>
        private Stream _realStream;
        
        /// <summary>
        /// The mutex name is built from this value when the mutex is first created. It is not
        /// rebuilt when the file changes later, so processes that started from different files use
        /// different mutexes.
        /// </summary>
        private string _underlyingFile;

        /// <summary>
        /// The cross-process lock that controls mutually exclusive.
        /// </summary>
        private Mutex _streamLock;
        
        /// <summary>
        /// Indicating whether this object has been disposed.
        /// </summary>
        private bool _disposed = false;
        
        /// <summary>
        /// Guards only the lazy creation of the mutex, not the stream.
        /// </summary>
        private readonly object _lockObj = new object();
        #endregion

        /// <summary>
        /// Create a lockable stream with the underlying file name.
        /// </summary>
        /// <param name="fileName">The underlying file name.</param>
        public StreamLocker(string fileName)
        {
            if(String.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("The argument 'fileName' can't be null or empty.", "fileName");
            }

            _underlyingFile = fileName;
        }

        /// <summary>
        /// Update underlying file according to the disk log writing mechanism. The operation will block if
        /// there is other writing operation going on until it finishs.
        /// </summary>
        /// <param name="newFileName"></param>
        public void UpdateUnderlyingFile(string newFileName)
        {
            lock (_lockObj)
            {
                if (_streamLock == null)
                {
                    _streamLock = CreateStreamLock();
                }
            }

            // Waits so the stream is not closed while another holder is writing to it.
            _streamLock.WaitOne();

            if (_realStream != null)
            {
                // Closing here makes the next AcquireLock open the new file.
                _realStream.Close();
                _realStream = null;
            }

            _underlyingFile = newFileName;

            _streamLock.ReleaseMutex();
        }
        
        ~StreamLocker()
        {
            Dispose(false);
        }
        
        /// <summary>
        /// Acquire the stream lock. The call will block if the lock has already
        /// been acquired be another stream.
        /// </summary>
        public Stream AcquireLock()
        {
            lock (_lockObj)
            {
                if (_streamLock == null)
                {
                    _streamLock = CreateStreamLock();
                }
            }

            _streamLock.WaitOne();

            if (_realStream == null)
            {
                // Opened once and reused until the file changes or the object is disposed.
                // Read-write sharing lets other processes open the same file.
                _realStream = new FileStream(_underlyingFile,
                    FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            }
            // Another process may have appended since the last write, so every acquisition moves
            // to the current end.
            if (_realStream.CanSeek)
            {
                _realStream.Seek(0, SeekOrigin.End);
            }

            return _realStream;
        }

        /// <summary>
        /// Must run on the thread that called AcquireLock, because a mutex is owned by a thread.
        /// </summary>
        public void ReleaseLock()
        {
            _streamLock.ReleaseMutex();
        }

        /// <summary>
        /// Releases all resources used by the current instance.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Disposes of unmanaged objects in this class
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;

            if (disposing)
            {
                if (_realStream != null)
                {
                    _realStream.Close();
                    _realStream = null;
                }

                if (_streamLock != null)
                {
                    _streamLock.Close();
                    _streamLock = null;
                }
            }

            _disposed = true;
        }

        /// <summary>
        /// Create stream lock according to underlying file name.
        /// </summary>
        private Mutex CreateStreamLock()
        {
            //This lock name is case sensitive.
            string lockName = _underlyingFile.Replace("\\", "_").Replace(":", "_").Replace("/", "_");
            // Not initially owned. The path is flattened into one system-wide name, so processes
            // using the same path share it: "C:\Temp\a.xml" becomes "C__Temp_a.xml".
            return new Mutex(false, lockName);
        }

    }
}
