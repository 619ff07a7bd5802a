using System;
using System.Collections.Generic;
using Fdt;
using Fdt.Dtm;

namespace SydaRio.DtmManager.Gui.ViewModel
{
  /// <summary>
  /// The plain send returns an IAsyncResult for the caller to wait on, while the cancellable sends
  /// return nothing.
  /// </summary>
  public interface IUiRequestSender
  {
    /// <summary>
    /// Ui function sends requests to devices asynchronously
    /// </summary>
    /// <param name="requests">The requests.</param>
    IAsyncResult SendRequestMessages(FdtList<DtmRequestMessage> requests,
      Action<IEnumerable<DtmResponseMessage>> messageHandler);

    /// <summary>
    /// Ui function sends requests to devices asynchronously and with the ability to cancel the request
    /// </summary>
    /// <param name="requests">The requests</param>
    /// <param name="messageHandler">The response message handler</param>
    void SendCancellableRequestMessages(FdtList<DtmRequestMessage> requests,
      Action<IEnumerable<DtmResponseMessage>> messageHandler);

    /// <summary>
    /// Ui function sends requests to devices asynchronously and with the ability to cancel the request
    /// </summary>
    /// <param name="requests">The requests</param>
    void SendCancellableRequestMessages(FdtList<DtmRequestMessage> requests);
  }
}
