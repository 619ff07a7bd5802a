using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Gui;
using SydaRio.DtmManager.Gui.Controls;
using SydaRio.DtmManager.Gui.ViewModel;
using Valnelia.SPT111i.Dtm.Gui.OfflineUi.Pages;
using Valnelia.SPT111i.Dtm.Gui.OnlineUi.Pages;
using Valnelia.SPT111i.Dtm.Gui.Resources;
using Valnelia.SPT111i.Dtm.Gui.Views;

namespace Valnelia.SPT111i.Dtm.Gui.OnlineUi
{
    /// <summary>
    /// UI function 6 (Constants.OnlineParameterUiFunctionId): the online parameters.
    /// </summary>
    public class OnlineParameterUiFunction : ParameterUiFunction
    {
        protected override DtmUiViewModel CreateViewModel()
        {
            return new OnlineUiViewModel(this);
        }
    }

    /// <summary>
    /// The online parameter pages. On opening, the DTM reads the device into its online dataset
    /// (initial upload) while a progress page is shown.
    /// </summary>
    public class OnlineUiViewModel : ParameterUiViewModel
    {
        public OnlineUiViewModel(IUiFunctionState uiFunctionState)
            : base(uiFunctionState)
        {
        }

        protected override void CreateResourceTranslators()
        {
            // The texts of MessageTokens (the fix current confirmation).
            AddResourceTranslator(new ResXResourceTranslator(string.Empty, typeof(TextResources)));
        }

        protected override void CreatePageViewModels()
        {
            AddPage("Device Identification", new DeviceIdentificationViewModel());
            AddPage("Device Data", new DeviceDataViewModel());
            // There is no online tags page of its own; the offline one reads the tag from the device.
            AddPage("Tags", new TagsOfflineViewModel());
            AddPage("Adjust Primary Variable", new AdjustPrimaryVariableViewModel(), typeof(AdjustPrimaryVariableView));
            AddPage("Adjust Range", new AdjustRangeViewModel(), typeof(AdjustRangeView));
            AddPage("Adjust Output", new AdjustOutputViewModel());
            AddPage("Sensor Limits", new SensorLimitsViewModel());
            AddPage("Monitor Primary Variable", new MonitorPrimaryVariableViewModel());
            AddPage("Multidrop", new MultidropViewModel());
            AddPage("Device Management", new DeviceManagementViewModel(), typeof(DeviceManagementView));
            AddPage("Fix Current", new FixCurrentViewModel(), typeof(FixCurrentView));
        }

        protected override void ConfigInitialUpload()
        {
            SetInitialUploadProgressView(typeof(InitialUploadProgressView), new InitialUploadProgressViewModel());
        }
    }
}
