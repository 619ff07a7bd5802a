using System;
using System.Collections.Generic;
using Fdt;
using Fdt.Dtm;

namespace SydaRio.DtmManager.Gui.ViewModel
{
  /// <summary>
  /// This interface specify's UI function's operation that's expected to be synced and waited by another UI function else where.
  /// </summary>
  public interface ISyncOperationManager
  {
    /// <summary>
    /// Mark the ui function has began a sync operation and need to be waited before another function do an operation.
    /// </summary>
    void SyncOperationStarted();

    /// <summary>
    /// marks the ui fucntion has finished a sync operation, and could continue to the next process for a necessity of another function
    /// </summary>
    void SyncOperationEnded();

    /// <summary>
    /// Waits the for completion of all pending sync operations.
    /// </summary>
    void WaitForPendingSyncOperations();

    /// <summary>
    /// Waits the for completion of all pending sync operations up to the specified milliseconds and then timing out.
    /// </summary>
    /// <param name="millisecondsTimeout">The milliseconds to wait up to before timeout.</param>
    void WaitForPendingSyncOperations(int millisecondsTimeout);

    /// <summary>
    /// Messages the to the devices all synchronous based on specified requests
    /// </summary>
    /// <param name="requests">The requests.</param>
    void SyncDataWithRequestMessages(FdtList<DtmRequestMessage> requests);

    /// <summary>
    /// Messages the to the devices all synchronous based on specified requests
    /// </summary>
    /// <param name="requests">The requests collection</param>
    /// <param name="messageHandler">Handler to process the response messages.</param>
    void SyncDataWithRequestMessages(FdtList<DtmRequestMessage> requests,
      Action<IEnumerable<DtmResponseMessage>> messageHandler);
  }
}
