/*
 * Shows a parameter UI function, whose view model ParameterUiFunction sets as DataContext.
 */
using System.Windows.Controls;

namespace Valnelia.SPT111i.Dtm.Gui.Views
{
    public partial class DtmUiView : UserControl
    {
        public DtmUiView()
        {
            InitializeComponent();
        }
    }
}
