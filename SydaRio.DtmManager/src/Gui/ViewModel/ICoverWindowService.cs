/*
 * Shows a cover window built from a control type and view model, or closes it.
 */
using System;

namespace SydaRio.DtmManager.Gui.ViewModel
{
  public interface ICoverWindowService
  {
    void CloseCoverWindow();
    void ShowCoverWindow(Type controlType, object viewModel);
  }
}
