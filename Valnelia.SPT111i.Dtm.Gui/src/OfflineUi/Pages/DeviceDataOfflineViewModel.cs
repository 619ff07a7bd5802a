/*
 * Offline page view model for descriptive device data: a descriptor and a message as text, an
 * assembly number as an unsigned 32-bit value, and a date. Each text box is created with the type
 * that matches its value and is looked up by id through the getters. All of them are refreshed
 * from DataSource.FromDevice on page load and on every offline data update message.
 */
using SydaRio.DtmManager;
using SydaRio.DtmManager.DtmUiMessages;
using SydaRio.DtmManager.Gui.ViewModel;
using SydaRio.DtmManager.ParameterExposure;
using Fdt;
using Fdt.Dtm;


namespace Valnelia.SPT111i.Dtm.Gui.OfflineUi.Pages
{
	public class DeviceDataOfflineViewModel : PageViewModel
	{
		public TextBoxControlViewModel Descriptor
		{
			get { return GetControlById<TextBoxControlViewModel>("Descriptor"); }
		}
		public TextBoxControlViewModel DeviceMessage
		{
			get { return GetControlById<TextBoxControlViewModel>("DeviceMessage"); }
		}
		/// <summary>
		/// Looks up "AssemblyNumber" rather than the property name, so only that id string has to
		/// match the one registered in CreateControlData.
		/// </summary>
		public TextBoxControlViewModel FinalAssemblyNumber
		{
			get { return GetControlById<TextBoxControlViewModel>("AssemblyNumber"); }
		}
		public TextBoxControlViewModel Date
		{
			get { return GetControlById<TextBoxControlViewModel>("Date"); }
		}

		protected override void CreateControlData()
		{
			ControlData.Add(new TextBoxControlViewModel("Descriptor", TextBoxType.Text));
			ControlData.Add(new TextBoxControlViewModel("DeviceMessage", TextBoxType.Text));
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
