/*
 * Offline page view model for the upper and lower range values and their units code. Besides the
 * load and offline-update refreshes it shares with the other offline pages, it copies the selected
 * units caption onto both range text boxes each time control data changes, so both boxes show the
 * unit currently chosen.
 */
using SydaRio.DtmManager;
using SydaRio.DtmManager.DtmUiMessages;
using SydaRio.DtmManager.Gui.ViewModel;
using SydaRio.DtmManager.ParameterExposure;
using Fdt;
using Fdt.Dtm;

namespace Valnelia.SPT111i.Dtm.Gui.OfflineUi.Pages
{
	public class AdjustRangeOfflineViewModel : PageViewModel
	{
		/// <summary>
		/// These properties drop the "PrimaryVariable" prefix of the ids they look up, and those
		/// ids must match the ones added in CreateControlData.
		/// </summary>
		public TextBoxControlViewModel UpperRange
		{
			get { return GetControlById<TextBoxControlViewModel>("PrimaryVariableUpperRange"); }
		}
		public TextBoxControlViewModel LowerRange
		{
			get { return GetControlById<TextBoxControlViewModel>("PrimaryVariableLowerRange"); }
		}
		public ComboBoxControlViewModel RangeUnitsCode
		{
			get { return GetControlById<ComboBoxControlViewModel>("RangeUnitsCode"); }
		}

		protected override void CreateControlData()
		{
			ControlData.Add(new TextBoxControlViewModel("PrimaryVariableUpperRange", TextBoxType.Float));
			ControlData.Add(new TextBoxControlViewModel("PrimaryVariableLowerRange", TextBoxType.Float));
			ControlData.Add(new ComboBoxControlViewModel("RangeUnitsCode"));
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

		protected override void HandleControlDataChangedEvent(OnlineParametersChangedEventData eventData)
		{
			base.HandleControlDataChangedEvent(eventData);
			// Runs after the base handling, and the chained assignment gives both boxes the same
			// caption: choosing a unit captioned "bar" labels both the upper and the lower range
			// "bar".
			UpperRange.Unit = LowerRange.Unit = RangeUnitsCode.SelectedValue.Caption;
		}
	}
}
