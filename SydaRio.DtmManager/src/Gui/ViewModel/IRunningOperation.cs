/*
 * Start and end notifications for operations, plus a wait for pending ones.
 */
namespace SydaRio.DtmManager.Gui.ViewModel
{
  public interface IRunningOperation
  {
    void OperationStarted();
    void OperationEnded();
    void WaitForPendingOperations();
  }
}
