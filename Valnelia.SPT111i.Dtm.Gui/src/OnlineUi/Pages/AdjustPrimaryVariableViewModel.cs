/*
 * Builds an online page holding the primary variable units combo box and offering a command to
 * zero the primary variable. Controls refresh when the page control loads and are reread from the
 * data set after each offline data update.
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
    public class AdjustPrimaryVariableViewModel : PageViewModel
    {

        protected override void CreateControlData()
        {
            ControlData.Add(new ComboBoxControlViewModel("PrimaryVariableUnitsCode"));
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
        public ComboBoxControlViewModel PrimaryVariableUnitsCode => GetControlById<ComboBoxControlViewModel>("PrimaryVariableUnitsCode");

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
        /// Sends a single command request tagged with a fresh invoke ID. Unlike the range commands,
        /// no control refresh follows, so displayed values change only on a later update or reload.
        /// </summary>
        public void SetPrimaryVariableZero()
        {
            SendRequestMessages(new FdtList<DtmRequestMessage> { new SendCommandRequest(GetInvokeId(), ShortAddressCommandCodes.SetPrimaryVariableZero) });
        }
    }
}
