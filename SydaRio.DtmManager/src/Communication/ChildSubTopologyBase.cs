/*
 * Maps each Begin/End pair of IChildSubTopology onto a ManualDtmOperation that the injected
 * scheduler starts in the "ChildSubTopologyGroup" group, using the execution type fixed at
 * construction. Each Begin method captures its arguments in a delegate that calls the matching
 * abstract hook, starts the operation and returns it as the IAsyncResult. The matching End method
 * passes that object to DtmOperation.End or DtmOperation<T>.End. Validation hooks get a
 * ManualDtmOperation<bool>, notification hooks a plain ManualDtmOperation, and
 * SetChildrenAddresses one typed with the address list. Unlike child scanning, no hook receives a
 * cancellation token and no cancel method is offered.
 */
using System;
using Fdt;
using Fdt.Communication;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Contract.Topology;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;

namespace SydaRio.DtmManager.Communication
{
   public abstract class ChildSubTopologyBase : IChildSubTopology
   {
      #region ---------- Constants ----------

      /// <summary>
      /// All of this class's operations go into this one group, separate from the group
      /// ChildScanningBase uses.
      /// </summary>
      private const string ChildSubTopologyGroup = "ChildSubTopologyGroup";

      #endregion

      #region ---------- Private fields ----------

      private readonly DtmOperationExecutionType _operationExecutionType;
      private readonly IDtmOperationController _scheduler;

      #endregion

      #region ---------- Constructor ----------

      /// <summary>
      /// Neither argument is checked, so a null scheduler fails only when the first Begin method
      /// calls Start.
      /// </summary>
      protected ChildSubTopologyBase(IDtmOperationController scheduler, DtmOperationExecutionType operationExecutionType)
      {
         _operationExecutionType = operationExecutionType;
         _scheduler = scheduler;
      }

      #endregion

      #region ---------- IChildSubTopology members ----------

      IAsyncResult IChildSubTopology.BeginValidateAddChild(string channelId, TypeInfo typeInfo, Guid dtmSystemTag,
         Guid dtmSystemTagOfPredecessor, AsyncCallback callback, object asyncState)
      {
         // The operation is built, then started, and that same object is returned, so callers must
         // pass this return value to EndValidateAddChild.
         var operation = new ManualDtmOperation<bool>("ValidateAddChild", validateOperation =>
               ValidateAddChild(validateOperation, channelId, typeInfo, dtmSystemTag), callback, asyncState);
         _scheduler.Start(ChildSubTopologyGroup, operation, _operationExecutionType);

         return operation;
      }

      /// <summary>
      /// Typed End for the bool operation; asyncResult must come from BeginValidateAddChild.
      /// </summary>
      bool IChildSubTopology.EndValidateAddChild(IAsyncResult asyncResult)
      {
         return DtmOperation<bool>.End(asyncResult);
      }

      IAsyncResult IChildSubTopology.BeginChildAdded(string channelId, TypeInfo typeInfo, Guid dtmSystemTag,
         Guid dtmSystemTagOfPredecessor, AsyncCallback callback, object asyncState)
      {
         // Notification operations carry no result, so the non-generic ManualDtmOperation is
         // paired with DtmOperation.End.
         var operation = new ManualDtmOperation("ChildAdded", addOperation =>
               ChildAdded(addOperation, channelId, typeInfo, dtmSystemTag, dtmSystemTagOfPredecessor), callback, asyncState);
         _scheduler.Start(ChildSubTopologyGroup, operation, _operationExecutionType);

         return operation;
      }

      void IChildSubTopology.EndChildAdded(IAsyncResult asyncResult)
      {
         DtmOperation.End(asyncResult);
      }

      IAsyncResult IChildSubTopology.BeginValidateRemoveChild(string channelId, Guid dtmSystemTag,
         AsyncCallback callback, object asyncState)
      {
         // Same pattern as BeginValidateAddChild; the removal check gets only the channel id and
         // the child's tag.
         var operation = new ManualDtmOperation<bool>("ValidateRemoveChild", validateOperation =>
            ValidateRemoveChild(validateOperation, channelId, dtmSystemTag), callback, asyncState);
         _scheduler.Start(ChildSubTopologyGroup, operation, _operationExecutionType);

         return operation;
      }

      bool IChildSubTopology.EndValidateRemoveChild(IAsyncResult asyncResult)
      {
         return DtmOperation<bool>.End(asyncResult);
      }

