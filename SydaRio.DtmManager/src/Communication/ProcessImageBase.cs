namespace SydaRio.DtmManager.Communication
{
    using Fdt;
    using Fdt.Dtm.CommonComponent.Contract;
    using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
    using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
    using Fdt.Dtm.ProcessImage;
    using Fdt.Frame;
    using Fdt.Frame.Storage;
    using SydaRio.DtmManager.FdtIntegration;
    using SydaRio.DtmManager.Utils;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Implements the <see cref="IProcessImage"/> interface.
    /// </summary>
    public abstract class ProcessImageBase : IProcessImage
    {
        /// <summary>
        /// A key for bus master info data.
        /// </summary>
        private const string BusMasterInfoKey = "ProcessImage-BusMasterInfo";

        /// <summary>
        /// Group name.
        /// </summary>
        private const string ProcessImageGroup = "ProcessImageGroup";

        /// <summary>
        /// Bus Master Info, containing all MSDD DTM Configuration Areas, which can run as masters.
        /// </summary>
        private FdtList<BusMasterInfo> _busMasterInfos;

        /// <summary>
        /// Device DTM model.
        /// </summary>
        private readonly DeviceModelBase _deviceModel;

        /// <summary>
        /// Operation execution type.
        /// </summary>
        private readonly DtmOperationExecutionType _operationExecutionType;

        /// <summary>
        /// Process data description for each bus master.
        /// </summary>
        private IDictionary<string, ProcessImageInfo> _processImageInfos;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessImageBase" /> class.
        /// </summary>
        /// <param name="deviceModel">Device model instance to use.</param>
        /// <param name="operationExecutionType">Operation execution type.</param>
        protected ProcessImageBase(DeviceModelBase deviceModel, DtmOperationExecutionType operationExecutionType)
        {
            _deviceModel = deviceModel;
            _operationExecutionType = operationExecutionType;

            // Subscribed here and unsubscribed only in Release, so every instance must be
            // released, or the device model keeps it alive and keeps calling it after it is no
            // longer used.
            _deviceModel.RegisterTransactionCommittedByAnotherInstanceEvent(OnTransactionCommittedByAnotherInstance);

            // Runs from the base constructor, before any derived constructor body. A derived
            // InitializeBusMasterInfo reached through the load path must not depend on derived
            // fields that are not set yet.
            Initialize();
        }

        /// <summary>
        /// Gets the device model.
        /// </summary>
        protected DeviceModelBase DeviceModel
        {
            get { return _deviceModel; }
        }

        /// <summary>
        /// Gets the process image info dictionary, where the key is the master id and
        /// the process image info the value.
        /// </summary>
        protected IDictionary<string, ProcessImageInfo> ProcessImageInfos
        {
            // Created lazily so derived classes can add entries before any data is loaded.
            get { return _processImageInfos ?? (_processImageInfos = new Dictionary<string, ProcessImageInfo>()); }
        }
        #region IProcessImage Members

        /// <summary>
        /// Begins an asynchronous method call to get process image infos. 
        /// The methods returns immediately. 
        /// The client can wait for completion by using <see cref="IAsyncResult.AsyncWaitHandle">System.Threading.IAsyncResult.AsyncWaitHandle</see>.
        /// The client will be informed about the completion by using the <see cref="AsyncCallback"/>-Delegate. 
        /// The result of this call is a <see cref="ProcessImageInfo"/> object.
        /// </summary>
        /// <param name="masterId">The master id of the master, which should respond. Master id is relevant for devices with integrated gateways.</param>
        /// <param name="progress">The progress call back.</param>
        /// <param name="callback">The callback function.</param>
        /// <param name="asyncState">The state of the asynchronous call.</param>
        public IAsyncResult BeginGetProcessImageInfo(string masterId, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            // Runs in ProcessImageGroup with the configured execution type. masterId and progress
            // are captured for the derived GetProcessImageInfo.
            var operation = new ManualDtmOperation<ProcessImageInfo>("GetProcessImageInfo", (_, cancellationToken) => GetProcessImageInfo(_, masterId, cancellationToken, progress), callback, asyncState);
            _deviceModel.DtmComponent.DtmOperation.Start(ProcessImageGroup, operation, _operationExecutionType);

            return operation;
        }

        /// <summary>
        /// Cancels an asynchronous method call.
        /// </summary>
        /// <param name="asyncResult">An IAsyncResult that represents the operation which should be canceled.</param>
        public void CancelGetProcessImageInfo(IAsyncResult asyncResult)
        {
            // Only operations created by BeginGetProcessImageInfo can be cancelled. Anything else,
            // including set operations, throws.
            if (!(asyncResult is ManualDtmOperation<ProcessImageInfo>))
            {
                throw new ArgumentException("Could not interpret the async result.", "asyncResult");
            }

            (asyncResult as ManualDtmOperation<ProcessImageInfo>).Cancel();
        }

        /// <summary>
        /// Returns the result of an asynchronous call. This should only be called within <see cref="AsyncCallback"></see> method.
        /// The call will block if the underlying asynchronous operation is not completed. Client applications can 
        /// use the <see cref="IAsyncResult.IsCompleted">IAsyncResult.IsCompleted</see> or the
        /// <see cref="IAsyncResult.AsyncWaitHandle">IAsyncResult.AsyncWaitHandle.WaitOne</see> to wait until the result becomes available.
        /// </summary>
        /// <param name="asyncResult">An IAsyncResult that represents the operation for which this IProcessImage.EndGetProcessImageInfo was called.</param>
        /// <returns>Device process data description.</returns>
        public ProcessImageInfo EndGetProcessImageInfo(IAsyncResult asyncResult)
        {
            return DtmOperation<ProcessImageInfo>.End(asyncResult);
        }

        /// <summary>
        /// Begins an asynchronous method call to set a process image info.
        /// The methods returns immediately.
        /// The client can wait for completion by using <see cref="IAsyncResult.AsyncWaitHandle">System.Threading.IAsyncResult.AsyncWaitHandle</see>.
        /// The client will be informed about the completion by using the <see cref="AsyncCallback"/>-Delegate.
        /// </summary>
        /// <param name="masterId">The master id of the master, which should respond. Master id is relevant for devices with integrated gateways.</param>
        /// <param name="processImageDescription">The process image info to set.</param>
        /// <param name="progress">The progress call back.</param>
        /// <param name="callback">The callback function.</param>
        /// <param name="asyncState">The state of the asynchronous call.</param>
        public IAsyncResult BeginSetProcessImageInfo(string masterId, ProcessImageInfo processImageDescription, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            var operation = new ManualDtmOperation("SetProcessImageInfo", (_, cancellationToken) => SetProcessImageInfo(_, masterId, processImageDescription, cancellationToken, progress), callback, asyncState);
            _deviceModel.DtmComponent.DtmOperation.Start(ProcessImageGroup, operation, _operationExecutionType);

            return operation;
        }

        /// <summary>
        /// Returns the result of an asynchronous call. This should only be called within <see cref="AsyncCallback"/> method.
        /// The call will block if the underlying asynchronous operation is not completed. Client applications can
        /// use the <see cref="IAsyncResult.IsCompleted">IAsyncResult.IsCompleted</see> or the
        /// <see cref="IAsyncResult.AsyncWaitHandle">IAsyncResult.AsyncWaitHandle.WaitOne</see> to wait until the result becomes available.
        /// </summary>
        /// <param name="asyncResult">An IAsyncResult that represents the operation for which this IProcessImage.EndSetProcessImageItem was called.</param>
        public void EndSetProcessImageInfo(IAsyncResult asyncResult)
        {
            DtmOperation.End(asyncResult);
        }

        /// <summary>
        /// Sets frame application tag for the specified IO-signal.
        /// </summary>
        /// <param name="id">The id of the IO-signal.</param>
        /// <param name="frameApplicationTag">The frame application tag to set.</param>
        /// <param name="isLocked">The value, which specifies, whether the IO-signal is locked for operation or not.</param>
        public void SetIOSignalInfo(string id, string frameApplicationTag, bool isLocked)
        {
            string masterId;
            DeviceProcessImageGroup deviceProcessImage;

            // Returns the first match across all masters. An unknown id leaves the method with no
            // effect and no error.
            ProcessImageSection section = GetProcessImageSection(id, out masterId, out deviceProcessImage);
            if (section != null)
            {
                // The cached section is changed in place, and the save below persists exactly
                // these values.
                section.IOSignalInfo.FrameApplicationTag = frameApplicationTag;
                section.IOSignalInfo.IsLocked = isLocked;

                DtmProxyManager dtmProxyManager = _deviceModel.DtmProxies;

                // Runs once the proxy is obtained, possibly after SetIOSignalInfo has returned.
                // Only the first active protocol is used, so the list must contain at least one
                // protocol.
                AsyncCallback callback = asyncResult =>
                {
                    IDtmProxy dtmProxy = dtmProxyManager.EndGetProxy(asyncResult);
                    try
                    {
                        var protocols = dtmProxy.NetworkData.ActiveProtocols;
                        dtmProxy.ProcessData.SetIOSignalInfo(
                            protocols[0].ProtocolId, id, frameApplicationTag, isLocked);
                    }
                    finally
                    {
                        // The release is in finally so the proxy is returned even if setting the
                        // signal info throws.
                        if (dtmProxy != null)
                        {
                            // Uses the system tag of the innermost group that holds the section,
                            // as found by the recursive search.
                            dtmProxyManager.ReleaseProxy(deviceProcessImage.DtmSystemTag);
                        }
                    }
                };

                // This does not wait for the proxy update. The save and the change event below
                // happen whatever the outcome of the callback.
                dtmProxyManager.BeginGetProxy(deviceProcessImage.DtmSystemTag, callback);

                // Saves only the master that holds the signal, in its own transaction. masterId is
                // always set when a section was found.
                SaveProcessImageInfo(masterId, _processImageInfos[masterId], OpenTransaction.Yes);
                // The event reports only the changed signal id.
                FdtList<IdReference> changedProcessImageItems = new FdtList<IdReference>(new IdReference(id));
                InvokeProcessImageChanged(masterId, changedProcessImageItems);
            }
        }

        #endregion

        #region IProcessImage3 Members

        /// <summary>
        /// Gets the list of bus master infos for all devices, which belong 
        /// to the device instance as masters.
        /// </summary>
        public FdtList<BusMasterInfo> BusMasterInfo
        {
            get
            {
                // A freshly initialized list is saved at once so the store and other instances see
                // the same masters.
                if (_busMasterInfos == null)
                {
                    _busMasterInfos = InitializeBusMasterInfo();
                    SaveBusMasterInfo();
                }
                return _busMasterInfos;
            }
            set
            {
                // Null or empty input is ignored and the previous list kept, so the list can never
                // be cleared through this setter.
                if (value == null || value.Count == 0)
                {
                    return;
                }

                _busMasterInfos = value;
                SaveBusMasterInfo();
            }
        }

        /// <summary>
        /// Occurs when at least one process image item has been
        /// changed.
        /// </summary>
        public event ProcessImageChangedEventHandler ProcessImageChanged
        {
            add
            {
                // Subscribers are changed under a lock. Raising the event reads a snapshot without
                // it.
                lock (_eventLock)
                {
                    _processImageChanged += value;
                }
            }
            remove
            {
                lock (_eventLock)
                {
                    _processImageChanged -= value;
                }
            }
        }

        /// <summary>
        /// Event handler registered as a callback in order to be invoked
        /// when the process image has been changed.
        /// </summary>
        private event ProcessImageChangedEventHandler _processImageChanged;

        /// <summary>
        /// Synchronization handle used for event subscription operations.
        /// </summary>
        private readonly object _eventLock = new object();

        /// <summary>
        /// Releases the Interface.
        /// </summary>
        public void Release()
        {
            // Pairs with the registration in the constructor. Without it, commits from other
            // instances keep reloading this object.
            _deviceModel.UnRegisterTransactionCommittedByAnotherInstanceEvent(OnTransactionCommittedByAnotherInstance);
        }
        #endregion

        /// <summary>
        /// Invokes the <see cref="ProcessImageChanged"/> events.
        /// </summary>
        /// <param name="masterId">Master id info relevant for devices with integrated gateways.</param>
        /// <param name="changedProcessImageItems">List of identifiers containing the id parameter with the same value as 
        /// the changed process image items and the path, so that there are unique values over the complete process image.</param>
        protected void InvokeProcessImageChanged(string masterId, FdtList<IdReference> changedProcessImageItems)
        {
            // Copied to a local so an unsubscribe on another thread between the null check and the
            // call cannot cause a null invocation.
            var processImageChanged = _processImageChanged;
            if (processImageChanged != null)
            {
                processImageChanged(_deviceModel.DtmComponent.RuntimeInformation.DtmSystemTag,
                    masterId, changedProcessImageItems);
            }
        }

        /// <summary>
        /// Saves the process image info.
        /// </summary>
        /// <param name="masterId">The master id to save for.</param>
        /// <param name="processImageInfo">The process image info to save.</param>
        /// <param name="openTransaction">Specifies whether to run this data access in a transaction.</param>
        protected void SaveProcessImageInfo(string masterId, ProcessImageInfo processImageInfo, OpenTransaction openTransaction)
        {
            // Must produce the same key as the format in TryLoadProcessImageInfos and contain the
            // text matched in OnTransactionCommittedByAnotherInstance. For example, masterId "M1"
            // gives "ProcessImageInfo-M1".
            var key = string.Format(CultureInfo.InvariantCulture, "ProcessImageInfo-{0}", masterId);
            PersistHelper.SavePersistentObject(_deviceModel.DtmDataset, key, processImageInfo, openTransaction);
        }

        /// <summary>
        /// Saves the bus master infos.
        /// </summary>
        protected void SaveBusMasterInfo()
        {
            if (_busMasterInfos == null)
            {
                return;
            }

            byte[] data;

            // Serialize bus master infos
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter binaryWriter = new BinaryWriter(ms))
            {
                // Layout is an Int32 count followed by one length-prefixed string per entry, and
                // TryLoadBusMasterInfo reads it in this order. For 2 entries that is 4 bytes of
                // count, then two strings. Changing either side breaks stored data.
                binaryWriter.Write(_busMasterInfos.Count);
                foreach (var busMasterInfo in _busMasterInfos)
                {
                    binaryWriter.Write(DataContractHelper.Serialize(busMasterInfo));
                }

                // Flush before ToArray so buffered bytes reach the stream.
                binaryWriter.Flush();
                data = ms.ToArray();
            }

            PersistHelper.SavePersistentData(_deviceModel.DtmDataset, BusMasterInfoKey, data, OpenTransaction.Yes);
        }

        /// <summary>
        /// Saves the process image infos.
        /// </summary>
        protected void SaveProcessImageInfos()
        {
            // Each save runs with OpenTransaction.No so the transaction scope groups all masters
            // into one commit.
            Action saveAction = () =>
            {
                // Requires _processImageInfos to be non-null. This uses the field, not the lazy
                // property.
                foreach (var pair in _processImageInfos)
                {
                    SaveProcessImageInfo(pair.Key, pair.Value, OpenTransaction.No);
                }
            };

            PersistHelper.DatasetTransactionScope(_deviceModel.DtmDataset, saveAction);
        }

        /// <summary>
        /// Gets the process image section.
        /// </summary>
        /// <param name="ioSignalId">IO signal id to search.</param>
        /// <param name="masterId">Master id for the IO-signal info getting method.</param>
        /// <param name="deviceProcessImageGroup">Process image section is contained within this group.</param>
        /// <returns>The first section, which contains the specified io signal id.</returns>
        private ProcessImageSection GetProcessImageSection(string ioSignalId, out string masterId, out DeviceProcessImageGroup deviceProcessImageGroup)
        {
            foreach (var pair in ProcessImageInfos)
            {
                foreach (var processItem in pair.Value.ProcessImageItems)
                {
                    // Only groups are searched. A section placed directly at top level in
                    // ProcessImageItems is never found.
                    if (!(processItem is DeviceProcessImageGroup))
                    {
                        continue;
                    }

                    var currentDeviceProcessImageGroup = processItem as DeviceProcessImageGroup;
                    var section = GetDeviceProcessImageSection(ioSignalId, ref currentDeviceProcessImageGroup);
                    if (section != null)
                    {
                        masterId = pair.Key;
                        deviceProcessImageGroup = currentDeviceProcessImageGroup;
                        return section;
                    }
                }
            }

            masterId = null;
            deviceProcessImageGroup = null;
            return null;
        }

        /// <summary>
        /// Gets the process image section.
        /// </summary>
        /// <param name="ioSignalId">IO signal id to search.</param>
        /// <param name="deviceProcessImageGroup">Process image section is contained within this group.</param>
        /// <returns>Process image section, which contains a specified io signal id.</returns>
        private ProcessImageSection GetDeviceProcessImageSection(string ioSignalId, ref DeviceProcessImageGroup deviceProcessImageGroup)
        {
            // A group without items holds no match.
            if (deviceProcessImageGroup.ProcessImageItems == null)
            {
                return null;
            }

            foreach (var processItem in deviceProcessImageGroup.ProcessImageItems)
            {
                if (processItem is ProcessImageSection)
                {
                    var section = processItem as ProcessImageSection;
                    if (section.IOSignalInfo.Id == ioSignalId)
                    {
                        return section;
                    }
                }

                // Depth-first search. The ref argument is replaced with the innermost group
                // containing the match, so callers learn the owning group, not the top-level one.
                if (processItem is DeviceProcessImageGroup)
                {
                    var currentDeviceProcessImageGroup = processItem as DeviceProcessImageGroup;
                    var section = GetDeviceProcessImageSection(ioSignalId, ref currentDeviceProcessImageGroup);
                    if (section != null)
                    {
                        deviceProcessImageGroup = currentDeviceProcessImageGroup;
                        return section;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets data model information stored during last model evaluation or default data model information,
        /// if model does not contains information or it is not valid.
        /// </summary>
        protected abstract FdtList<BusMasterInfo> InitializeBusMasterInfo();

        /// <summary>
        /// Gets the user process data description when updating.
        /// </summary>
        /// <param name="operation">The DtmOperation on which to report progress and execute the functionality.</param>
        /// <param name="masterId">The master id.</param>
        /// <param name="cancellationToken">The Cancellation token of the DtmOperation.</param>
        /// <param name="progressCallback">The progressCallback of the ProcessImageInfo-Method.</param>
        protected abstract void GetProcessImageInfo(ManualDtmOperation<ProcessImageInfo> operation, string masterId,  DtmOperationCancellationToken cancellationToken, ProgressCallback progressCallback);

        /// <summary>
        /// Sets the user process data description.
        /// </summary>
        /// <param name="operation">The DtmOperation on which to report progress and execute the functionality.</param>
        /// <param name="masterId">The master id.</param>
        /// <param name="processImageDescription">The process image to set.</param>
        /// <param name="cancellationToken">The Cancellation token of the DtmOperation.</param>
        /// <param name="progressCallback">The progressCallback of the ProcessImageInfo-Method.</param>
        protected abstract void SetProcessImageInfo(ManualDtmOperation operation, string masterId, ProcessImageInfo processImageDescription, DtmOperationCancellationToken cancellationToken, ProgressCallback progressCallback);

        /// <summary>
        /// Initializes the data.
        /// </summary>
        private void Initialize()
        {
            // With no dataset nothing is loaded and both fields stay null. BusMasterInfo then
            // initializes lazily, and ProcessImageInfos creates an empty dictionary.
            if (_deviceModel.DatasetState != DatasetState.NotExisting)
            {
                TryLoadBusMasterInfo();
                TryLoadProcessImageInfos();
            }
        }

        /// <summary>
        /// Tries to load the bus master infos.
        /// </summary>
        protected void TryLoadBusMasterInfo()
        {
            // The existing list instance is reused, so callers holding the list returned by
            // BusMasterInfo see the reloaded content. With no stored data it stays empty rather
            // than null, so the getter will not call InitializeBusMasterInfo.
            if (_busMasterInfos != null)
            {
                _busMasterInfos.Clear();
            }
            else
            {
                _busMasterInfos = new FdtList<BusMasterInfo>();
            }

            byte[] data = PersistHelper.LoadPersistentData(_deviceModel.DtmDataset, BusMasterInfoKey);
            if (data != null)
            {
                // Deserialize 
                using (MemoryStream mStream = new MemoryStream(data, false))
                using (BinaryReader binaryReader = new BinaryReader(mStream))
                {
                    // The count must be read first to match the layout written by
                    // SaveBusMasterInfo.
                    int count = binaryReader.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        var busMasterInfo = DataContractHelper.Deserialize<BusMasterInfo>(binaryReader.ReadString());

                        _busMasterInfos.Add(busMasterInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Tries to load the process image info.
        /// </summary>
        private void TryLoadProcessImageInfos()
        {
            // The old dictionary is emptied before being replaced, so anyone still holding it sees
            // no entries instead of stale ones.
            if (_processImageInfos != null)
            {
                _processImageInfos.Clear();
            }

            _processImageInfos = LoadProcessImageInfos("ProcessImageInfo-{0}");
        }

        /// <summary>
        /// Method which loads process image infos.
        /// </summary>
        /// <param name="format">The format with which to load.</param>
        private IDictionary<string, ProcessImageInfo> LoadProcessImageInfos(string format)
        {
            var processImageInfos = new Dictionary<string, ProcessImageInfo>();

            // This goes through the BusMasterInfo property, so a null list is first filled by
            // InitializeBusMasterInfo and saved. Only masters in that list are loaded. Keys stored
            // for other masters are ignored.
            foreach (var busMasterInfo in BusMasterInfo)
            {
                var key = string.Format(CultureInfo.InvariantCulture, format, busMasterInfo.Id);
                var processImageInfo = PersistHelper.LoadPersistentObject<ProcessImageInfo>(
                    _deviceModel.DtmDataset, key, DeviceModel.SafeKnownTypes);

                if (processImageInfo != null)
                {
                    // Dictionary.Add throws when two bus master infos share an Id. A master with
                    // no stored object gets no entry, so lookups by its id must not assume one
                    // exists.
                    processImageInfos.Add(busMasterInfo.Id, processImageInfo);
                }
            }

            return processImageInfos;
        }

        /// <summary>
        /// TransactionCommittedByAnotherInstance EventHandler.
        /// </summary>
        /// <param name="subsetsChanged">The list of data-subsets that were new, changed or deleted.</param>
        private void OnTransactionCommittedByAnotherInstance(FdtList<DataSubsetInfo> subsetsChanged)
        {
            bool processImageChanged = false;
            bool busMasterInfoChanged = false;

            foreach (var subset in subsetsChanged)
            {
                // Only Document subsets can hold these keys.
                if (subset.Dictionary != SubsetDictionary.Document)
                {
                    continue;
                }

                // Deleted subsets are ignored, so a removal by another instance does not clear
                // local data.
                if (subset.ModificationAction == DataSubsetModificationAction.Modified ||
                    subset.ModificationAction == DataSubsetModificationAction.New)
                {
                    // Substring match, so any document key containing this text triggers a reload.
                    // The bus master key does not contain it because of its hyphen.
                    if (subset.Key.Contains("ProcessImageInfo"))
                    {
                        processImageChanged = true;
                    }

                    if (subset.Key.Contains(BusMasterInfoKey))
                    {
                        busMasterInfoChanged = true;
                    }
                }
            }

            // Bus master infos are reloaded before process image infos because
            // LoadProcessImageInfos builds its keys from the current bus master list. Reversing
            // the order would load process images for the old master set.
            if (busMasterInfoChanged)
            {
                TryLoadBusMasterInfo();
            }

            if (processImageChanged)
            {
                TryLoadProcessImageInfos();
            }
        }
    }
}
