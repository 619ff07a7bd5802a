/*
 * Exposes port information through the Begin/End async pattern by running the subclass's
 * GetPortInfo as a manual operation on the injected scheduler, using the execution type given at
 * construction.
 */
using System;

using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Dtm.Network;

namespace SydaRio.DtmManager.FdtIntegration
{
  public abstract class PortsBase : IPorts
  {
    private readonly IDtmOperationController _scheduler;

    private readonly DtmOperationExecutionType _operationExecutionType;

    protected PortsBase(IDtmOperationController scheduler, DtmOperationExecutionType operationExecutionType)
    {
      _scheduler = scheduler;
      _operationExecutionType = operationExecutionType;
    }

    /// <summary>
    /// Implementations complete the given operation with the port info or an error, and
    /// EndGetPortInfo collects that outcome.
    /// </summary>
    public abstract void GetPortInfo(ManualDtmOperation<PortInfo> operation);

    public IAsyncResult BeginGetPortInfo(AsyncCallback callback, object asyncState)
    {
      var operation = new ManualDtmOperation<PortInfo>("GetPortInfo", GetPortInfo, callback, asyncState);

      _scheduler.Start(operation, _operationExecutionType);

      // The operation also serves as the async result passed back to EndGetPortInfo.
      return operation;
    }

    public PortInfo EndGetPortInfo(IAsyncResult asyncResult)
    {
      return DtmOperation<PortInfo>.End(asyncResult);
    }
  }
}
