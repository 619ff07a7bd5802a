namespace SydaRio.DtmManager.Gui.ViewModel
{
  /// <summary>
  /// Represents the strategy for synchronization of control's value to device.
  /// </summary>
  public enum SynchronizationStrategy
  {
    /// <summary>
    /// Represents the def value for the synchronization strategy.
    /// </summary>
    Default,

    /// <summary>
    /// Represents the synchronization strategy when synchronization of values occurs only
    /// when the user edits the value of the control.
    /// </summary>
    SynchronizeOnEdited,

    /// <summary>
    /// Represents the synchronization strategy when synchronization of values occurs only
    /// when the user finished editing the value of the control.
    /// </summary>
    SynchronizeOnEditFinished,

    /// <summary>
    /// Represents the synchronization strategy of a control whose value is not synchronized while it is edited.
    /// </summary>
    NotSynchronized
  }
}
