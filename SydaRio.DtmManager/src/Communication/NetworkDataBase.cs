/*
 * Holds a device's network settings per protocol id: the active protocols, address infos and
 * network data infos, each kept in memory and persisted in the device dataset under keys such as
 * "AddressInfo-{guid}". On construction the stored values are loaded unless the dataset is new. A
 * collection that is still null is filled on first use from the abstract Initialize methods and
 * saved at once. Setters store the data, persist it in an opened transaction and raise change
 * events that list the affected ids as invariant-culture strings. When another instance commits
 * changes, the affected collections are reloaded, and Release must be called to drop that
 * subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fdt;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Dtm.Network;
using Fdt.Frame.Storage;
using SydaRio.DtmManager.FdtIntegration;
using SydaRio.DtmManager.Utils;
using System.Globalization;

namespace SydaRio.DtmManager.Communication
{
    public abstract class NetworkDataBase : INetworkData
    {
        private readonly DeviceModelBase _deviceModel;
        /// <summary>
        /// Null means nothing has been loaded or initialized yet, which makes the next Get or Set
        /// call InitializeAddressInfo. An empty dictionary left by a reload does not trigger that.
        /// </summary>
        private IDictionary<Guid, AddressInfo> _addressInfos;
        private FdtList<BusCategory> _activeprotocols;
        private IDictionary<Guid, NetworkDataInfo> _networkDataInfos;
        /// <summary>
        /// A single lock guards subscribing and unsubscribing for both events; raising them reads
        /// the delegate without taking the lock.
        /// </summary>
        private readonly object _eventLock = new object();

        protected NetworkDataBase(DeviceModelBase deviceModel)
        {
            _deviceModel = deviceModel;
            // The handler is registered before Initialize loads data, and Release removes it
            // again.
            _deviceModel.RegisterTransactionCommittedByAnotherInstanceEvent(OnTransactionCommittedByAnotherInstance);
            Initialize();
        }

        private event AddressInfoChangedEventHandler _addressInfoChanged;

        private event NetworkDataInfoChangedEventHandler _networkDataInfoChanged;

        public event AddressInfoChangedEventHandler AddressInfoChanged
        {
            add
            {
                lock (_eventLock)
                    _addressInfoChanged += value;
            }
            remove
            {
                lock (_eventLock)
                    _addressInfoChanged -= value;
            }
        }

        public event NetworkDataInfoChangedEventHandler NetworkDataInfoChanged
        {
            add
            {
                lock (_eventLock)
                    _networkDataInfoChanged += value;
            }
            remove
            {
                lock (_eventLock)
                    _networkDataInfoChanged -= value;
            }
        }

        protected DeviceModelBase DeviceModel
        {
            get
            {
                return _deviceModel;
            }
        }

        public FdtList<BusCategory> ActiveProtocols
        {
            get { return _activeprotocols; }
            set
            {
                var oldActiveProtocols = _activeprotocols;
                _activeprotocols = value;
                // The old list is passed on so that its stored keys can be removed before the new
                // entries are written.
                SaveActiveProtocols(_activeprotocols, oldActiveProtocols);
            }
        }

        public AddressInfo GetAddressInfo(Guid protocolId)
        {
            if (_addressInfos == null)
            {
                _addressInfos = InitializeAddressInfo();
                SaveAddressInfos();
            }
            // A clone is returned so callers cannot change the cached entry without going through
            // SetAddressInfo. An unknown protocol id gives null.
            return _addressInfos.ContainsKey(protocolId) ? _addressInfos[protocolId].Clone() : null;
        }

        public void SetAddressInfo(AddressInfo deviceAddresses)
        {
            if (deviceAddresses == null)
                throw new ArgumentNullException("deviceAddresses");

            if (_addressInfos == null)
            {
                _addressInfos = InitializeAddressInfo();
                SaveAddressInfos();
            }

            // The cache keeps its own clone, so later changes to the caller's object do not reach
            // it.
            var cloned = deviceAddresses.Clone();
            if (_addressInfos.ContainsKey(deviceAddresses.ProtocolId))
                _addressInfos[deviceAddresses.ProtocolId] = cloned;
            else
                _addressInfos.Add(deviceAddresses.ProtocolId, cloned);

            var changedIdReferences = new FdtList<IdReference>();
            // The event reports every device address in the given info, not only the ones that
            // differ from the previous value.
            changedIdReferences.AddRange(deviceAddresses.DeviceAddresses.Select(deviceAddress => new IdReference(Convert.ToString(deviceAddress.Id, CultureInfo.InvariantCulture))));
            SaveAddressInfo(deviceAddresses, OpenTransaction.Yes);

            InvokeAddressInfoChanged(deviceAddresses.ProtocolId, changedIdReferences);
        }

        public NetworkDataInfo GetNetworkDataInfo(Guid protocolId)
        {
            if (_networkDataInfos == null)
            {
                _networkDataInfos = InitializeNetworkDataInfo();
                SaveNetworkDataInfos();
            }
            return _networkDataInfos.ContainsKey(protocolId) ? _networkDataInfos[protocolId].Clone() : null;
        }

        public void SetNetworkData(NetworkData networkData)
        {
            if (networkData == null)
                throw new ArgumentNullException("networkData");

            if (_networkDataInfos == null)
            {
                _networkDataInfos = InitializeNetworkDataInfo();
                SaveNetworkDataInfos();
            }

            // The subclass maps the item to its protocol. If no info exists for that protocol, the
            // call does nothing: no entry is added, nothing is saved and no event is raised.
            var protocolId = GetNetworkDataProtocolId(networkData);
            if (_networkDataInfos.ContainsKey(protocolId))
            {
                var oldNetworkDataInfos = _networkDataInfos[protocolId];

                var networkDataOrNull = networkData.Clone() as NetworkData;
                // SetNetWorkData replaces the matching item inside the cached info's item list in
                // place. A clone that is not a NetworkData, or a missing or non-writable target,
                // leaves hasChanged false.
                var hasChanged = networkDataOrNull != null && SetNetWorkData(oldNetworkDataInfos.NetworkDataItems, networkDataOrNull);

                if (hasChanged)
                {
                    // The cached info object now holds the new item, so saving it persists the
                    // change.
                    SaveNetworkDataInfo(oldNetworkDataInfos, OpenTransaction.Yes);
                    var changedIdReferences = new FdtList<IdReference> { new IdReference(Convert.ToString(networkData.Id, CultureInfo.InvariantCulture)) };
                    InvokeNetworkDataInfoChanged(oldNetworkDataInfos.ProtocolId, changedIdReferences);
                }
            }
        }

        public void Release()
        {
			_deviceModel.UnRegisterTransactionCommittedByAnotherInstanceEvent(OnTransactionCommittedByAnotherInstance);
        }

        protected abstract Dictionary<Guid, AddressInfo> InitializeAddressInfo();

        protected abstract Dictionary<Guid, NetworkDataInfo> InitializeNetworkDataInfo();
        
        protected abstract Guid GetNetworkDataProtocolId(NetworkData networkData);

        protected void SetNetworkDataInfo(Guid protocolId, NetworkDataInfo networkDataInfo)
        {
            if (networkDataInfo == null)
                throw new ArgumentNullException("networkDataInfo");
            // Empty items are rejected, which guarantees that the id collections below have
            // something to walk.
            if (networkDataInfo.NetworkDataItems == null || networkDataInfo.NetworkDataItems.Count == 0)
                throw new ArgumentException("The NetworkDataItems property of argument 'networkDataInfo' can't be null or empty.", "networkDataInfo");

            if (_networkDataInfos == null)
            {
                _networkDataInfos = InitializeNetworkDataInfo();
                SaveNetworkDataInfos();
            }

            FdtList<IdReference> changedIdReferences;
            if (_networkDataInfos.ContainsKey(protocolId))
            {
                var oldNetworkDataInfo = _networkDataInfos[protocolId];
                _networkDataInfos[protocolId] = networkDataInfo;

                var newChangedIds = CollectNetworkDataId(networkDataInfo.NetworkDataItems);
                var oldChangedIds = CollectNetworkDataId(oldNetworkDataInfo.NetworkDataItems);
                // The event covers the ids both before and after the change, with duplicates
                // removed, so listeners also hear about items that were removed.
                changedIdReferences = Merge(newChangedIds, oldChangedIds);

            }
            else
            {
                _networkDataInfos.Add(protocolId, networkDataInfo);
                changedIdReferences = CollectNetworkDataId(networkDataInfo.NetworkDataItems);
            }

            SaveNetworkDataInfo(networkDataInfo, OpenTransaction.Yes);
            // The count can still be 0 if the items are only groups with no NetworkData inside
            // them; then nothing is announced. The event uses the ProtocolId of the info object,
            // not the protocolId argument.
            if (changedIdReferences.Count > 0)
                InvokeNetworkDataInfoChanged(networkDataInfo.ProtocolId, changedIdReferences);
        }

        protected void InvokeAddressInfoChanged(Guid protocolId, FdtList<IdReference> changedDeviceAddresses)
        {
            // The delegate is copied to a local first, so a handler removed on another thread
            // between the null check and the call does not cause a null invocation.
            var handler = _addressInfoChanged;
            if (handler != null)
                handler(_deviceModel.DtmSystemTag, protocolId, changedDeviceAddresses);
        }

        protected void InvokeNetworkDataInfoChanged(Guid protocolId, FdtList<IdReference> changedNetworkDataItems)
        {
            var handler = _networkDataInfoChanged;
            if (handler != null)
                handler(_deviceModel.DtmSystemTag, protocolId, changedNetworkDataItems);
        }

        protected void SaveAddressInfo(AddressInfo addressInfo, OpenTransaction openTransaction)
        {
            // The "D" format gives the hyphenated 36-character GUID text, so each protocol has
            // exactly one key and saving again overwrites it.
            var key = string.Format(CultureInfo.InvariantCulture, "AddressInfo-{0}", addressInfo.ProtocolId.ToString("D"));
            PersistHelper.SavePersistentObject(_deviceModel.DtmDataset, key, addressInfo, openTransaction);
        }

        protected void SaveNetworkDataInfo(NetworkDataInfo networkDataInfo, OpenTransaction openTransaction)
        {
            var key = string.Format(CultureInfo.InvariantCulture, "NetworkDataInfo-{0}", networkDataInfo.ProtocolId.ToString("D"));
            PersistHelper.SavePersistentObject(_deviceModel.DtmDataset, key, networkDataInfo, openTransaction);
        }

        protected void SaveActiveProtocols(IEnumerable<BusCategory> newActiveProtocols, IEnumerable<BusCategory> oldActiveProtocols)
        {
            // Old keys are removed before the new ones are written, so a protocol in both lists
            // ends up stored. Both steps run in one dataset transaction, which is why the inner
            // saves pass OpenTransaction.No.
            Action storageTransaction = () =>
            {
                if (oldActiveProtocols != null)
                {
                    foreach (var activeProtocol in oldActiveProtocols)
                    {
                        var key = string.Format(CultureInfo.InvariantCulture, "ActiveProtocol-{0}", activeProtocol.ProtocolId.ToString("D"));
                        _deviceModel.DtmDataset.InstanceData.Remove(key);
                    }
                }
                if (newActiveProtocols != null)
                {
                    foreach (var activeProtocol in newActiveProtocols)
                    {
                        var key = string.Format(CultureInfo.InvariantCulture, "ActiveProtocol-{0}", activeProtocol.ProtocolId.ToString("D"));
                        PersistHelper.SavePersistentObject(_deviceModel.DtmDataset, key, activeProtocol, OpenTransaction.No);
                    }
                }
                
            };
            PersistHelper.DatasetTransactionScope(_deviceModel.DtmDataset, storageTransaction);
        }

        private void SaveAddressInfos()
        {
            if (_addressInfos == null)
                return;
            // All entries are written within a single dataset transaction, so each save inside it
            // uses OpenTransaction.No.
            Action storageTransaction = () =>
            {
                foreach (var addressInfo in _addressInfos)
                    SaveAddressInfo(addressInfo.Value, OpenTransaction.No);
            };
            PersistHelper.DatasetTransactionScope(_deviceModel.DtmDataset, storageTransaction);
        }

        private void SaveNetworkDataInfos()
        {
            if (_networkDataInfos == null)
                return;
            Action storageTransaction = () =>
            {
                foreach (var networkDataInfo in _networkDataInfos)
                    SaveNetworkDataInfo(networkDataInfo.Value, OpenTransaction.No);
            };
            PersistHelper.DatasetTransactionScope(_deviceModel.DtmDataset, storageTransaction);
        }

        private void Initialize()
        {
            // A new dataset has nothing stored yet, so the fields stay null and are filled lazily
            // on first access.
            if (_deviceModel.DatasetState != DatasetState.New)
            {
                TryLoadActiveProtocols();
                TryLoadAddressInfos();
                TryLoadNetworkDataInfos();
            }
        }

        private void TryLoadActiveProtocols()
        {
            // The existing list is cleared rather than replaced, so references held by callers see
            // the reload. If nothing is stored and the field was null, it stays null.
            if (_activeprotocols != null)
                _activeprotocols.Clear();
            foreach (var activeProtocol in PersistHelper.LoadPersistentObjects<BusCategory>(_deviceModel, "ActiveProtocol-{0}"))
            {
                if (_activeprotocols == null)
                    _activeprotocols = new FdtList<BusCategory>();
                _activeprotocols.Add(activeProtocol.Value);
            }
        }

        private void TryLoadAddressInfos()
        {
            if (_addressInfos != null)
                _addressInfos.Clear();
            foreach (var addressInfo in PersistHelper.LoadPersistentObjects<AddressInfo>(_deviceModel, "AddressInfo-{0}"))
            {
                if (_addressInfos == null)
                    _addressInfos = new Dictionary<Guid, AddressInfo>();
                // The dictionary key comes from the stored entry, read back with the same pattern
                // that SaveAddressInfo writes.
                _addressInfos.Add(addressInfo.Key, addressInfo.Value);
            }
        }

        private void TryLoadNetworkDataInfos()
        {
            if (_networkDataInfos != null)
                _networkDataInfos.Clear();
            foreach (var networkDataInfo in PersistHelper.LoadPersistentObjects<NetworkDataInfo>(_deviceModel, "NetworkDataInfo-{0}"))
            {
                if (_networkDataInfos == null)
                    _networkDataInfos = new Dictionary<Guid, NetworkDataInfo>();
                _networkDataInfos.Add(networkDataInfo.Key, networkDataInfo.Value);
            }
        }

        private bool SetNetWorkData(FdtList<NetworkDataItem> networkDataItems, NetworkData changedNetworkData)
        {
            // The direct children are checked first. A match that is not writable ends this scan
            // without a change, but nested groups below are still searched.
            for (var i = 0; i < networkDataItems.Count; i++)
            {
                var networkDataOut = networkDataItems[i] as NetworkData;
                if (networkDataOut != null && networkDataOut.Id == changedNetworkData.Id)
                {
                    if (!networkDataOut.IsWritable)
                        break;
                    networkDataItems[i] = changedNetworkData;
                    return true;
                }
            }
            // Groups are searched depth-first, and the first successful replacement at any depth
            // stops the search.
            foreach (var networkDataGroup in networkDataItems.OfType<NetworkDataGroup>())
            {
                if (SetNetWorkData(networkDataGroup.NetworkDataItems, changedNetworkData))
                    return true;
            }
            return false;
        }

        private void OnTransactionCommittedByAnotherInstance(FdtList<DataSubsetInfo> subsetsChanged)
        {
            var activeProtocolIsLoaded = false;
            var addressInfoIsLoaded = false;
            var networkDataInfoIsLoaded = false;
            foreach (var dataSubsetInfo in subsetsChanged)
            {
                // Only added or updated instance data triggers a reload; removed entries and other
                // dictionaries are ignored. The keys are matched by substring.
                if (dataSubsetInfo.Dictionary == SubsetDictionary.InstanceData)
                {
                    if (dataSubsetInfo.ModificationAction == DataSubsetModificationAction.Added
                        || dataSubsetInfo.ModificationAction == DataSubsetModificationAction.Updated)
                    {
                        if (dataSubsetInfo.Key.Contains("ActiveProtocol"))
                            activeProtocolIsLoaded = true;
                        if (dataSubsetInfo.Key.Contains("AddressInfo"))
                            addressInfoIsLoaded = true;
                        if (dataSubsetInfo.Key.Contains("NetworkDataInfo"))
                            networkDataInfoIsLoaded = true;
                    }
                }
            }
            // The flags collapse many changed keys into at most one reload per collection per
            // notification.
            if (activeProtocolIsLoaded)
                TryLoadActiveProtocols();
            if (addressInfoIsLoaded)
                TryLoadAddressInfos();
            if (networkDataInfoIsLoaded)
                TryLoadNetworkDataInfos();
        }

        /// <summary>
        /// Ids are collected depth-first in item order. A group adds the ids of its nested items
        /// but no entry of its own.
        /// </summary>
        private static FdtList<IdReference> CollectNetworkDataId(IEnumerable<NetworkDataItem> networkDataItems)
        {
            var changedIdReferences = new FdtList<IdReference>();
            foreach (var networkDataItem in networkDataItems)
            {
                if (networkDataItem is NetworkData)
                {
                    var networkData = (NetworkData)networkDataItem;
                    changedIdReferences.Add(new IdReference(networkData.Id.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                }
                if (networkDataItem is NetworkDataGroup)
                {
                    var networkDataGroup = (NetworkDataGroup)networkDataItem;
                    changedIdReferences.AddRange(CollectNetworkDataId(networkDataGroup.NetworkDataItems));
                }
            }
            return changedIdReferences;
        }

        /// <summary>
        /// Keeps the first list's order and appends the ids from the second list that are not
        /// already present, compared case-insensitively. For example, {"1","2"} merged with
        /// {"2","3"} gives {"1","2","3"}.
        /// </summary>
        private static FdtList<IdReference> Merge(FdtList<IdReference> idReferenceListOne, FdtList<IdReference> idReferenceListTwo)
        {
            var mergedIdReferences = new FdtList<IdReference>();
            mergedIdReferences.AddRange(idReferenceListOne);
            foreach (var idReference in idReferenceListTwo)
            {
                if(!mergedIdReferences.Any(item => item.Id.Equals(idReference.Id, StringComparison.OrdinalIgnoreCase)))
                    mergedIdReferences.Add(idReference);
            }
            return mergedIdReferences;
        }
    }
}
