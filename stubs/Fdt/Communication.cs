// Stands in for the FDT 2 interfaces and common components (not the real component): the communication
// data of Fdt.Communication and the HART transactions of Fdt.Communication.Hart.
using System;
using System.Runtime.Serialization;

namespace Fdt.Communication
{
    public enum CommunicationErrors
    {
        E_UnknownError,
        E_Abort,
        E_Busy,
        E_Canceled,
        E_DtmSpecific,
        E_InvalidCommunicationReference,
        E_NoConnections,
        E_NoParallelServices,
        E_NoPendingRequest,
        E_Timeout,
    }

    /// <summary>Why a transaction failed.</summary>
    [DataContract]
    public class CommunicationError : FdtDatatype<CommunicationError>
    {
        public CommunicationError() { }
        public CommunicationError(CommunicationErrors error, string errorDescriptor)
        {
            Error = error;
            ErrorDescriptor = errorDescriptor;
        }

        [DataMember] public CommunicationErrors Error { get; set; }
        [DataMember] public string ErrorCode { get; set; }
        [DataMember] public string ErrorDescriptor { get; set; }
        [DataMember] public string DtmSystemGuiLabel { get; set; }
    }

    /// <summary>One request of a communication request; protocol classes derive from it.</summary>
    [DataContract]
    [KnownType(typeof(Hart.HartTransactionRequest))]
    public class TransactionRequest : FdtDatatype<TransactionRequest>
    {
        [DataMember] public string Id { get; set; }
    }

    /// <summary>The answer to the TransactionRequest with the same Id; ErrorInformation is set when it failed.</summary>
    [DataContract]
    [KnownType(typeof(Hart.HartTransactionResponse))]
    public class TransactionResponse : FdtDatatype<TransactionResponse>
    {
        [DataMember] public string Id { get; set; }
        [DataMember] public CommunicationError ErrorInformation { get; set; }
    }

    [DataContract]
    public class ConnectRequest : FdtDatatype<ConnectRequest>
    {
    }

    [DataContract]
    public class ConnectResponse : FdtDatatype<ConnectResponse>
    {
        public ConnectResponse() { }
        public ConnectResponse(Guid communicationReference) { CommunicationReference = communicationReference; }

        [DataMember] public Guid CommunicationReference { get; set; }
    }

    [DataContract]
    public class DisconnectRequest : FdtDatatype<DisconnectRequest>
    {
        public DisconnectRequest() { }
        public DisconnectRequest(Guid communicationReference) { CommunicationReference = communicationReference; }

        [DataMember] public Guid CommunicationReference { get; set; }
        [DataMember] public bool AbortPendingTransactions { get; set; }
    }

    [DataContract]
    public class DisconnectResponse : FdtDatatype<DisconnectResponse>
    {
        public DisconnectResponse() { }
        public DisconnectResponse(Guid communicationReference) { CommunicationReference = communicationReference; }

        [DataMember] public Guid CommunicationReference { get; set; }
    }

    /// <summary>Who aborted a connection and why.</summary>
    [DataContract]
    public class AbortDetails : FdtDatatype<AbortDetails>
    {
        [DataMember] public string DtmSystemGuiLabel { get; set; }
        [DataMember] public string Cause { get; set; }
    }

    /// <summary>Tells a DTM that the connection with the given reference was aborted.</summary>
    [DataContract]
    public class AbortMessage : FdtDatatype<AbortMessage>
    {
        public AbortMessage()
        {
            Details = new FdtList<AbortDetails>();
        }

        public AbortMessage(Guid communicationReference) : this()
        {
            CommunicationReference = communicationReference;
        }

        [DataMember] public Guid CommunicationReference { get; set; }
        [DataMember] public FdtList<AbortDetails> Details { get; set; }
    }

    public delegate void AbortCallback(AbortMessage abortMessage);
}

namespace Fdt.Communication.Hart
{
    /// <summary>The status bytes of a HART response; null where the response carries none.</summary>
    [DataContract]
    public class HartResponseStatus : FdtDatatype<HartResponseStatus>
    {
        /// <summary>The communication status (first status byte with its top bit set), or null.</summary>
        [DataMember] public int? CommunicationStatus { get; set; }
        /// <summary>The response code of the command, or null.</summary>
        [DataMember] public int? CommandStatus { get; set; }
        /// <summary>The field device status byte, or null.</summary>
        [DataMember] public int? DeviceStatus { get; set; }
    }

    /// <summary>A HART command sent as one transaction.</summary>
    [DataContract]
    public class HartTransactionRequest : TransactionRequest
    {
        public HartTransactionRequest() { }
        public HartTransactionRequest(byte commandNumber) { CommandNumber = commandNumber; }

        [DataMember] public byte CommandNumber { get; set; }
        [DataMember] public byte[] CommunicationData { get; set; }
    }

    /// <summary>The device's reply to a HART command.</summary>
    [DataContract]
    public class HartTransactionResponse : TransactionResponse
    {
        public HartTransactionResponse()
        {
            Status = new HartResponseStatus();
        }

        public HartTransactionResponse(byte commandNumber) : this() { CommandNumber = commandNumber; }

        [DataMember] public byte CommandNumber { get; set; }
        [DataMember] public byte[] CommunicationData { get; set; }
        [DataMember] public HartResponseStatus Status { get; set; }
    }
}
