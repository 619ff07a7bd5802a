/*
 * Holds, as settable properties, a control type, its view model, and visibility and stretch flags
 * for an overlay.
 */
namespace SydaRio.DtmManager.Gui.ViewModel
{
    using System;
    
    public class OverlayControlViewModel : ViewModelElement
    {
        public Type ControlType { get; set; }
        public Object ViewModel { get; set; }

        public System.Boolean Visible { get; set; }

        public System.Boolean Stretch { get; set; }
    }
}
