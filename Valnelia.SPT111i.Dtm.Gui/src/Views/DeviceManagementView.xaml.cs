/*
 * Serves as the device management page's code-behind: its handlers cast the DataContext to
 * DeviceManagementViewModel and call ResetDevice or ResetConfigurationChangedFlag, so the page
 * needs that view model as its DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using Valnelia.SPT111i.Dtm.Gui.OnlineUi.Pages;

namespace Valnelia.SPT111i.Dtm.Gui.Views
{
    public partial class DeviceManagementView : UserControl
    {
        public DeviceManagementView()
        {
            InitializeComponent();
        }

        private void HandleResetDevice(object sender, RoutedEventArgs e)
        {
            ((DeviceManagementViewModel)DataContext).ResetDevice();
        }

        private void HandleResetConfigurationChangedFlag(object sender, RoutedEventArgs e)
        {
            ((DeviceManagementViewModel)DataContext).ResetConfigurationChangedFlag();
        }
    }
}
