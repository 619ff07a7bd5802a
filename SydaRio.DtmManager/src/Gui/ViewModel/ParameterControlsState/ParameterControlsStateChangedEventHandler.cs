namespace SydaRio.DtmManager.Gui.ViewModel.ParameterControlsState
{
  /// <summary>
  /// Delegate to handle the 
  /// <see cref="INotifyParameterControlsStateChanged.ParameterControlsStateChanged"/> event.
  /// </summary>
  /// <param name="sender">The sender of the event, this <see cref="PageViewModel"/> instance.</param>
  /// <param name="e">The event data.</param>
  public delegate void ParameterControlsStateChangedEventHandler(
    PageViewModel sender, ParameterControlsStateChangedEventArgs e);
}
