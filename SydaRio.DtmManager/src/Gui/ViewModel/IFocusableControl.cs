namespace SydaRio.DtmManager.Gui.ViewModel
{
  /// <summary>
  /// Notifies any clients this instance could set in focus.
  /// </summary>
  public interface IFocusableControl
  {
    /// <summary>
    /// Sets the focus on this instance.
    /// </summary>
    void SetFocus();
  }
}
