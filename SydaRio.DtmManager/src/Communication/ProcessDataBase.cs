using System;
using System.Collections.Generic;
using System.Globalization;
using Fdt;
using Fdt.Communication;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Dtm.IO;
using Fdt.Frame.Storage;
using SydaRio.DtmManager.FdtIntegration;
using SydaRio.DtmManager.Utils;

namespace SydaRio.DtmManager.Communication
{
    /// <summary>
    /// This is a base class that provides common functionality for all Protocol Fdt API's.  This base class must be overridden per protocol per 
    /// the FDT 2.0 specification.
    /// </summary>
    public abstract class ProcessDataBase : IProcessData
    {
        /// <summary>
        /// Scheduler group under which all asynchronous process-data reads are started.
        /// </summary>
        private const string ProcessDataGroup = "ProcessDataGroup";
        private readonly DeviceModelBase _deviceModel;
        private readonly DtmOperationExecutionType _operationExecutionType;
        /// <summary>
        /// Maps protocol id to its process-data info; it stays null until loaded from the dataset
        /// or built by InitializeProcessDataInfo.
        /// </summary>
        private IDictionary<Guid, ProcessDataInfo> _processDataInfos;
        /// <summary>
        /// Backing delegate for ProcessDataChanged; the explicit add and remove below lock on
        /// _eventLock.
        /// </summary>
        private event ProcessDataChangedEventHandler _processDataChanged;
        // protect thread safety
        private readonly object _eventLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessDataBase"/> class.
        /// </summary>
        /// <param name="deviceModel">The device model.</param>
        /// <param name="operationExecutionType">The DTM operation execution type.</param>
        protected ProcessDataBase(DeviceModelBase deviceModel, DtmOperationExecutionType operationExecutionType)
        {
            this._deviceModel = deviceModel;
            this._operationExecutionType = operationExecutionType;
            // Subscribing here keeps this instance's cache in sync when another instance commits
            // process-data changes to the shared dataset; Release must undo it.
            this._deviceModel.RegisterTransactionCommittedByAnotherInstanceEvent(this.OnTransactionCommittedByAnotherInstance);
            // This runs from the base constructor, so a derived override called later must not
            // depend on derived fields set in the derived constructor.
            this.Initialize();
        }

        /// <summary>
        /// Initializes the process data infos use to manage the process data of protocol level.
        /// </summary>
        /// <returns>The initialized process data info dictionary.</returns>
        protected abstract Dictionary<Guid, ProcessDataInfo> InitializeProcessDataInfo();

        /// <summary>
        /// Gets the DeviceModel.
        /// </summary>
        protected DeviceModelBase DeviceModel
        {
            get { return this._deviceModel; }
        }

        #region IProcessData Members

        /// <summary>
        /// Sets the process data information.
        /// </summary>
        /// <param name="protocolId">The protocol identifier.</param>
        /// <param name="processDataInfo">The process data information.</param>
        /// <exception cref="System.ArgumentNullException">Throws when processDataInfo is null.</exception>
        public void SetProcessDataInfo(Guid protocolId, ProcessDataInfo processDataInfo)
        {
            if (processDataInfo == null)
            {
                throw new ArgumentNullException("processDataInfo");
            }

            // Ensures the dictionary exists; an empty one is also rebuilt and saved from
            // InitializeProcessDataInfo before the new entry is added.
            this.CheckProcessDataInfos();

            if (!this._processDataInfos.ContainsKey(protocolId))
            {
                this._processDataInfos.Add(protocolId, processDataInfo);
            }
            else
            {
                this._processDataInfos[protocolId] = processDataInfo;
            }

            // Only the one protocol's entry is persisted, in its own dataset transaction; no
            // ProcessDataChanged event is raised here.
            this.SaveProcessDataInfo(protocolId, processDataInfo, OpenTransaction.Yes);
        }

