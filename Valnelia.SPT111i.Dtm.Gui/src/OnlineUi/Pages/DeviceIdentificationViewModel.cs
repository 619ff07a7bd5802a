/*
 * Builds an online page listing device identification values: the minimum preamble count and three
 * revision levels as byte fields, and the device ID as a UInt32 field. Controls are created in
 * CreateControlData, refreshed when the page control loads, and reread from the data set on each
 * offline data update. The page summary is refreshed at initialization.
 */
using Fdt;
using Fdt.Dtm;
using SydaRio.DtmManager.DtmUiMessages;
using SydaRio.DtmManager.Gui.ViewModel;
using SydaRio.DtmManager.ParameterExposure;

namespace Valnelia.SPT111i.Dtm.Gui.OnlineUi.Pages
{
    public class DeviceIdentificationViewModel : PageViewModel
    {
        protected override void CustomInitialize()
        {
            RefreshPageSummaryState();
        }

        public override void PageControlLoaded()
        {
            base.PageControlLoaded();
            RefreshControlData();
        }

        protected override void CreateControlData()
        {
            // Revision and preamble values are single bytes in the online dataset, so they are shown
            // as byte numbers.
            ControlData.Add(new TextBoxControlViewModel("MinNumberPreambles", TextBoxType.Byte));
            ControlData.Add(new TextBoxControlViewModel("DeviceHartRevision", TextBoxType.Byte));
            ControlData.Add(new TextBoxControlViewModel("DeviceRevision", TextBoxType.Byte));
            ControlData.Add(new TextBoxControlViewModel("DeviceSoftwareRevision", TextBoxType.Byte));
            // Unlike the byte fields above, the device ID is entered and shown as a UInt32.
            ControlData.Add(new TextBoxControlViewModel("DeviceId", TextBoxType.UInt32));
        }

        #region McpControlViewModels
        /// <summary>
        /// Property names differ from the control IDs, and each lookup depends only on the ID
        /// string registered in CreateControlData, such as "MinNumberPreambles" and
        /// "DeviceHartRevision".
        /// </summary>
        public TextBoxControlViewModel MinimumNumberPreambles =>
            GetControlById<TextBoxControlViewModel>("MinNumberPreambles");
        
        public TextBoxControlViewModel HartRevisionLevel => GetControlById<TextBoxControlViewModel>("DeviceHartRevision");

        public TextBoxControlViewModel DeviceRevisionLevel => GetControlById<TextBoxControlViewModel>("DeviceRevision");

        public TextBoxControlViewModel DeviceSoftwareRevisionLevel => GetControlById<TextBoxControlViewModel>("DeviceSoftwareRevision");

        public TextBoxControlViewModel DeviceId => GetControlById<TextBoxControlViewModel>("DeviceId");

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
    }
}
