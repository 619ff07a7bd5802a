/*
 * Runs a subclass's hardware scan as a scheduled manual operation and exposes it through the
 * Begin, Cancel and End async pattern. BeginHardwareScan queues the operation in one fixed group
 * on the injected scheduler, using the execution type chosen at construction. It returns the
 * operation itself as the async result, and CancelHardwareScan and EndHardwareScan expect to get
 * that same object back.
 */
using System;

using Fdt;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;

namespace SydaRio.DtmManager.FdtIntegration
{
  public abstract class HardwareInformationBase : IHardwareInformation
  {
    private const string HardwareInformationGroup = "HardwareInformationJob";

    private readonly IDtmOperationController _scheduler;

    private readonly DtmOperationExecutionType _operationExecutionType;

    protected HardwareInformationBase(IDtmOperationController scheduler, DtmOperationExecutionType operationExecutionType)
    {
      _scheduler = scheduler;
      _operationExecutionType = operationExecutionType;
    }

    /// <summary>
    /// Subclasses do the scan here and report the result or an error through the given operation;
    /// the token signals cancellation.
    /// </summary>
    protected abstract void HardwareScan(
      ManualDtmOperation<DeviceScanInfo> operation,
      DtmOperationCancellationToken cancellationToken,
      Guid protocolId,
      ProgressCallback progress);

    public IAsyncResult BeginHardwareScan(Guid protocolId, ProgressCallback progress, AsyncCallback callback, object asyncState)
    {
      var scanOperation = new ManualDtmOperation<DeviceScanInfo>(
        "HardwareScan",
        (operation, token) => this.HardwareScan(operation, token, protocolId, progress),
        callback,
        asyncState);

      _scheduler.Start(HardwareInformationGroup, scanOperation, _operationExecutionType);

      return scanOperation;
    }

    public void CancelHardwareScan(IAsyncResult asyncResult)
    {
      var operation = asyncResult as ManualDtmOperation<DeviceScanInfo>;
      if (!(asyncResult is ManualDtmOperation<DeviceScanInfo>))
      {
        // Thrown for null or for any async result that BeginHardwareScan did not create.
        throw new ArgumentException("Could not interpret the async result.", "asyncResult");
      }

      operation.Cancel();
    }

    public DeviceScanInfo EndHardwareScan(IAsyncResult asyncResult)
    {
      return DtmOperation<DeviceScanInfo>.End(asyncResult);
    }
  }
}
