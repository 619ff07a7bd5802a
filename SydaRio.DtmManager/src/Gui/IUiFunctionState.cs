/*
 * Exposes a read-only current UiFunctionState for any implementing UI function.
 */
namespace SydaRio.DtmManager.Gui
{
  public interface IUiFunctionState
  {
    UiFunctionState CurrentState { get; }
  }
}