        /// <summary>
        /// Returns the information required to access process data of a protocol.
        /// </summary>
        /// <remarks>
        /// If the data source is a device, a communication transaction for the particular PDOut is initiated.
        /// For POIs, a computation transaction is initiated. For PMs, the last known PM result is returned in
        /// the call that would normally invoke a communication transaction. When the GetProcessData method is
        /// called on process data variables or on the children of the process data inputs and outputs, an
        /// InvalidReferenceException shall be thrown. When instead of a communication data source, a file is
        /// configured, the data is read from the file and converted according to the ProcessDataVariable. A
        /// abort CommunicationTransactionException shall only be thrown if the communication transaction itself
        /// could not be accomplished (e.g. by internal error, no communication protocol selected).
        /// </remarks>
        /// <param name="protocolId">The protocol identifier.</param>
        /// <returns>The process data info.</returns>
        /// <exception cref="System.ArgumentException">Throws when the ProcessDataInfo of specified protocol identifier has not set yet</exception>
        public ProcessDataInfo GetProcessDataInfo(Guid protocolId)
        {
            var result = this.TryGetProcessDataInfo(protocolId);
            // A missing protocol and an entry stored as null both give this same exception.
            if (result == null)
            {
                throw new ArgumentException("The processDataInfo of the protocolId hasn't been set yet", "protocolId");
            }

            return result;
        }

        /// <summary>
        /// Tries the get ProcessDataInfo.
        /// </summary>
        /// <param name="protocolId">The protocol identifier.</param>
        /// <returns>The process data info.</returns>
        public ProcessDataInfo TryGetProcessDataInfo(Guid protocolId)
        {
            this.CheckProcessDataInfos();

            // Returns null for an unknown protocol instead of throwing, unlike GetProcessDataInfo.
            return !this._processDataInfos.ContainsKey(protocolId) ? null : this._processDataInfos[protocolId];
        }

        /// <summary>
        /// Sets the IOSignalInfo.
        /// </summary>
        /// <param name="protocolId">The protocol identifier.</param>
        /// <param name="ioSignalInfo">The IOSignalInfo.</param>
        /// <exception cref="System.ArgumentNullException">Throws when the ioSignalInfo is null.</exception>
        /// <exception cref="System.ArgumentException">Throws when the ProcessDataInfo of specified protocol identifier has not set yet.</exception>
        public void SetIOSignalInfo(Guid protocolId, IOSignalInfo ioSignalInfo)
        {
            if (ioSignalInfo == null)
            {
                throw new ArgumentNullException("ioSignalInfo");
            }

            this.CheckProcessDataInfos();

            if (!this._processDataInfos.ContainsKey(protocolId))
            {
                throw new ArgumentException("The processDataInfo of the protocolId hasn't been set yet", "protocolId");
            }

            var processDataInfo = this._processDataInfos[protocolId];
            // Looks through nested groups; when the id is missing, the signal is added at the top
            // level of the protocol's items, not inside a group.
            var info = this.SearchForIOSignalInfo(processDataInfo.ProcessDataItems, ioSignalInfo.Id);
            if (info == null)
            {
                processDataInfo.ProcessDataItems.Add(ioSignalInfo);
            }
            else 
            {
                // An existing signal is updated in place by copying every property, so references
                // other code holds to it see the new values.
                this.CopyIOSingnalInfo(info, ioSignalInfo);
            }
            // Saved before the event so that handlers reading the dataset see the updated state.
            this.SaveProcessDataInfo(protocolId, processDataInfo, OpenTransaction.Yes);
            this.InvokeProcessDataChanged(protocolId, new FdtList<IdReference>(new IdReference(ioSignalInfo.Id)));
        }

        /// <summary>
        /// Gets the IOSignalInfo.
        /// </summary>
        /// <param name="protocolId">The protocol identifier.</param>
        /// <param name="ioSignalInfoId">The IOSignalInfo identifier.</param>
        /// <returns>The IOSignalInfo.</returns>
        /// <exception cref="System.ArgumentException">Throws when the ProcessDataInfo of specified protocol identifier has not set yet</exception>
        public IOSignalInfo GetIOSignalInfo(Guid protocolId, string ioSignalInfoId)
        {
            var result = this.TryGetIOSignalInfo(protocolId, ioSignalInfoId);
            if (result == null)
            {
                // The same message is used whether the protocol or the signal id is missing,
                // although either one may be the cause.
                throw new ArgumentException("The processDataInfo of the protocolId hasn't been set yet", "protocolId");
            }

            return result;
        }

