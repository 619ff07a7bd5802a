/*
 * Offline page view model for a float damping value and a transfer-function code choice.
 * CreateControlData registers both controls by id, and the getters fetch them back by those same
 * ids. Control data is reloaded from DataSource.FromDevice when the page control loads and
 * whenever the DTM reports an offline data update, while initialization refreshes only the page
 * summary state.
 */
using SydaRio.DtmManager;
using SydaRio.DtmManager.DtmUiMessages;
using SydaRio.DtmManager.Gui.ViewModel;
using SydaRio.DtmManager.ParameterExposure;
using Fdt;
using Fdt.Dtm;

namespace Valnelia.SPT111i.Dtm.Gui.OfflineUi.Pages
{
	public class AdjustOutputOfflineViewModel : PageViewModel
	{
		public TextBoxControlViewModel PrimaryVariableDamping
		{
			get { return GetControlById<TextBoxControlViewModel>("PrimaryVariableDamping"); }
		}

		/// <summary>
		/// The lookup id is "PrimaryVariableTransferFunctionCode", not the property name, so it
		/// must stay equal to the id registered in CreateControlData.
		/// </summary>
		public ComboBoxControlViewModel TransferFunctionCode
		{
			get { return GetControlById<ComboBoxControlViewModel>("PrimaryVariableTransferFunctionCode"); }
		}

		protected override void CreateControlData()
		{
			ControlData.Add(new TextBoxControlViewModel("PrimaryVariableDamping", TextBoxType.Float));
			ControlData.Add(new ComboBoxControlViewModel("PrimaryVariableTransferFunctionCode"));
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
				if(eventMessage is OfflineDataUpdateMessage)
					RefreshControlData(DataSource.FromDevice);
			}
		}
	}
}
