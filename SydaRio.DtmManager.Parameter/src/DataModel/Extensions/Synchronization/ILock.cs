namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Synchronization
{
    /// <summary>
    /// A read/write lock; timeouts are in milliseconds, -1 waits without limit.
    /// </summary>
    public interface ILock
    {
        void ObtainWriteLock(int timeout = -1);
        void ReleaseWriteLock();
        void ObtainReadLock(int timeout = -1);
        void ReleaseReadLock();
    }

    public interface IDataModelSynchronizer
    {
        ILock Lock { get; }
    }
}
