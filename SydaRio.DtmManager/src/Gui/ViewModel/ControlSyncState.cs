/*
 * Sync states of a control's value; Initial is zero, the default value.
 */
namespace SydaRio.DtmManager.Gui.ViewModel
{
  public enum ControlSyncState
  {
    Initial,
    Synchronized,
    Edited,
    Synchronizing
  }
}
