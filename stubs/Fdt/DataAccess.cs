// Stands in for the FDT 2 interfaces and common components (not the real component): namespace
// Fdt.Dtm.DataAccess, the instance data, device data and online operation interfaces that a DTM implements
// and the data that the frame reads and writes through them.
using System;
using System.Runtime.Serialization;
using Fdt.Datatypes;

namespace Fdt.Dtm.DataAccess
{
    /// <summary>ModificationInDtm.Yes and Modified name the same state.</summary>
    public enum ModificationInDtm { NoDifference, Yes, Modified = Yes }

    /// <summary>ModificationInDevice.True and Modified name the same state.</summary>
    public enum ModificationInDevice { NoDifference, True, Modified = True }

    public enum SupportedTransfer { None, OnlyUpload, OnlyDownload, UploadDownload }

    [DataContract]
    public class ReadRequest : FdtDatatype<ReadRequest>
    {
        public ReadRequest() { }
        public ReadRequest(string dataId) { DataId = dataId; }

        [DataMember] public string DataId { get; set; }
    }

    [DataContract]
    public class WriteRequest : FdtDatatype<WriteRequest>
    {
        public WriteRequest() { }
        public WriteRequest(string dataId, DataValue dataValue)
        {
            DataId = dataId;
            DataValue = dataValue;
        }

        [DataMember] public string DataId { get; set; }
        [DataMember] public DataValue DataValue { get; set; }
    }

    /// <summary>The outcome of reading or writing one data item; ErrorInfo is set when it failed.</summary>
    [DataContract]
    public class ResponseInfo : FdtDatatype<ResponseInfo>
    {
        public ResponseInfo()
        {
            Quality = new QualityInfo();
        }

        public ResponseInfo(string dataId, DateTime timeStamp, QualityInfo quality)
        {
            DataId = dataId;
            TimeStamp = timeStamp;
            Quality = quality ?? new QualityInfo();
        }

        [DataMember] public string DataId { get; set; }
        [DataMember] public DateTime TimeStamp { get; set; }
        [DataMember] public QualityInfo Quality { get; set; }
        [DataMember] public DataValue DataValue { get; set; }
        [DataMember] public DataAccessErrorInfo ErrorInfo { get; set; }
    }

    /// <summary>Describes the data items a DTM offers.</summary>
    [DataContract]
    public class DataInfo : FdtDatatype<DataInfo>
    {
        public DataInfo() { DeviceDataItems = new FdtList<DataItem>(); }

        [DataMember] public FdtList<DataItem> DeviceDataItems { get; set; }
    }

    public delegate void DataInfoChangedEventHandler(Guid dtmSystemTag, FdtList<IdReference> changedAccessibleData);

    public delegate void ModifiedInDtmChangedEventHandler(Guid dtmSystemTag, bool modifiedInDtm);

    public delegate void ModifiedInDeviceChangedEventHandler(Guid dtmSystemTag, bool modifiedInDevice);

    public delegate void DeviceStatusChangedEventHandler(Guid dtmSystemTag, DeviceStatus deviceStatus);

    /// <summary>Reading and writing a DTM's data items.</summary>
    public interface IData
    {
        event DataInfoChangedEventHandler DataInfoChanged;

        IAsyncResult BeginGetDataInfo(ProgressCallback progress, AsyncCallback callback, object asyncState);
        void CancelGetDataInfo(IAsyncResult asyncResult);
        DataInfo EndGetDataInfo(IAsyncResult asyncResult);

        IAsyncResult BeginRead(FdtList<ReadRequest> readRequests, ProgressCallback<FdtList<ResponseInfo>> progress, AsyncCallback callback, object asyncState);
        void CancelRead(IAsyncResult asyncResult);
        FdtList<ResponseInfo> EndRead(IAsyncResult asyncResult);

        IAsyncResult BeginWrite(FdtList<WriteRequest> writeRequests, ProgressCallback<FdtList<ResponseInfo>> progress, AsyncCallback callback, object asyncState);
        void CancelWrite(IAsyncResult asyncResult);
        FdtList<ResponseInfo> EndWrite(IAsyncResult asyncResult);
    }

    /// <summary>The DTM's offline data (its dataset).</summary>
    public interface IInstanceData : IData
    {
        ModificationInDtm ModifiedInDtm { get; }
        event ModifiedInDtmChangedEventHandler ModifiedInDtmChanged;
        event DataInfoChangedEventHandler DataValueChanged;
    }

    /// <summary>The device's data, read from and written to the device.</summary>
    public interface IDeviceData : IData
    {
        ModificationInDevice ModifiedInDevice { get; }
        event ModifiedInDeviceChangedEventHandler ModifiedInDeviceChanged;
    }

    /// <summary>Upload, download and device status.</summary>
    public interface IOnlineOperation
    {
        SupportedTransfer SupportedTransfers { get; }
        event DeviceStatusChangedEventHandler DeviceStatusChanged;

        IAsyncResult BeginReadDataFromDevice(ProgressCallback progress, AsyncCallback callback, object asyncState);
        void CancelReadDataFromDevice(IAsyncResult asyncResult);
        void EndReadDataFromDevice(IAsyncResult asyncResult);

        IAsyncResult BeginWriteDataToDevice(ProgressCallback progress, AsyncCallback callback, object asyncState);
        void CancelWriteDataToDevice(IAsyncResult asyncResult);
        void EndWriteDataToDevice(IAsyncResult asyncResult);

        IAsyncResult BeginReadDeviceStatus(ProgressCallback progress, AsyncCallback callback, object asyncState);
        DeviceStatus EndReadDeviceStatus(IAsyncResult asyncResult);
    }
}
