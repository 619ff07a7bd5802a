// Stands in for the FDT 2 interfaces and common components (not the real component): namespace Fdt,
// written from the project's callers only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;

namespace Fdt
{
    /// <summary>The list type of the FDT data model; Clone copies the items that can be cloned.</summary>
    [CollectionDataContract]
    public class FdtList<T> : List<T>, ICloneable
    {
        public FdtList() { }
        public FdtList(IEnumerable<T> items) : base(items) { }
        public FdtList(params T[] items) : base(items) { }

        public FdtList<T> Clone()
        {
            return new FdtList<T>(this.Select(item => item is ICloneable cloneable ? (T)cloneable.Clone() : item));
        }

        object ICloneable.Clone() { return Clone(); }
    }

    /// <summary>Base of the FDT data classes: Clone is a deep copy made by data contract serialization.</summary>
    [DataContract]
    public abstract class FdtDatatype<T> : ICloneable where T : FdtDatatype<T>
    {
        public T Clone()
        {
            var serializer = new DataContractSerializer(GetType());
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, this);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        object ICloneable.Clone() { return Clone(); }
    }

    /// <summary>Reports progress; asyncState is the caller's state (callers may leave it out).</summary>
    public delegate void ProgressCallback(ProgressInfo progressInfo, object asyncState = null);

    public delegate void ProgressCallback<T>(ProgressInfo<T> progressInfo, object asyncState = null);

    [DataContract]
    public class IdReference : FdtDatatype<IdReference>
    {
        public IdReference() { }
        public IdReference(string id) { Id = id; }

        [DataMember] public string Id { get; set; }
    }

    [DataContract]
    public class UserInfo : FdtDatatype<UserInfo>
    {
        public enum UserLevel { Observer, Operator, Maintenance, Planning, Administrator, OEMService }

        public UserInfo() { }
        public UserInfo(UserLevel level) { Level = level; }

        [DataMember] public UserLevel Level { get; set; }
    }

    [DataContract]
    public class BusCategory : FdtDatatype<BusCategory>
    {
        public enum CategoryType { FdtComChannel, Byapp }

        public BusCategory() { }
        public BusCategory(Guid protocolId, CategoryType communicationType)
        {
            ProtocolId = protocolId;
            CommunicationType = communicationType;
        }

        [DataMember] public Guid ProtocolId { get; set; }
        [DataMember] public CategoryType CommunicationType { get; set; }
    }

    /// <summary>Events of child DTMs that a parent DTM receives from the frame.</summary>
    public interface IChildDtmEvents
    {
        void AddressInfoChanged(Guid childDtmSystemTag, Guid protocolId);
        void NetworkDataInfoChanged(Guid childDtmSystemTag, Guid protocolId, FdtList<IdReference> changedNetworkDataItems);
        void ProcessDataInfoChanged(Guid childDtmSystemTag, Guid protocolId, FdtList<IdReference> changedIOSignalInfos);
        void InstanceDataInfoChanged(Guid childDtmSystemTag, FdtList<IdReference> changedAccessibleData);
        void InstanceDataValueChanged(Guid childDtmSystemTag, FdtList<IdReference> changedAccessibleData);
        void DeviceDataInfoChanged(Guid childDtmSystemTag, FdtList<IdReference> changedAccessibleData);
        void GeneralChildDataChanged(Guid childDtmSystemTag);
    }

    public class FdtOperationFailedException : Exception
    {
        public FdtOperationFailedException() { }
        public FdtOperationFailedException(string message) : base(message) { }
        public FdtOperationFailedException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>Thrown by End of a cancelled operation and by a token whose cancellation was requested.</summary>
    public class FdtOperationCancelledException : Exception
    {
        public FdtOperationCancelledException() : base("The operation was cancelled.") { }
        public FdtOperationCancelledException(string message) : base(message) { }
    }

    public class FdtInvalidReferenceException : Exception
    {
        public FdtInvalidReferenceException() { }
        public FdtInvalidReferenceException(string message) : base(message) { }
    }

    public class FdtInvalidDatasetException : Exception
    {
        public FdtInvalidDatasetException() { }
        public FdtInvalidDatasetException(string message) : base(message) { }
    }

    public class FdtLockDatasetException : Exception
    {
        public FdtLockDatasetException() { }
        public FdtLockDatasetException(string message) : base(message) { }
    }

    public class FdtCommitTransactionFailedException : Exception
    {
        public FdtCommitTransactionFailedException() { }
        public FdtCommitTransactionFailedException(string message) : base(message) { }
        public FdtCommitTransactionFailedException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class FdtConnectionAbortedException : Exception
    {
        public FdtConnectionAbortedException() { }
        public FdtConnectionAbortedException(string message) : base(message) { }
    }

    public class FdtCannotCloseUiException : Exception
    {
        public FdtCannotCloseUiException() { }
        public FdtCannotCloseUiException(string message) : base(message) { }
    }
}
