/*
 * Serves as the generic parameter page's code-behind: each control's focus events run
 * GotFocusCommand or LostFocusCommand of the ParameterControlViewModel in the sender's own
 * DataContext, not the page's.
 */
using System.Windows;
using System.Windows.Controls;
using SydaRio.DtmManager.Gui.ViewModel;

namespace Valnelia.SPT111i.Dtm.Gui.Views
{
    public partial class ParameterPageView : UserControl
    {
        public ParameterPageView()
        {
            InitializeComponent();
        }

        private void HandleGotFocus(object sender, RoutedEventArgs e)
        {
            ((ParameterControlViewModel)((FrameworkElement)sender).DataContext).GotFocusCommand.Execute(null);
        }

        private void HandleLostFocus(object sender, RoutedEventArgs e)
        {
            ((ParameterControlViewModel)((FrameworkElement)sender).DataContext).LostFocusCommand.Execute(null);
        }
    }
}
