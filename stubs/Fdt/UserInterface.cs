// Stands in for the FDT 2 interfaces and common components (not the real component): the DTM user interface
// (Fdt.Dtm.CommonComponent.Contract.UserInterface, Fdt.Dtm.Ui, Fdt.Interfaces, Fdt.Exceptions) and the audit
// trail (Fdt.Frame.AuditTrail). The frame implements IUserInterfaceFunctionComponent, IUserInterfaceFunctionHost
// and IAuditTrail.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.Functions;
using Fdt.Dtm.Ui;
using Fdt.Frame;
using Fdt.Interfaces;

namespace Fdt.Dtm.CommonComponent.Contract.UserInterface
{
    /// <summary>The messages between the DTM's user interfaces and the DTM (the frame calls it on the DTM).</summary>
    public interface IUserInterfaceConnector
    {
        IAsyncResult BeginProcessMessages(IEnumerable<DtmRequestMessage> requestMessages, ProgressCallback<FdtList<DtmResponseMessage>> progressCallback, AsyncCallback callback, object asyncState);
        void CancelProcessMessages(IAsyncResult asyncResult);
        IEnumerable<DtmResponseMessage> EndProcessMessages(IAsyncResult asyncResult);
        void RegisterUserInterface(int functionId, Guid invokeId);
        void UnregisterUserInterface(Guid invokeId);
        IEnumerable<Type> KnownMessageTypes { get; }
    }

    /// <summary>What the frame gives an opened DTM user interface.</summary>
    public interface IUserInterfaceFunctionComponent
    {
        IUserInterfaceFunctionHost Function { get; }
        IDtmOperationController DtmOperation { get; }
        IDtmUiMessaging DtmUiMessaging { get; }
        IDtmLogger Logger { get; }
        IFrameUi FrameUi { get; }
        string DtmRootPath { get; }
    }

    /// <summary>The frame's side of one opened user interface function.</summary>
    public interface IUserInterfaceFunctionHost
    {
        Guid InvokeId { get; }
        bool ShowIdentificationArea { get; }
        void SetStandardActions(FdtList<StandardActionItem> standardActions);
        void SetCustomActions(FdtList<ApplicationSpecificActionItem> customActions);
        void SetParametersSummaryState(ParametersSummaryState parametersSummaryState);
        void SetDataSource(DataSource dataSource);
        void SetModalResult(FunctionResult functionResult);
        void SendCloseRequest();
    }
}

namespace Fdt.Dtm.Ui
{
    using Fdt.Dtm.CommonComponent.Contract.UserInterface;

    public enum UiOperationMode { Modeless, Modal }

    /// <summary>Where the data a user interface shows comes from.</summary>
    public enum DataSource
    {
        OfflineDd,
        OfflineDdInReadonlyMode,
        OfflineDdWithDeviceAdapter,
        OfflineDdWithDeviceAdapterInReadonlyMode,
    }

    /// <summary>A DTM user interface function (the frame opens, shows and closes it).</summary>
    public interface IUserInterfaceFunction
    {
        string DtmSystemGuiLabel { get; set; }
        UiOperationMode OperationMode { get; }
        IAsyncResult BeginInitialize(IUserInterfaceFunctionComponent userInterfaceFunctionComponent, ProgressCallback progress, AsyncCallback callback, object asyncState);
        void EndInitialize(IAsyncResult asyncResult);
        IAsyncResult BeginClose(ProgressCallback progress, AsyncCallback callback, object asyncState);
        void EndClose(IAsyncResult asyncResult);
        object CreateControl();
        void ControlLoaded();
        void InvokeCustomAction(int actionId);
        void InvokeStandardAction(StandardActionId action);
        void PossibleDeadlockDetected(DtmDiagnosticInformation diagnosticInformation);
    }
}

namespace Fdt.Interfaces
{
    /// <summary>The summary state of the parameters a user interface shows.</summary>
    public enum ParametersSummaryState { Normal, Modified, Invalid, Unavailable }
}

namespace Fdt.Exceptions
{
    /// <summary>Thrown when a request could not be cancelled.</summary>
    public class FdtCancelFailedException : Exception
    {
        public FdtCancelFailedException() { }
        public FdtCancelFailedException(string message) : base(message) { }
    }
}

namespace Fdt.Frame.AuditTrail
{
    public enum FunctionExecutionResultState { Success, Cancelled, Failed, Failure = Failed }

    /// <summary>A parameter as the audit trail records it: Name is the parameter's id, Label its display name.</summary>
    [DataContract]
    public class ParameterDescription : FdtDatatype<ParameterDescription>
    {
        public ParameterDescription() { }
        public ParameterDescription(string name, string value, string label)
        {
            Name = name;
            Value = value;
            Label = label;
        }

        [DataMember] public string Name { get; set; }
        [DataMember] public string Value { get; set; }
        [DataMember] public string Label { get; set; }
        [DataMember] public string Unit { get; set; }
        [DataMember] public string Descriptor { get; set; }
    }

    [DataContract]
    [KnownType(typeof(GeneralNotification)), KnownType(typeof(FunctionStartNotification))]
    [KnownType(typeof(FunctionEndNotification)), KnownType(typeof(ParameterChangeNotification))]
    public abstract class AuditTrailNotification : FdtDatatype<AuditTrailNotification>
    {
        [DataMember] public string Descriptor { get; set; }
    }

    [DataContract]
    public class GeneralNotification : AuditTrailNotification
    {
        public GeneralNotification() { }
        public GeneralNotification(string message) { Message = message; }

        [DataMember] public string Message { get; set; }
    }

    [DataContract]
    public class FunctionStartNotification : AuditTrailNotification
    {
        public FunctionStartNotification() { }
        public FunctionStartNotification(string functionName) { FunctionName = functionName; }

        [DataMember] public string FunctionName { get; set; }
    }

    [DataContract]
    public class FunctionEndNotification : AuditTrailNotification
    {
        public FunctionEndNotification() { }
        public FunctionEndNotification(string functionName, FunctionExecutionResultState result)
        {
            FunctionName = functionName;
            Result = result;
        }

        [DataMember] public string FunctionName { get; set; }
        [DataMember] public FunctionExecutionResultState Result { get; set; }
        [DataMember] public string FailureInfo { get; set; }
    }

    [DataContract]
    public class ParameterChangeNotification : AuditTrailNotification
    {
        public ParameterChangeNotification() { }
        public ParameterChangeNotification(ParameterDescription oldValue, ParameterDescription newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        [DataMember] public ParameterDescription OldValue { get; set; }
        [DataMember] public ParameterDescription NewValue { get; set; }
    }

    /// <summary>The frame's audit trail.</summary>
    public interface IAuditTrail
    {
        void Notify(FdtList<AuditTrailNotification> notifications, string description, bool isOnlineNotification);
    }
}

namespace Fdt.Datatypes.PnP.Dtm
{
    // Imported by the project's code but nothing in it is used: the namespace only has to exist.
    internal static class NamespaceAnchor { }
}

namespace Fdt.Frame.Dtm
{
    // Imported by the project's code but nothing in it is used: the namespace only has to exist.
    internal static class NamespaceAnchor { }
}

namespace Fdt.Dtm.Infrastructure.Proxies.ParameterExposure
{
    // Imported by the project's code but nothing in it is used: the namespace only has to exist.
    internal static class NamespaceAnchor { }
}
