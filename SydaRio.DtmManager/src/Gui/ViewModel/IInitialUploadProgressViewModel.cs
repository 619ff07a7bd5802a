/*
 * Receives progress as a percent, optionally with an accompanying message text.
 */
namespace SydaRio.DtmManager.Gui.ViewModel
{
  public interface IInitialUploadProgressViewModel
  {
    void ProcessProgress(int percent);
    void ProcessProgress(int percent, string message);
  }
}
