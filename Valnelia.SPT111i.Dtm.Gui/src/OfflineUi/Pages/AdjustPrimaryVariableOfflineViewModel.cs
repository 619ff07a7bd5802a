/*
 * Offline page view model holding a single units combo box, registered under
 * "PrimaryVariableUnitsCode" and read back by the same id. Its value is reloaded from
 * DataSource.FromDevice when the page control loads and for every offline data update message the
 * DTM sends.
 */
using SydaRio.DtmManager;
using SydaRio.DtmManager.DtmUiMessages;
using SydaRio.DtmManager.Gui.ViewModel;
using SydaRio.DtmManager.ParameterExposure;
using Fdt;
using Fdt.Dtm;

namespace Valnelia.SPT111i.Dtm.Gui.OfflineUi.Pages
{
	public class AdjustPrimaryVariableOfflineViewModel : PageViewModel
	{
		public ComboBoxControlViewModel PrimaryVariableUnitsCode
		{
			get { return GetControlById<ComboBoxControlViewModel>("PrimaryVariableUnitsCode"); }
		}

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
			RefreshControlData(DataSource.FromDevice);
		}

		protected override void HandleDtmSpecificEvent(FdtList<DtmEventMessage> eventMessages)
		{
			base.HandleDtmSpecificEvent(eventMessages);

			foreach (DtmEventMessage eventMessage in eventMessages)
			{
				// A batch holding several update messages triggers one refresh per message; other
				// message types get only the base handling.
				if(eventMessage is OfflineDataUpdateMessage)
					RefreshControlData(DataSource.FromDevice);
			}
		}
	}
}
