/*
 * Serves as the primary variable adjustment page's code-behind: its zero button handler casts the
 * DataContext to AdjustPrimaryVariableViewModel and calls SetPrimaryVariableZero.
 */
using System.Windows;
using System.Windows.Controls;
using Valnelia.SPT111i.Dtm.Gui.OnlineUi.Pages;

namespace Valnelia.SPT111i.Dtm.Gui.Views
{
    public partial class AdjustPrimaryVariableView : UserControl
    {
        public AdjustPrimaryVariableView()
        {
            InitializeComponent();
        }

        private void HandleSetPrimaryVariableZero(object sender, RoutedEventArgs e)
        {
            ((AdjustPrimaryVariableViewModel)DataContext).SetPrimaryVariableZero();
        }
    }
}
