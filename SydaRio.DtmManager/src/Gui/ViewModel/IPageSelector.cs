using System;
using SydaRio.DtmManager.ParameterExposure;

namespace SydaRio.DtmManager.Gui.ViewModel
{
  /// <summary>
  /// Holds the page tree and sums up the modified, invalid and parameter state of its pages,
  /// raising events when these change.
  /// </summary>
  public interface IPageSelector
  {
    event EventHandler ParameterSummaryStateChanged;
    event EventHandler IsModifiedChanged;
    event EventHandler HasInvalidValueChanged;
    IPageSelectorNode GetActiveNode();
    /// <summary>
    /// The initial upload page is shown while the initial upload runs and is removed again by
    /// DestroyInitialUploadPage.
    /// </summary>
    void ShowInitialUploadPage(IPageSelectorNode initialUploadPage);
    void DestroyInitialUploadPage();

    /// <summary>
    /// Gets the parameter summary state of this instance.
    /// </summary>
    ParameterState ParameterSummaryState { get; }

    /// <summary>
    /// Gets a value indicating whether current instance is modified.
    /// </summary>
    bool IsModified { get; }

    /// <summary>
    /// Gets a value indicating whether currently selected page is modified.
    /// </summary>
    bool SelectedPageIsModified { get; }

    /// <summary>
    /// Gets a value indicating whether this instanc has invalid value somewhere.
    /// </summary>
    bool HasInvalidValue { get; }

    /// <summary>
    /// Gets a value indicating whether currently selected page has invalid value.
    /// </summary>
    bool SelectedPageHasInvalidValue { get; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is visible.
    /// </summary>
    bool Visible { get; set; }

    /// <summary>
    /// Calls func for each node, passing the same state object every time.
    /// </summary>
    void Iterate(Action<IPageSelectorNode, object> func, object state);
  }
}
