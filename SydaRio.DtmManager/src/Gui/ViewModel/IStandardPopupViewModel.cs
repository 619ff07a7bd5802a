/*
 * Popup view model with page id, modified flag, OK and close commands.
 */
using System;
using System.Windows.Input;

namespace SydaRio.DtmManager.Gui.ViewModel
{
  public interface IStandardPopupViewModel
  {
    string PageId { get; }

    bool IsModified { get; }

    ICommand OkCommand { get; }

    ICommand CloseCommand { get; }

    /// <summary>Occurs when the control is closing.</summary>
    event Action<IStandardPopupViewModel, ApplyPendingChanges> Closing;

    /// <summary>
    /// Receives the IDtmUiViewModel whose request, resource and culture services the popup can use.
    /// </summary>
    void Initialize(IDtmUiViewModel dtmUiViewModel);
  }
}
