/*
 * Property-changing event data with a settable ChangingAccepted flag, initialised to true, which
 * handlers may set to false.
 */
using System.ComponentModel;

namespace SydaRio.DtmManager.Gui.ViewModel
{
    public class ViewModelElementChangingEventArgs : PropertyChangingEventArgs
    {
        public ViewModelElementChangingEventArgs(string propertyName)
            : base(propertyName)
        {
            ChangingAccepted = true;
        }

        public bool ChangingAccepted
        {
            get;
            set;
        }
    }
}