      IAsyncResult IChildSubTopology.BeginChildRemoved(string channelId, Guid dtmSystemTag, AsyncCallback callback,
         object asyncState)
      {
         var operation = new ManualDtmOperation("ChildRemoved", removeOperation =>
            ChildRemoved(removeOperation, channelId, dtmSystemTag), callback, asyncState);
         _scheduler.Start(ChildSubTopologyGroup, operation, _operationExecutionType);

         return operation;
      }

      void IChildSubTopology.EndChildRemoved(IAsyncResult asyncResult)
      {
         DtmOperation.End(asyncResult);
      }

      IAsyncResult IChildSubTopology.BeginValidateRepositionChild(string channelId, Guid dtmSystemTag,
         Guid dtmSystemTagOfPredecessor, AsyncCallback callback, object asyncState)
      {
         // The reposition check receives both the child's tag and the predecessor tag passed in.
         var operation = new ManualDtmOperation<bool>("ValidateRepositionChild", validateOperation =>
               ValidateRepositionChild(validateOperation, channelId, dtmSystemTag, dtmSystemTagOfPredecessor), callback,
            asyncState);
         _scheduler.Start(ChildSubTopologyGroup, operation, _operationExecutionType);

         return operation;
      }

      bool IChildSubTopology.EndValidateRepositionChild(IAsyncResult asyncResult)
      {
         return DtmOperation<bool>.End(asyncResult);
      }

      IAsyncResult IChildSubTopology.BeginChildRepositioned(string channelId, Guid dtmSystemTag,
         Guid dtmSystemTagOfPredecessor, AsyncCallback callback, object asyncState)
      {
         var operation = new ManualDtmOperation("ChildRepositioned", repositionOperation =>
            ChildRepositioned(repositionOperation, channelId, dtmSystemTag, dtmSystemTagOfPredecessor), callback, asyncState);
         _scheduler.Start(ChildSubTopologyGroup, operation, _operationExecutionType);

         return operation;
      }

      void IChildSubTopology.EndChildRepositioned(IAsyncResult asyncResult)
      {
         DtmOperation.End(asyncResult);
      }

      IAsyncResult IChildSubTopology.BeginSetChildrenAddresses(string channelId, FdtList<DeviceAddressInfo> addressList,
         SetDeviceAddressMethod setAddressMode, ProgressCallback progress, AsyncCallback callback, object asyncState)
      {
         // The operation is typed with the address list so that EndSetChildrenAddresses returns an
         // FdtList<DeviceAddressInfo>; progress goes to the hook unchanged.
         var operation = new ManualDtmOperation<FdtList<DeviceAddressInfo>>("SetChildrenAddresses", addressOperation =>
            SetChildrenAddresses(addressOperation, channelId, addressList, setAddressMode, progress), callback, asyncState);
         _scheduler.Start(ChildSubTopologyGroup, operation, _operationExecutionType);

         return operation;
      }

      FdtList<DeviceAddressInfo> IChildSubTopology.EndSetChildrenAddresses(IAsyncResult asyncResult)
      {
         return DtmOperation<FdtList<DeviceAddressInfo>>.End(asyncResult);
      }

      #endregion

      #region ---------- Protected methods ----------

      /// <summary>
      /// The hooks below are called with the operation that wraps them and receive their arguments
      /// exactly as passed to the matching Begin method.
      /// </summary>
      protected abstract void ValidateAddChild(ManualDtmOperation<bool> operation, string channelId, TypeInfo typeInfo,
         Guid dtmSystemTag);

      protected abstract void ValidateRemoveChild(ManualDtmOperation<bool> operation, string channelId,
         Guid dtmSystemTag);

      protected abstract void ChildAdded(ManualDtmOperation operation, string channelId, TypeInfo typeInfo,
         Guid dtmSystemTag, Guid dtmSystemTagOfPredecessor);

      /// <summary>
      /// The removal notification gets only the channel id and the child's tag.
      /// </summary>
      protected abstract void ChildRemoved(ManualDtmOperation operation, string channelId, Guid dtmSystemTag);

      protected abstract void ValidateRepositionChild(ManualDtmOperation<bool> operation, string channelId,
         Guid dtmSystemTag, Guid dtmSystemTagOfPredecessor);

      protected abstract void ChildRepositioned(ManualDtmOperation operation, string channelId, Guid dtmSystemTag,
         Guid dtmSystemTagOfPredecessor);

      /// <summary>
      /// setAddressMode and progress come straight from BeginSetChildrenAddresses.
      /// </summary>
      protected abstract void SetChildrenAddresses(ManualDtmOperation<FdtList<DeviceAddressInfo>> operation,
         string channelId, FdtList<DeviceAddressInfo> addressList, SetDeviceAddressMethod setAddressMode,
         ProgressCallback progress);

      #endregion
   }
}
