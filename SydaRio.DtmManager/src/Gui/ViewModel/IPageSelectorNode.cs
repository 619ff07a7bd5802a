using System;
using System.Windows;

namespace SydaRio.DtmManager.Gui.ViewModel
{
  /// <summary>
  /// Declaring a node inside <see cref="IPageSelector"/> instance.
  /// </summary>
  public interface IPageSelectorNode
  {
    /// <summary>
    /// Represents the corresponding user control for this node.
    /// </summary>
    Type PageControlType { get; }

    /// <summary>
    /// Represents the viewmodel for the corresponding user control for this node.
    /// </summary>
    PageViewModel PageViewModel { get; }

    /// <summary>
    /// Indicates if this node is selected.
    /// </summary>
    bool IsSelected { get; set; }

    /// <summary>
    /// Separate from IsSelected, so a node can be hidden while its state is kept.
    /// </summary>
    bool Visible { get; set; }
  }
}
