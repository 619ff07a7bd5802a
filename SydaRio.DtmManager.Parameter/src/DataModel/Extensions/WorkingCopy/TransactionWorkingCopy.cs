/*
 * Presents a metadata-independent working copy as an IDataModel, so code written against a data
 * model can edit through it and have changes held until commit. Reads and writes both go to one
 * DataContainerWorkingCopy built around the wrapped model, optionally with a given DataStore, and
 * the dirty, undo and commit members only forward to it.
 */
using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.DataModel.Common.DataStore;


namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.WorkingCopy
{
    internal class TransactionWorkingCopy : IDataModel, IDataContainerWorkingCopy
    {
        private readonly DataContainerWorkingCopy _workingCopyImpl;


        public TransactionWorkingCopy(IDataModel dataModel)
        {
            _workingCopyImpl = new DataContainerWorkingCopy(dataModel);
        }

        public TransactionWorkingCopy(IDataModel dataModel, DataStore workCopyStorage)
        {
            _workingCopyImpl = new DataContainerWorkingCopy(dataModel, workCopyStorage);
        }

        #region IParameterCollectionAccess Members

        /// <summary>
        /// ReadAccess and WriteAccess both return the same inner object; both are virtual, so a
        /// subclass can substitute either one.
        /// </summary>
        public virtual IReadAccess ReadAccess
        {
            get { return _workingCopyImpl; }
        }

        public virtual IWriteAccess WriteAccess
        {
            get { return _workingCopyImpl; }
        }
        #endregion

        #region Dirty Tracking and Transactions
        public bool IsDirty
        {
            get { return _workingCopyImpl.IsDirty; }
        }

        public bool IsPathDirty(ElementPath path)
        {
            return _workingCopyImpl.IsPathDirty(path);
        }

        public void UndoChanges()
        {
            _workingCopyImpl.UndoChanges();
        }

        public void CommitChanges()
        {
            _workingCopyImpl.CommitChanges();
        }
        #endregion

        /// <summary>
        /// Returns the DataModel reported by the inner working copy rather than a reference kept
        /// here.
        /// </summary>
        public IDataModel GetWrappedDataModel()
        {
            return _workingCopyImpl.DataModel;
        }

    }
}
