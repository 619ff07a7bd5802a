/*
 * Offline page view model for the polling address, shown as a combo box registered and fetched
 * under the id "PollingAddress". It follows the same refresh sequence as the other offline pages:
 * page summary state on initialization, then control data from DataSource.FromDevice on load and
 * on each offline data update.
 */
using SydaRio.DtmManager;
using SydaRio.DtmManager.DtmUiMessages;
using SydaRio.DtmManager.Gui.ViewModel;
using SydaRio.DtmManager.ParameterExposure;
using Fdt;
using Fdt.Dtm;

namespace Valnelia.SPT111i.Dtm.Gui.OfflineUi.Pages
{
	public class MultidropOfflineViewModel : PageViewModel
	{
		public ComboBoxControlViewModel PollingAddress
		{
			get { return GetControlById<ComboBoxControlViewModel>("PollingAddress"); }
		}

		protected override void CreateControlData()
		{
			ControlData.Add(new ComboBoxControlViewModel("PollingAddress"));
		}

		protected override void CustomInitialize()
		{
			RefreshPageSummaryState();
		}

		public override void PageControlLoaded()
		{
			base.PageControlLoaded();
			RefreshControlData(DataSource.FromDevice);
		}

		protected override void HandleDtmSpecificEvent(FdtList<DtmEventMessage> eventMessages)
		{
			base.HandleDtmSpecificEvent(eventMessages);

			foreach (DtmEventMessage eventMessage in eventMessages)
			{
				if (eventMessage is OfflineDataUpdateMessage)
					RefreshControlData(DataSource.FromDevice);
			}
		}
	}
}
