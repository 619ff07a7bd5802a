/*
 * Serves as the fix current page's code-behind: its two button handlers cast the DataContext to
 * FixCurrentViewModel and call RequestFixCurrent or ExitFixedCurrent.
 */
using System.Windows;
using System.Windows.Controls;
using Valnelia.SPT111i.Dtm.Gui.OnlineUi.Pages;

namespace Valnelia.SPT111i.Dtm.Gui.Views
{
    public partial class FixCurrentView : UserControl
    {
        public FixCurrentView()
        {
            InitializeComponent();
        }

        private void HandleRequestFixCurrent(object sender, RoutedEventArgs e)
        {
            ((FixCurrentViewModel)DataContext).RequestFixCurrent();
        }

        private void HandleExitFixedCurrent(object sender, RoutedEventArgs e)
        {
            ((FixCurrentViewModel)DataContext).ExitFixedCurrent();
        }
    }
}