        /// <summary>
        /// Tries the get IOSignalInfo.
        /// </summary>
        /// <param name="protocolId">The protocol identifier.</param>
        /// <param name="ioSignalInfoId">The IOSignalInfo identifier.</param>
        /// <returns>The IOSignalInfo.</returns>
        public IOSignalInfo TryGetIOSignalInfo(Guid protocolId, string ioSignalInfoId)
        {
            this.CheckProcessDataInfos();

            if (!this._processDataInfos.ContainsKey(protocolId))
            {
                return null;
            }

            var processDataInfo = this._processDataInfos[protocolId];

            return this.SearchForIOSignalInfo(processDataInfo.ProcessDataItems, ioSignalInfoId);
        }

        /// <summary>
        /// Asynchronously start to obtain the <see cref="Fdt.Dtm.IO.ProcessDataInfo"></see> of the parameter <paramref name="protocolId"></paramref>.
        /// </summary>
        /// <param name="protocolId">The protocol identifier.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="asyncState">State of the async.</param>
        /// <returns>Returns an <see cref="System.IAsyncResult"></see> .</returns>
        public IAsyncResult BeginGetProcessData(Guid protocolId, AsyncCallback callback, object asyncState)
        {
            // The protocol id is captured by the lambda; the lookup runs later when the scheduler
            // executes the operation.
            var operation = new ManualDtmOperation<Fdt.Dtm.IO.ProcessDataInfo>("ObtainProcessDataInfo", manualOperation => this.ObtainProcessDataInfo(manualOperation, protocolId), callback, asyncState);
            this._deviceModel.DtmComponent.DtmOperation.Start(ProcessDataGroup, operation, this._operationExecutionType);

            return operation;
        }

        /// <summary>
        /// Waits for the pending asynchronous <see cref="Fdt.Dtm.IO.ProcessDataInfo"></see> obtained operation to complete and returns the 
        /// <see cref="Fdt.Dtm.IO.ProcessDataInfo"></see> of a protocol.
        /// </summary>
        /// <param name="asyncResult">Represents an asynchronous operation started with <see cref="ProcessDataBase.BeginGetProcessData"></see>.</param>
        /// <returns>
        /// Returns the <see cref="Fdt.Dtm.IO.ProcessDataInfo"></see> of a protocol.
        /// </returns>
        public ProcessDataInfo EndGetProcessData(IAsyncResult asyncResult)
        {
            // Completes with null when the protocol has no entry; it does not throw for an unknown
            // protocol.
            var processDataInfo = DtmOperation<ProcessDataInfo>.End(asyncResult);
            return processDataInfo;
        }

        /// <summary>
        /// Sets the frame application tag and the lock state of an IOSignalInfo.
        /// </summary>
        /// <param name="protocolId">The protocol identifier.</param>
        /// <param name="id">The IOSignalInfo identifier.</param>
        /// <param name="frameApplicationTag">The frame application tag.</param>
        /// <param name="isLocked">A value indicating whether the IOSignalInfo is locked.</param>
        public void SetIOSignalInfo(Guid protocolId, string id, string frameApplicationTag, bool isLocked)
        {
            // Unlike CheckProcessDataInfos, an empty dictionary that is not null is kept and not
            // rebuilt here.
            if (this._processDataInfos == null)
            {
                this._processDataInfos = this.InitializeProcessDataInfo();
                this.SaveProcessDataInfos();
            }

            // An unknown protocol or signal id is silently ignored: nothing is saved and no event
            // is raised.
            if (this._processDataInfos.ContainsKey(protocolId))
            {
                var processDataInfo = this._processDataInfos[protocolId];
                var info = this.GetIOSignalInfo(processDataInfo.ProcessDataItems, id);
                if (info != null)
                {
                    info.FrameApplicationTag = frameApplicationTag;
                    info.IsLocked = isLocked;
                    this.SaveProcessDataInfo(protocolId, processDataInfo, OpenTransaction.Yes);
                    this.InvokeProcessDataChanged(protocolId, new FdtList<IdReference>(new IdReference(id)));
                }
            }
        }

        /// <summary>
        /// This method to call when your application is one of Multiple GUI application Instances, and need to release the instance.
        /// </summary>
        public void Release()
        {
            // Must be called before dropping the instance, otherwise the device model keeps it
            // alive through the event subscription.
            this._deviceModel.UnRegisterTransactionCommittedByAnotherInstanceEvent(this.OnTransactionCommittedByAnotherInstance);
        }

