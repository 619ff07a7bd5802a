/*
 * Builds an online page for the primary variable's upper and lower range values and their units,
 * with commands that set either range value on the device. The two range text boxes take the
 * caption of the selected units as their unit label, updated whenever control data changes. Each
 * set command is followed by a refresh read from the device, while offline data updates reread the
 * data set.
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
    public class AdjustRangeViewModel : PageViewModel
    {

        protected override void CreateControlData()
        {
            ControlData.Add(new TextBoxControlViewModel("PrimaryVariableUpperRange", TextBoxType.Float));
            ControlData.Add(new TextBoxControlViewModel("PrimaryVariableLowerRange", TextBoxType.Float));
            ControlData.Add( new ComboBoxControlViewModel("RangeUnitsCode"));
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
        public TextBoxControlViewModel UpperRange =>
            GetControlById<TextBoxControlViewModel>("PrimaryVariableUpperRange");

        public TextBoxControlViewModel LowerRange => GetControlById<TextBoxControlViewModel>("PrimaryVariableLowerRange");
        public ComboBoxControlViewModel RangeUnitsCode => GetControlById<ComboBoxControlViewModel>("RangeUnitsCode");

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
        /// After the base handler runs, the caption of the selected units is copied into both range
        /// boxes, so the upper and lower range always carry the same unit label.
        /// </summary>
        protected override void HandleControlDataChangedEvent(OnlineParametersChangedEventData eventData)
        {
            base.HandleControlDataChangedEvent(eventData);
            UpperRange.Unit = LowerRange.Unit = RangeUnitsCode.SelectedValue.Caption;
        }

        /// <summary>
        /// The refresh is requested after the command is sent and uses DataSource.FromDevice, so it
        /// reads the device rather than the data set.
        /// </summary>
        public void SetUpperRangeValue()
        {
            SendRequestMessages(new FdtList<DtmRequestMessage> { new SendCommandRequest(GetInvokeId(), ShortAddressCommandCodes.SetUpperRangeValue) });
            RefreshControlData(DataSource.FromDevice);
        }

        public void SetLowerRangeValue()
        {
            SendRequestMessages(new FdtList<DtmRequestMessage> { new SendCommandRequest(GetInvokeId(), ShortAddressCommandCodes.SetLowerRangeValue) });
            RefreshControlData(DataSource.FromDevice);
        }
    }
}
