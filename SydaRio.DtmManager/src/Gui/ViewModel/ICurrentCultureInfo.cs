using System;
using System.Globalization;

namespace SydaRio.DtmManager.Gui.ViewModel
{
  /// <summary>
  /// Notifies the clients could get the current culture info.
  /// </summary>
  public interface ICurrentCultureInfo
  {
    /// <summary>Occurs when the current culture is changed.</summary>
    event EventHandler CurrentCultureChanged;

    /// <summary>Gets the current culture.</summary>
    CultureInfo CurrentCulture { get; }
  }
}
