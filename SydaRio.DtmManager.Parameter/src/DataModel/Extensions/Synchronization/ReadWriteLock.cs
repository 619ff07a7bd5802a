/*
 * Adapts ReaderWriterLock to ILock so many readers may hold it at once while a writer holds it
 * alone.
 */
using System.Threading;

namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Synchronization
{
    internal class ReadWriteLock : ILock
    {
        private readonly ReaderWriterLock _lock;

        public ReadWriteLock()
        {
            _lock = new ReaderWriterLock();
        }

        public void ObtainWriteLock(int timeout)
        {
            // On timeout this throws ApplicationException, not TimeoutException, and the release
            // must come from the acquiring thread.
            _lock.AcquireWriterLock(timeout);
        }

        public void ReleaseWriteLock()
        {
            _lock.ReleaseWriterLock();
        }

        public void ObtainReadLock(int timeout)
        {
            _lock.AcquireReaderLock(timeout);
        }

        public void ReleaseReadLock()
        {
            _lock.ReleaseReaderLock();
        }
    }
}
