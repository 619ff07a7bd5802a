/*
 * Lifecycle states of a UI function; Default is zero, the field default.
 */
namespace SydaRio.DtmManager.Gui
{
  public enum UiFunctionState
  {
    Default,

    Initializing,

    Running,

    Closing,

    Closed
  }
}