        /// <summary>
        /// Occurs when the capabilities of the process data communication changed. It's also raised, after a GetProcessDataInfo call, if the capabilities changed.
        /// </summary>
        /// <remarks>
        /// Guid parameter sent in, which is the Guid of the protocol whose ProcessDataCommunication capabilities changed
        /// </remarks>
        /// <example>
        /// Adding an event handler:
        /// ProcessDataChanged += new Fdt.Dtm.IO.ProcessDataChangedEventHandler(FdtProcessDataClassName_ProcessDataChanged);
        /// 
        /// And using a Callback.
        /// 
        /// void FdtProcessDataClassName_ProcessDataChanged(string dtmSystemTag, System.Guid protocolId, Fdt.FdtList<Fdt.IdReference> changedIOSignalInfos)
        /// {
        ///     // Handle ProcessData Changed
        /// }
        /// </example>
        public event ProcessDataChangedEventHandler ProcessDataChanged
        {
            add
            {
                lock (this._eventLock)
                {
                    this._processDataChanged += value;
                }
            }

            remove
            {
                lock (this._eventLock)
                {
                    this._processDataChanged -= value;
                }
            }
        }

        /// <summary>
        /// Invokes the process data changed.
        /// </summary>
        /// <param name="protocolId">The protocol id.</param>
        /// <param name="changedIOSignalInfos">The changed IOSignalInfos.</param>
        protected void InvokeProcessDataChanged(Guid protocolId, FdtList<IdReference> changedIOSignalInfos)
        {
            // A local copy keeps the handler from becoming null between the check and the call if
            // it is removed concurrently.
            var handler = this._processDataChanged;
            if (handler != null)
            {
                handler(this._deviceModel.DtmComponent.RuntimeInformation.DtmSystemTag, protocolId, changedIOSignalInfos);
            }
        }

        #endregion

        /// <summary>
        /// Saves the process data info.
        /// </summary>
        /// <param name="protocolId">The protocol id.</param>
        /// <param name="processDataInfo">The process data info.</param>
        /// <param name="openTransaction">A value indicating whether need to open transaction.</param>
        protected void SaveProcessDataInfo(Guid protocolId, ProcessDataInfo processDataInfo, OpenTransaction openTransaction)
        {
            // The key form "ProcessDataInfo-" plus the GUID in D format must match the pattern
            // used by TryLoadProcessDataInfos and the substring checked in
            // OnTransactionCommittedByAnotherInstance.
            var key = string.Format(CultureInfo.InvariantCulture, "ProcessDataInfo-{0}", protocolId.ToString("D"));

            PersistHelper.SavePersistentObject(this._deviceModel.DtmDataset, key, processDataInfo, openTransaction);
        }

        private void CheckProcessDataInfos()
        {
            // Both null and empty count as not initialised, so an emptied cache is rebuilt from
            // the protocol defaults and written back.
            if (this._processDataInfos == null || this._processDataInfos.Count == 0)
            {
                this._processDataInfos = this.InitializeProcessDataInfo();
                this.SaveProcessDataInfos();
            }
        }

        private void Initialize()
        {
            // A new dataset has nothing stored yet; the dictionary is then built lazily on first
            // access.
            if (this._deviceModel.DatasetState != DatasetState.New)
            {
                this.TryLoadProcessDataInfos();
            }
        }

        private void TryLoadProcessDataInfos()
        {
            if (this._processDataInfos != null)
            {
                // Clearing keeps the same dictionary instance; if nothing loads, it stays empty
                // and the next CheckProcessDataInfos rebuilds the defaults.
                this._processDataInfos.Clear();
            }

            foreach (var processDataInfo in PersistHelper.LoadPersistentObjects<ProcessDataInfo>(this._deviceModel, "ProcessDataInfo-{0}"))
            {
                if (this._processDataInfos == null)
                {
                    this._processDataInfos = new Dictionary<Guid, ProcessDataInfo>();
                }

                // Add throws on a duplicate key, so the loader must yield each protocol only once.
                this._processDataInfos.Add(processDataInfo.Key, processDataInfo.Value);
            }
        }

        private void SaveProcessDataInfos()
        {
            if (this._processDataInfos == null)
            {
                return;
            }

           // Each save is made with OpenTransaction.No because the enclosing scope provides one
           // transaction for all protocols.
           Action trans = () =>
           {
               foreach (var processDataInfo in this._processDataInfos)
               {
                   this.SaveProcessDataInfo(processDataInfo.Key, processDataInfo.Value, OpenTransaction.No);
               }
           };
           PersistHelper.DatasetTransactionScope(this._deviceModel.DtmDataset, trans);
        }

