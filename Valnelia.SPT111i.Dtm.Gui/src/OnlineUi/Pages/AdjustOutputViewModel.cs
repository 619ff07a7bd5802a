/*
 * Builds an online page that edits three output settings: one float text box and two combo boxes,
 * each registered under a parameter ID. The page summary is refreshed at initialization. Control
 * values are refreshed when the page control loads, and they are reread from the data set whenever
 * an offline data update arrives.
 */
using Fdt;
using Fdt.Dtm;
using SydaRio.DtmManager.DtmUiMessages;
using SydaRio.DtmManager.Gui.ViewModel;
using SydaRio.DtmManager.ParameterExposure;

namespace Valnelia.SPT111i.Dtm.Gui.OnlineUi.Pages
{
    public class AdjustOutputViewModel : PageViewModel
    {

        /// <summary>
        /// The ID strings registered here must match the ones the properties below pass to
        /// GetControlById, or those lookups will not find the control.
        /// </summary>
        protected override void CreateControlData()
        {
            ControlData.Add(new TextBoxControlViewModel("PrimaryVariableDamping", TextBoxType.Float));
            ControlData.Add(new ComboBoxControlViewModel("PrimaryVariableTransferFunctionCode"));
            ControlData.Add(new ComboBoxControlViewModel("PrimaryVariableAlarmCode"));
        }

        protected override void CustomInitialize()
        {
            RefreshPageSummaryState();
        }

        public override void PageControlLoaded()
        {
            base.PageControlLoaded();
            RefreshControlData();
        }

        #region McpControlViewModels
        public TextBoxControlViewModel PrimaryVariableDamping =>
            GetControlById<TextBoxControlViewModel>("PrimaryVariableDamping");

        public ComboBoxControlViewModel TransferFunctionCode => GetControlById<ComboBoxControlViewModel>("PrimaryVariableTransferFunctionCode");

        public ComboBoxControlViewModel PrimaryVariableAlarmCode => GetControlById<ComboBoxControlViewModel>("PrimaryVariableAlarmCode");

        #endregion

        /// <summary>
        /// Base handling runs first, and a batch holding several offline updates triggers one
        /// data-set refresh for each update.
        /// </summary>
        protected override void HandleDtmSpecificEvent(FdtList<DtmEventMessage> eventMessages)
        {
            base.HandleDtmSpecificEvent(eventMessages);
            foreach(var dtmEvent in eventMessages)
            {
                if (dtmEvent is OfflineDataUpdateMessage)
                {
                    RefreshControlData(DataSource.FromDataSet);
                }
            }
        }
    }
}
