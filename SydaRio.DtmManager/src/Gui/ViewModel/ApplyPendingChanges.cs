/*
 * Two-value choice passed with popup Closing events; Yes is zero, the default.
 */
namespace SydaRio.DtmManager.Gui.ViewModel
{
  public enum ApplyPendingChanges
  {
    Yes,
    No
  }
}
