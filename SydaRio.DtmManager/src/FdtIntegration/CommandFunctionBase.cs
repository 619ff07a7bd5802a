/*
 * Adapts the Begin/Cancel/End execute pattern to the device model's DTM operation runtime.
 * BeginExecute wraps a call to the abstract ExecuteCommand in a ManualDtmOperation, starts it with
 * the execution type fixed at construction, and hands that operation back as the IAsyncResult.
 * CancelExecute and EndExecute expect that same object back.
 */
using System;
using Fdt;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Dtm.CommonComponent.Infrastructure.Runtime;
using Fdt.Dtm.Functions;

namespace SydaRio.DtmManager.FdtIntegration
{
  /// <summary>
  /// Runs command functions as operations under the device model's operation controller; subclasses
  /// supply the command in ExecuteCommand.
  /// </summary>
  public abstract class CommandFunctionBase : ICommandFunction
  {
    private readonly DeviceModelBase _deviceModel;

    private readonly DtmOperationExecutionType _operationExecutionType;

    protected CommandFunctionBase(DeviceModelBase deviceModel, DtmOperationExecutionType operationExecutionType)
    {
      // The device model is needed later in BeginExecute to reach the operation controller, so a
      // null one is rejected here.
      if (deviceModel == null)
        throw new ArgumentNullException("deviceModel");
      _deviceModel = deviceModel;
      _operationExecutionType = operationExecutionType;
    }

    /// <summary>
    /// The override must complete the operation (SetResult) or set an exception on it, or
    /// EndExecute gets no result.
    /// </summary>
    protected abstract void ExecuteCommand(ManualDtmOperation<FunctionResult> operation, DtmOperationCancellationToken token, int functionId, FdtList<FunctionArgument> parameters, ProgressCallback progress);

    public IAsyncResult BeginExecute(int functionId, FdtList<FunctionArgument> parameters, ProgressCallback progress, AsyncCallback callback, object asyncState)
    {
      // The lambda captures functionId, parameters and progress, so ExecuteCommand receives them
      // together with the operation and its token whenever the operation runs.
      var operation = new ManualDtmOperation<FunctionResult>(
        "ExecuteCommand",
        (op, token) => ExecuteCommand(op, token, functionId, parameters, progress),
        callback,
        asyncState);

      _deviceModel.DtmComponent.DtmOperation.Start(operation, _operationExecutionType);

      // The operation itself is the IAsyncResult that callers pass on to CancelExecute and
      // EndExecute.
      return operation;
    }

    public void CancelExecute(IAsyncResult asyncResult)
    {
      // The cast yields null for a null argument or for any result not made by BeginExecute, and
      // both then throw the ArgumentException below.
      var operation = asyncResult as ManualDtmOperation<FunctionResult>;
      if (operation == null)
      {
        throw new ArgumentException("Could not interpret the async result.", "asyncResult");
      }

      operation.Cancel();
    }

    public FunctionResult EndExecute(IAsyncResult asyncResult)
    {
      return DtmOperation<FunctionResult>.End(asyncResult);
    }
  }
}
