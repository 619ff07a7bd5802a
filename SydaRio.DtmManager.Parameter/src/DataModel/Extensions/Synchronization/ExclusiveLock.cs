/*
 * Serializes all access behind one semaphore slot, so read and write locks exclude each other
 * alike and readers never share; a wait that outlasts the millisecond timeout raises
 * TimeoutException.
 */
using System;
using System.Threading;

namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Synchronization
{
    public class ExclusiveLock : ILock
    {
        private readonly Semaphore _semaphore;

        public ExclusiveLock()
        {
            // With a maximum count of one, a Release without a matching obtain throws
            // SemaphoreFullException rather than admitting a second holder.
            _semaphore = new System.Threading.Semaphore(1,1);
        }

        public void ObtainWriteLock(int timeout)
        {
            if (!_semaphore.WaitOne(timeout))
                throw new TimeoutException("Timed out waiting for the write lock.");
        }

        public void ReleaseWriteLock()
        {
            _semaphore.Release();
        }

        public void ObtainReadLock(int timeout)
        {
            if (!_semaphore.WaitOne(timeout))
                throw new TimeoutException("Timed out waiting for the read lock.");
        }

        public void ReleaseReadLock()
        {
            _semaphore.Release();
        }
    }
}
