/*
 * Flags enum, so scopes combine: Root | Descendent equals 3, covering both.
 */
using System;

namespace SydaRio.DtmManager.Gui.ViewModel
{
  [Flags]
  public enum NodeScope
  {
    Root = 1,
    Descendent = 2
  }
}
