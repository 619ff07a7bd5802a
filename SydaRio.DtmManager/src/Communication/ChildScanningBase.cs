/*
 * Turns IChildScanning's Begin, Cancel and End calls into a ManualDtmOperation that the injected
 * scheduler starts in the "ChildScanGroup" group, using the execution type fixed at construction.
 * The operation's delegate captures the call arguments and passes them, together with the
 * operation and a cancellation token, to the abstract Scan that subclasses implement. The
 * operation object is itself the IAsyncResult returned to callers, and CancelScanRequest and
 * EndScanRequest work on that same object.
 */
using System;
using Fdt;
using Fdt.Communication;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Contract.Topology;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Exceptions;

namespace SydaRio.DtmManager.Communication
{
   public abstract class ChildScanningBase : IChildScanning
   {
      #region ---------- Constants ----------

      private const string ChildScanGroup = "ChildScanGroup";

      #endregion

      #region ---------- Private fields ----------

      private readonly DtmOperationExecutionType _operationExecutionType;
      private readonly IDtmOperationController _scheduler;

      #endregion

      #region ---------- Constructor ----------

      protected ChildScanningBase(IDtmOperationController scheduler, DtmOperationExecutionType operationExecutionType)
      {
         _scheduler = scheduler;
         _operationExecutionType = operationExecutionType;
      }

      #endregion

      #region ---------- IChildScanning Members ----------

      /// <summary>
      /// Explicit interface implementation, reachable only through an IChildScanning reference.
      /// </summary>
      IAsyncResult IChildScanning.BeginScanRequest(string channelId, ScanRequest request,
         ProgressCallback<FdtList<DeviceScanInfo>> progress, AsyncCallback callback, object asyncState)
      {
         var operation =
            new ManualDtmOperation<FdtList<DeviceScanInfo>>("ScanRequest",
               (scanOperation, token) => Scan(scanOperation, token, channelId, request, progress), callback, asyncState);

         _scheduler.Start(ChildScanGroup, operation, _operationExecutionType);

         return operation;
      }

      void IChildScanning.CancelScanRequest(IAsyncResult asyncResult)
      {
         // Any IAsyncResult not produced by BeginScanRequest fails this cast and throws
         // ArgumentException instead of being ignored.
         if (!(asyncResult is ManualDtmOperation<FdtList<DeviceScanInfo>> operation))
         {
            throw new ArgumentException("Could not interpret the async result.", nameof(asyncResult));
         }

         operation.Cancel();
      }

      FdtList<DeviceScanInfo> IChildScanning.EndScanRequest(IAsyncResult asyncResult)
      {
         // asyncResult must be the object BeginScanRequest returned; ending is left to
         // DtmOperation<T>.End.
         return DtmOperation<FdtList<DeviceScanInfo>>.End(asyncResult);
      }

      #endregion

      #region ---------- Protected methods ----------

      /// <summary>
      /// Receives channelId, request and progress exactly as they were passed to BeginScanRequest,
      /// along with the operation that calls it.
      /// </summary>
      protected abstract void Scan(ManualDtmOperation<FdtList<DeviceScanInfo>> operation,
         DtmOperationCancellationToken cancellationToken, string channelId, ScanRequest request,
         ProgressCallback<FdtList<DeviceScanInfo>> progress);

      #endregion
   }
}
