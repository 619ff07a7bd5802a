/*
 * Builds an online page showing four device data fields as text boxes: two plain text fields, an
 * assembly number typed as UInt32 and a date typed as DateTime. The page summary is refreshed at
 * initialization, values refresh when the page control loads, and an offline data update rereads
 * them from the data set.
 */
using Fdt;
using Fdt.Dtm;
using SydaRio.DtmManager.DtmUiMessages;
using SydaRio.DtmManager.Gui.ViewModel;
using SydaRio.DtmManager.ParameterExposure;

namespace Valnelia.SPT111i.Dtm.Gui.OnlineUi.Pages
{
    public class DeviceDataViewModel : PageViewModel
    {
        protected override void CreateControlData()
        {
            ControlData.Add(new TextBoxControlViewModel("Descriptor"));
            ControlData.Add(new TextBoxControlViewModel("DeviceMessage"));
            // The ID registered here is "AssemblyNumber", and the FinalAssemblyNumber property
            // below must look up this same string.
            ControlData.Add(new TextBoxControlViewModel("AssemblyNumber", TextBoxType.UInt32));
            ControlData.Add(new TextBoxControlViewModel("Date", TextBoxType.DateTime));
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
        public TextBoxControlViewModel Descriptor =>
            GetControlById<TextBoxControlViewModel>("Descriptor");

        public TextBoxControlViewModel DeviceMessage => GetControlById<TextBoxControlViewModel>("DeviceMessage");

        public TextBoxControlViewModel FinalAssemblyNumber => GetControlById<TextBoxControlViewModel>("AssemblyNumber");

        public TextBoxControlViewModel Date => GetControlById<TextBoxControlViewModel>("Date");

        #endregion

        /// <summary>
        /// Each offline update in the batch causes its own data-set refresh, while other event
        /// types get only the base handling.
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
