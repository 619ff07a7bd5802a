// Stands in for the FDT 2 interfaces and common components (not the real component): namespace
// Fdt.Frame.Storage, the DTM's dataset, and Dataset, a working in-memory dataset that a frame and tests can
// hand to a DTM.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace Fdt.Frame.Storage
{
    /// <summary>How the frame hands a dataset to a DTM: a new one (Create, also called New) or a stored one.</summary>
    public enum DatasetState { Create, New = Create, Active, Invalid, NotExisting, Undefined }

    /// <summary>
    /// The dictionary a changed data subset belongs to. The DTM keeps all its subsets in the instance data;
    /// Private, Document, Device and DeviceSubsets are other names for it.
    /// </summary>
    public enum SubsetDictionary
    {
        InstanceData,
        Private = InstanceData,
        Document = InstanceData,
        Device = InstanceData,
        DeviceSubsets = InstanceData,
        BulkData,
    }

    /// <summary>How a committed transaction changed a data subset (several names stand for added and for updated).</summary>
    public enum DataSubsetModificationAction
    {
        Added,
        Create = Added,
        Created = Added,
        New = Added,
        Updated,
        Changed = Updated,
        Modified = Updated,
        Removed,
    }

    [DataContract]
    public class DataSubsetInfo : FdtDatatype<DataSubsetInfo>
    {
        public DataSubsetInfo() { }
        public DataSubsetInfo(string key, SubsetDictionary dictionary, DataSubsetModificationAction modificationAction)
        {
            Key = key;
            Dictionary = dictionary;
            ModificationAction = modificationAction;
        }

        [DataMember] public string Key { get; set; }
        [DataMember] public SubsetDictionary Dictionary { get; set; }
        [DataMember] public DataSubsetModificationAction ModificationAction { get; set; }
    }

    [DataContract]
    public class LockResult : FdtDatatype<LockResult>
    {
        public LockResult() { }
        public LockResult(bool isLocked) { IsLocked = isLocked; }

        [DataMember] public bool IsLocked { get; set; }
    }

    public delegate void TransactionStartedEventHandler();

    public delegate void TransactionClosedEventHandler();

    public delegate void TransactionCommittedEventHandler(FdtList<DataSubsetInfo> subsetsChanged);

    /// <summary>One stored data subset (a byte array under a key).</summary>
    public interface IDataSubset
    {
        string Key { get; }
        byte[] ReadData();
        void WriteData(byte[] data);
    }

    /// <summary>The data subsets of one dictionary of a dataset, by key.</summary>
    public interface IDataSubsetDictionary
    {
        bool TryGetValue(string key, out IDataSubset dataSubset);
        IDataSubset Add(string key, byte[] data);
        bool Remove(string key);
    }

    /// <summary>
    /// The dataset of a DTM instance. Writing needs the lock of StartTransaction; CommitTransaction stores what
    /// was written, CloseTransaction releases the lock (and drops what was not committed unless commitData).
    /// Other instances of the same dataset are told through the transaction events.
    /// </summary>
    public interface IDataset
    {
        Guid FormatId { get; set; }
        IDataSubsetDictionary InstanceData { get; }
        IDataSubsetDictionary BulkData { get; }
        LockResult StartTransaction();
        void CommitTransaction();
        void CloseTransaction(bool commitData);
        event TransactionStartedEventHandler TransactionStarted;
        event TransactionCommittedEventHandler TransactionCommitted;
        event TransactionClosedEventHandler TransactionClosed;
    }

    /// <summary>
    /// A working in-memory dataset. Each Dataset object is one instance (session) of the stored data;
    /// OpenInstance gives another instance of the same data, which sees the same lock and receives the
    /// transaction events of the others. Save and Load keep the committed data in a stream.
    /// </summary>
    public class Dataset : IDataset
    {
        private readonly Store _store;

        public Dataset() : this(new Store()) { }

        private Dataset(Store store)
        {
            _store = store;
            lock (_store) { _store.Instances.Add(this); }
            InstanceData = new SubsetDictionaryView(this, SubsetDictionary.InstanceData);
            BulkData = new SubsetDictionaryView(this, SubsetDictionary.BulkData);
        }

        public event TransactionStartedEventHandler TransactionStarted;
        public event TransactionCommittedEventHandler TransactionCommitted;
        public event TransactionClosedEventHandler TransactionClosed;

        public IDataSubsetDictionary InstanceData { get; private set; }
        public IDataSubsetDictionary BulkData { get; private set; }

        /// <summary>True while this instance holds the lock.</summary>
        public bool IsLocked { get { lock (_store) { return _store.LockHolder == this; } } }

        public Guid FormatId
        {
            get { lock (_store) { return IsLockedCore && _store.PendingFormatId.HasValue ? _store.PendingFormatId.Value : _store.FormatId; } }
            set { lock (_store) { RequireLock(); _store.PendingFormatId = value; } }
        }

        /// <summary>Another instance of the same stored data (as a second DTM instance or the DTM's UI would have).</summary>
        public Dataset OpenInstance() { return new Dataset(_store); }

        /// <summary>Detaches this instance; a lock it still holds is released without committing.</summary>
        public void CloseInstance()
        {
            if (IsLocked) CloseTransaction(false);
            lock (_store) { _store.Instances.Remove(this); }
        }

        public LockResult StartTransaction()
        {
            lock (_store)
            {
                if (_store.LockHolder == this) return new LockResult(true);
                if (_store.LockHolder != null) return new LockResult(false);
                _store.LockHolder = this;
                _store.Pending.Clear();
                _store.PendingFormatId = null;
            }
            foreach (var other in Others()) other.TransactionStarted?.Invoke();
            return new LockResult(true);
        }

        public void CommitTransaction()
        {
            var changes = new FdtList<DataSubsetInfo>();
            lock (_store)
            {
                if (_store.LockHolder != this)
                {
                    throw new FdtCommitTransactionFailedException("The dataset is not locked by this instance.");
                }
                foreach (var pending in _store.Pending)
                {
                    var dictionary = _store.Committed[pending.Key.Item1];
                    var key = pending.Key.Item2;
                    DataSubsetModificationAction action;
                    if (pending.Value == null)
                    {
                        if (!dictionary.Remove(key)) continue;
                        action = DataSubsetModificationAction.Removed;
                    }
                    else
                    {
                        action = dictionary.ContainsKey(key) ? DataSubsetModificationAction.Updated : DataSubsetModificationAction.Added;
                        dictionary[key] = pending.Value;
                    }
                    changes.Add(new DataSubsetInfo(key, pending.Key.Item1, action));
                }
                _store.Pending.Clear();
                if (_store.PendingFormatId.HasValue)
                {
                    _store.FormatId = _store.PendingFormatId.Value;
                    _store.PendingFormatId = null;
                }
            }
            if (changes.Count > 0)
            {
                foreach (var other in Others()) other.TransactionCommitted?.Invoke(changes.Clone());
            }
        }

        public void CloseTransaction(bool commitData)
        {
            lock (_store)
            {
                if (_store.LockHolder != this)
                {
                    throw new FdtOperationFailedException("The dataset is not locked by this instance.");
                }
            }
            if (commitData) CommitTransaction();
            lock (_store)
            {
                _store.Pending.Clear();
                _store.PendingFormatId = null;
                _store.LockHolder = null;
            }
            foreach (var other in Others()) other.TransactionClosed?.Invoke();
        }

        /// <summary>Writes the committed data (format id and all subsets) to a stream.</summary>
        public void Save(Stream stream)
        {
            StoredData data;
            lock (_store)
            {
                data = new StoredData
                {
                    FormatId = _store.FormatId,
                    InstanceData = new Dictionary<string, byte[]>(_store.Committed[SubsetDictionary.InstanceData]),
                    BulkData = new Dictionary<string, byte[]>(_store.Committed[SubsetDictionary.BulkData]),
                };
            }
            new DataContractSerializer(typeof(StoredData)).WriteObject(stream, data);
        }

        /// <summary>Reads a dataset written by Save.</summary>
        public static Dataset Load(Stream stream)
        {
            var data = (StoredData)new DataContractSerializer(typeof(StoredData)).ReadObject(stream);
            var store = new Store { FormatId = data.FormatId };
            foreach (var pair in data.InstanceData ?? new Dictionary<string, byte[]>()) store.Committed[SubsetDictionary.InstanceData].Add(pair.Key, pair.Value);
            foreach (var pair in data.BulkData ?? new Dictionary<string, byte[]>()) store.Committed[SubsetDictionary.BulkData].Add(pair.Key, pair.Value);
            return new Dataset(store);
        }

        private bool IsLockedCore { get { return _store.LockHolder == this; } }

        private void RequireLock()
        {
            if (_store.LockHolder != this)
            {
                throw new FdtLockDatasetException("The dataset must be locked with StartTransaction before it is changed.");
            }
        }

        private List<Dataset> Others()
        {
            lock (_store) { return _store.Instances.Where(instance => instance != this).ToList(); }
        }

        /// <summary>Reads a subset as this instance sees it: its uncommitted writes while it holds the lock.</summary>
        private bool TryRead(SubsetDictionary dictionary, string key, out byte[] data)
        {
            lock (_store)
            {
                if (IsLockedCore && _store.Pending.TryGetValue(Tuple.Create(dictionary, key), out data))
                {
                    return data != null;
                }
                return _store.Committed[dictionary].TryGetValue(key, out data);
            }
        }

        private void Write(SubsetDictionary dictionary, string key, byte[] data)
        {
            if (key == null) throw new ArgumentNullException("key");
            lock (_store)
            {
                RequireLock();
                _store.Pending[Tuple.Create(dictionary, key)] = data == null ? new byte[0] : (byte[])data.Clone();
            }
        }

        private bool Delete(SubsetDictionary dictionary, string key)
        {
            lock (_store)
            {
                RequireLock();
                byte[] existing;
                if (!TryRead(dictionary, key, out existing)) return false;
                _store.Pending[Tuple.Create(dictionary, key)] = null;
                return true;
            }
        }

        private class Store
        {
            public readonly List<Dataset> Instances = new List<Dataset>();
            public readonly Dictionary<SubsetDictionary, Dictionary<string, byte[]>> Committed = new Dictionary<SubsetDictionary, Dictionary<string, byte[]>>
            {
                { SubsetDictionary.InstanceData, new Dictionary<string, byte[]>() },
                { SubsetDictionary.BulkData, new Dictionary<string, byte[]>() },
            };
            /// <summary>Uncommitted writes of the lock holder; null marks a removed subset.</summary>
            public readonly Dictionary<Tuple<SubsetDictionary, string>, byte[]> Pending = new Dictionary<Tuple<SubsetDictionary, string>, byte[]>();
            public Dataset LockHolder;
            public Guid FormatId;
            public Guid? PendingFormatId;
        }

        [DataContract(Name = "Dataset")]
        private class StoredData
        {
            [DataMember] public Guid FormatId { get; set; }
            [DataMember] public Dictionary<string, byte[]> InstanceData { get; set; }
            [DataMember] public Dictionary<string, byte[]> BulkData { get; set; }
        }

        private class SubsetDictionaryView : IDataSubsetDictionary
        {
            private readonly Dataset _dataset;
            private readonly SubsetDictionary _dictionary;

            public SubsetDictionaryView(Dataset dataset, SubsetDictionary dictionary)
            {
                _dataset = dataset;
                _dictionary = dictionary;
            }

            public bool TryGetValue(string key, out IDataSubset dataSubset)
            {
                byte[] data;
                dataSubset = _dataset.TryRead(_dictionary, key, out data) ? new DataSubset(_dataset, _dictionary, key) : null;
                return dataSubset != null;
            }

            public IDataSubset Add(string key, byte[] data)
            {
                byte[] existing;
                if (_dataset.TryRead(_dictionary, key, out existing))
                {
                    throw new ArgumentException("A data subset with this key already exists.", "key");
                }
                _dataset.Write(_dictionary, key, data);
                return new DataSubset(_dataset, _dictionary, key);
            }

            public bool Remove(string key) { return _dataset.Delete(_dictionary, key); }
        }

        private class DataSubset : IDataSubset
        {
            private readonly Dataset _dataset;
            private readonly SubsetDictionary _dictionary;

            public DataSubset(Dataset dataset, SubsetDictionary dictionary, string key)
            {
                _dataset = dataset;
                _dictionary = dictionary;
                Key = key;
            }

            public string Key { get; private set; }

            public byte[] ReadData()
            {
                byte[] data;
                return _dataset.TryRead(_dictionary, Key, out data) ? (byte[])data.Clone() : null;
            }

            public void WriteData(byte[] data) { _dataset.Write(_dictionary, Key, data); }
        }
    }
}
