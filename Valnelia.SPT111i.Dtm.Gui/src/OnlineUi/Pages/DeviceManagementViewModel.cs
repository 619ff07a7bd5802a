/*
 * Builds an online page for the write-protect setting and two device commands, one resetting the
 * device and one resetting its configuration-changed flag. The combo box refreshes when the page
 * control loads and is reread from the data set after offline updates.
 */
using Fdt;
using Fdt.Dtm;
using SydaRio.DtmManager.DtmUiMessages;
using SydaRio.DtmManager.Gui.ViewModel;
using SydaRio.DtmManager.ParameterExposure;
using Valnelia.MST885i.Dtm.Shared.Codes;
using Valnelia.MST885i.Dtm.Shared.UiMessages;

namespace Valnelia.SPT111i.Dtm.Gui.OnlineUi.Pages
{
    public class DeviceManagementViewModel : PageViewModel
    {

        protected override void CreateControlData()
        {
            ControlData.Add(new ComboBoxControlViewModel("WriteProtectCode"));
        }

        protected override void CustomInitialize()
        {
            RefreshPageSummaryState();
        }

        /// <summary>
        /// The base load handling runs before the refresh, and the refresh here passes no data
        /// source.
        /// </summary>
        public override void PageControlLoaded()
        {
            base.PageControlLoaded();
            RefreshControlData();
        }

        #region McpControlViewModels
        public ComboBoxControlViewModel WriteProtectCode =>
            GetControlById<ComboBoxControlViewModel>("WriteProtectCode");

        #endregion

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

        /// <summary>
        /// Each command is sent as a one-item request list with its own invoke ID from GetInvokeId,
        /// and neither method refreshes the control data afterwards.
        /// </summary>
        public void ResetDevice()
        {
            SendRequestMessages(new FdtList<DtmRequestMessage> { new SendCommandRequest(GetInvokeId(), ShortAddressCommandCodes.ResetDevice) });
        }

        public void ResetConfigurationChangedFlag()
        {
            SendRequestMessages(new FdtList<DtmRequestMessage> { new SendCommandRequest(GetInvokeId(), ShortAddressCommandCodes.ResetConfigurationChangedFlag) });
        }
    }
}
