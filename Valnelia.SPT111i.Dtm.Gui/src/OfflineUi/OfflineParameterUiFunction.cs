/*
 * Provides the offline parameter UI function: it creates an OfflineUiViewModel over itself, and
 * that view model fills the page selector with six offline pages.
 */
using SydaRio.DtmManager.Gui;
using SydaRio.DtmManager.Gui.ViewModel;
using Valnelia.SPT111i.Dtm.Gui.OfflineUi.Pages;

namespace Valnelia.SPT111i.Dtm.Gui.OfflineUi
{
    /// <summary>
    /// UI function 5 (Constants.OfflineParameterUiFunctionId): the offline parameters.
    /// </summary>
    public class OfflineParameterUiFunction : ParameterUiFunction
    {
        protected override DtmUiViewModel CreateViewModel()
        {
            return new OfflineUiViewModel(this);
        }
    }

    /// <summary>
    /// The offline parameter pages; they read and write the DTM's offline dataset.
    /// </summary>
    public class OfflineUiViewModel : ParameterUiViewModel
    {
        public OfflineUiViewModel(IUiFunctionState uiFunctionState)
            : base(uiFunctionState)
        {
        }

        /// <summary>
        /// The order of these calls is the page selector order, and Device Data, added first, is
        /// the page selected on opening.
        /// </summary>
        protected override void CreatePageViewModels()
        {
            AddPage("Device Data", new DeviceDataOfflineViewModel());
            AddPage("Tags", new TagsOfflineViewModel());
            AddPage("Adjust Primary Variable", new AdjustPrimaryVariableOfflineViewModel());
            AddPage("Adjust Range", new AdjustRangeOfflineViewModel());
            AddPage("Adjust Output", new AdjustOutputOfflineViewModel());
            AddPage("Multidrop", new MultidropOfflineViewModel());
        }
    }
}
