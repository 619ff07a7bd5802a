namespace SydaRio.DtmManager.Gui.ViewModel.ParameterControlsState
{
  /// <summary>
  /// Marks a class can notify its subscriber about ParameterControlsState changed.
  /// </summary>
  public interface INotifyParameterControlsStateChanged
  {
    /// <summary>
    /// Event raised when control state is changed
    /// </summary>
    event ParameterControlsStateChangedEventHandler ParameterControlsStateChanged;
  }
}
