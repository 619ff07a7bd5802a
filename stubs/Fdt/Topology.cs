// Stands in for the FDT 2 interfaces and common components (not the real component): namespace
// Fdt.Dtm.CommonComponent.Contract.Topology, the communication between a DTM, its parent channel and its
// children. The frame implements IParentCommunicationChannel / IParentCommunication; DTMs implement the rest.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fdt.Communication;

namespace Fdt.Dtm.CommonComponent.Contract.Topology
{
    public enum ConnectMode { Offline, Online, NoOnlineOnRun }

    /// <summary>Whether the DTM checks the connected device's type (Off: no check).</summary>
    public enum DeviceTypeCheckMode { Off, On }

    public enum DeviceTypeCheckResult { Correct, Incorrect, Other }

    public enum SetDeviceAddressMethod { }

    /// <summary>The communication channel of the parent DTM (or the frame) that the DTM talks through.</summary>
    public interface IParentCommunicationChannel
    {
        IParentCommunication Communication { get; }
    }

    /// <summary>Connect, transactions and disconnect on the parent's channel.</summary>
    public interface IParentCommunication
    {
        IAsyncResult BeginConnect(ConnectRequest request, AbortCallback abortCallback, ProgressCallback progress, AsyncCallback callback, object asyncState);
        void CancelConnect(IAsyncResult asyncResult);
        ConnectResponse EndConnect(IAsyncResult asyncResult);

        IAsyncResult BeginCommunicationRequest(FdtList<TransactionRequest> requests, Guid communicationReference, ProgressCallback<FdtList<TransactionResponse>> progress, AsyncCallback callback, object asyncState);
        void CancelCommunicationRequest(IAsyncResult asyncResult);
        FdtList<TransactionResponse> EndCommunicationRequest(IAsyncResult asyncResult);

        IAsyncResult BeginDisconnect(DisconnectRequest request, ProgressCallback progress, AsyncCallback callback, object asyncState);
        DisconnectResponse EndDisconnect(IAsyncResult asyncResult);

        /// <summary>Tells the channel the outcome of the DTM's device type check.</summary>
        void SetDeviceTypeCheckResult(DeviceTypeCheckResult deviceTypeCheckResult);
    }

    /// <summary>Going online and offline (the frame calls it on the DTM).</summary>
    public interface ICommunicationController
    {
        void StartCommunication(ConnectMode onlineConnectMode, DeviceTypeCheckMode deviceTypeCheckMode);
        IAsyncResult BeginStopCommunication(ProgressCallback progress, AsyncCallback callback, object asyncState);
        void EndStopCommunication(IAsyncResult asyncResult);
    }

    /// <summary>The communication channels a DTM offers to child DTMs.</summary>
    public interface IChildCommunication
    {
        IAsyncResult BeginConnect(string channelId, ConnectRequest request, ProgressCallback progress, AbortCallback abortCallback, AsyncCallback callback, object asyncState);
        void CancelConnect(IAsyncResult asyncResult);
        ConnectResponse EndConnect(IAsyncResult asyncResult);

        IAsyncResult BeginCommunicationRequest(string channelId, FdtList<TransactionRequest> request, Guid communicationReference, ProgressCallback<FdtList<TransactionResponse>> progress, AsyncCallback callback, object asyncState);
        void CancelCommunicationRequest(IAsyncResult asyncResult);
        FdtList<TransactionResponse> EndCommunicationRequest(IAsyncResult asyncResult);

        IAsyncResult BeginDisconnect(string channelId, DisconnectRequest request, ProgressCallback progress, AsyncCallback callback, object asyncState);
        DisconnectResponse EndDisconnect(IAsyncResult asyncResult);
    }

    /// <summary>The type of a DTM that is added below a channel.</summary>
    [DataContract]
    public class TypeInfo : FdtDatatype<TypeInfo>
    {
    }

    /// <summary>The address of a child DTM below a channel.</summary>
    [DataContract]
    public class DeviceAddressInfo : FdtDatatype<DeviceAddressInfo>
    {
    }

    /// <summary>Adding, removing and moving child DTMs below a channel.</summary>
    public interface IChildSubTopology
    {
        IAsyncResult BeginValidateAddChild(string channelId, TypeInfo typeInfo, Guid dtmSystemTag, Guid dtmSystemTagOfPredecessor, AsyncCallback callback, object asyncState);
        bool EndValidateAddChild(IAsyncResult asyncResult);
        IAsyncResult BeginChildAdded(string channelId, TypeInfo typeInfo, Guid dtmSystemTag, Guid dtmSystemTagOfPredecessor, AsyncCallback callback, object asyncState);
        void EndChildAdded(IAsyncResult asyncResult);
        IAsyncResult BeginValidateRemoveChild(string channelId, Guid dtmSystemTag, AsyncCallback callback, object asyncState);
        bool EndValidateRemoveChild(IAsyncResult asyncResult);
        IAsyncResult BeginChildRemoved(string channelId, Guid dtmSystemTag, AsyncCallback callback, object asyncState);
        void EndChildRemoved(IAsyncResult asyncResult);
        IAsyncResult BeginValidateRepositionChild(string channelId, Guid dtmSystemTag, Guid dtmSystemTagOfPredecessor, AsyncCallback callback, object asyncState);
        bool EndValidateRepositionChild(IAsyncResult asyncResult);
        IAsyncResult BeginChildRepositioned(string channelId, Guid dtmSystemTag, Guid dtmSystemTagOfPredecessor, AsyncCallback callback, object asyncState);
        void EndChildRepositioned(IAsyncResult asyncResult);
        IAsyncResult BeginSetChildrenAddresses(string channelId, FdtList<DeviceAddressInfo> addressList, SetDeviceAddressMethod setAddressMode, ProgressCallback progress, AsyncCallback callback, object asyncState);
        FdtList<DeviceAddressInfo> EndSetChildrenAddresses(IAsyncResult asyncResult);
    }

    /// <summary>What a scan of a channel looks for.</summary>
    [DataContract]
    public class ScanRequest : FdtDatatype<ScanRequest>
    {
    }

    /// <summary>Scanning a channel for devices.</summary>
    public interface IChildScanning
    {
        IAsyncResult BeginScanRequest(string channelId, ScanRequest request, ProgressCallback<FdtList<DeviceScanInfo>> progress, AsyncCallback callback, object asyncState);
        void CancelScanRequest(IAsyncResult asyncResult);
        FdtList<DeviceScanInfo> EndScanRequest(IAsyncResult asyncResult);
    }

    /// <summary>A communication channel of the DTM as it is announced to the frame.</summary>
    [DataContract]
    public class CommunicationChannelConfiguration : FdtDatatype<CommunicationChannelConfiguration>
    {
    }

    /// <summary>DTM specific messages between DTMs (the frame calls it on the DTM).</summary>
    public interface IDtmMessageConnector
    {
        IAsyncResult BeginProcessMessages(IEnumerable<DtmRequestMessage> requestMessages, ProgressCallback<FdtList<DtmResponseMessage>> progressCallback, AsyncCallback callback, object asyncState);
        void CancelProcessMessages(IAsyncResult asyncResult);
        IEnumerable<DtmResponseMessage> EndProcessMessages(IAsyncResult asyncResult);
        IEnumerable<Type> KnownMessageTypes { get; }
    }
}
