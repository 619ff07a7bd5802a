namespace SydaRio.DtmManager.Gui.ViewModel
{
  /// <summary>
  /// An interface representing the component to be shown when initial upload is performed.
  /// </summary>
  public interface IInitialUploadPageSelectorNode : IPageSelectorNode
  {
    /// <summary>
    /// Gets the view model corresponding to initial upload progress control.
    /// </summary>
    IInitialUploadProgressViewModel InitialUploadProgressViewModel { get; }
  }
}
