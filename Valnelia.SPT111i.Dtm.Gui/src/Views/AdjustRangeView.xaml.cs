/*
 * Serves as the range adjustment page's code-behind: its two button handlers pass straight to the
 * AdjustRangeViewModel in DataContext, one setting the upper range value and one the lower.
 */
using System.Windows;
using System.Windows.Controls;
using Valnelia.SPT111i.Dtm.Gui.OnlineUi.Pages;

namespace Valnelia.SPT111i.Dtm.Gui.Views
{
    public partial class AdjustRangeView : UserControl
    {
        public AdjustRangeView()
        {
            InitializeComponent();
        }

        private void HandleSetUpperRangeValue(object sender, RoutedEventArgs e)
        {
            ((AdjustRangeViewModel)DataContext).SetUpperRangeValue();
        }

        private void HandleSetLowerRangeValue(object sender, RoutedEventArgs e)
        {
            ((AdjustRangeViewModel)DataContext).SetLowerRangeValue();
        }
    }
}