        /// <summary>
        /// Depth-first search; the first match wins when an id appears more than once across nested
        /// groups.
        /// </summary>
        private IOSignalInfo GetIOSignalInfo(IEnumerable<ProcessDataItem> processDataItems, string id)
        {
            foreach (var processDataItem in processDataItems)
            {
                if (processDataItem is IOSignalInfo)
                {
                    var ioSignalInfo = processDataItem as IOSignalInfo;
                    if (ioSignalInfo.Id != id)
                    {
                        continue;
                    }

                    return ioSignalInfo;
                }

                if (processDataItem is ProcessDataGroup)
                {
                    var processDataGroup = processDataItem as ProcessDataGroup;
                    var foundIOSignalInfo = this.GetIOSignalInfo(processDataGroup.ProcessDataItems, id);
                    if (foundIOSignalInfo != null)
                    {
                        return foundIOSignalInfo;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Runs on the scheduler; it initialises the dictionary only when it is null, not when it
        /// is empty.
        /// </summary>
        private void ObtainProcessDataInfo(ManualDtmOperation<ProcessDataInfo> operation, Guid protocolId)
        {
            if (this._processDataInfos == null)
            {
                this._processDataInfos = this.InitializeProcessDataInfo();
                this.SaveProcessDataInfos();
            }

            ProcessDataInfo processDataInfo = null;
            if (this._processDataInfos.ContainsKey(protocolId))
            {
                processDataInfo = this._processDataInfos[protocolId];
            }
            
            operation.SetResult(processDataInfo);
        }

        private void OnTransactionCommittedByAnotherInstance(FdtList<DataSubsetInfo> subsetsChanged)
        {
            var updated = false;
            foreach (var subsetInfo in subsetsChanged)
            {
                // Reloads only when a device-dictionary subset holding process data was created or
                // updated; deletions do not trigger a reload.
                if (subsetInfo.Dictionary == SubsetDictionary.Device)
                {
                    if (subsetInfo.ModificationAction == DataSubsetModificationAction.Created || subsetInfo.ModificationAction == DataSubsetModificationAction.Updated)
                    {
                        if (subsetInfo.Key.Contains("ProcessDataInfo"))
                        {
                            updated = true;
                            break;
                        }
                    }
                }
            }

            if (updated)
            {
                // A full reload replaces every protocol's data, including values not yet saved in
                // this instance.
                this.TryLoadProcessDataInfos();
            }
        }

        /// <summary>
        /// Searches for IOSignalInfo.
        /// </summary>
        /// <param name="processDataItems">The process data items that to be search.</param>
        /// <param name="id">The id of that want to search.</param>
        /// <returns>
        /// The IOSignalInfo object.
        /// </returns>
        private IOSignalInfo SearchForIOSignalInfo(FdtList<ProcessDataItem> processDataItems, string id)
        {
            foreach (var processDataItem in processDataItems)
            {
                if (processDataItem is IOSignalInfo)
                {
                    var ioSignalInfo = processDataItem as IOSignalInfo;

                    if (ioSignalInfo.Id != id)
                    {
                        continue;
                    }

                    return ioSignalInfo;
                }

                if (processDataItem is ProcessDataGroup)
                {
                    var processDataGroup = processDataItem as ProcessDataGroup;
                    var foundIOSignalInfo = this.SearchForIOSignalInfo(processDataGroup.ProcessDataItems, id);
                    if (foundIOSignalInfo != null)
                    {
                        return foundIOSignalInfo;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Copies every public property through reflection, so all of them, including Id, must have
        /// public setters or SetValue throws.
        /// </summary>
        private void CopyIOSingnalInfo(IOSignalInfo targeIoSignalInfo, IOSignalInfo sourceIoSignalInfo)
        {
            var type = typeof(IOSignalInfo);
            var targetProperties = type.GetProperties();
            foreach (var targetProperty in targetProperties)
            {
                var value = type.GetProperty(targetProperty.Name).GetValue(sourceIoSignalInfo, null);
                targetProperty.SetValue(targeIoSignalInfo, value, null);
            }
        }
    }
}
