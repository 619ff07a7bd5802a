using Fdt;
using Fdt.Dtm;
using SydaRio.DtmManager.DtmUiMessages;
using SydaRio.DtmManager.Gui.ViewModel;
using SydaRio.DtmManager.ParameterExposure;

namespace Valnelia.SPT111i.Dtm.Gui.OnlineUi.Pages
{
    /// <summary>
    /// Page that shows the sensor limits, minimum span, units and serial number read from the
    /// device.
    /// </summary>
    public class SensorLimitsViewModel : PageViewModel
    {
        #region BaseClass overrides
		protected override void CustomInitialize()
		{
			base.RefreshPageSummaryState(); //send get status to DTM Frame/UI
		}

        public override void PageControlLoaded()
		{
			base.PageControlLoaded(); //call to framework package
            // Reads from the device each time the page loads so the limits reflect the connected
            // device.
            RefreshControlData(DataSource.FromDevice); //Read Sensor Limits already on load
		}

		/// <summary>
		/// Apply Control Data updates to the Control References
		/// </summary>
		protected override void CreateControlData()
		{
            // Each id must match the string used by its property getter below.
            this.ControlData.Add(new ComboBoxControlViewModel("TransducerUnitsCode"));
			this.ControlData.Add(new TextBoxControlViewModel("TransducerUpperLimit", TextBoxType.Float));
			this.ControlData.Add(new TextBoxControlViewModel("TransducerLowerLimit", TextBoxType.Float));
			this.ControlData.Add(new TextBoxControlViewModel("TransducerMinimumSpan", TextBoxType.Float));
			this.ControlData.Add(new TextBoxControlViewModel("TransducerSerialNumber", TextBoxType.Integer));
		}

        public ComboBoxControlViewModel TransducerUnitsCode
		{
			get { return this.GetControlById<ComboBoxControlViewModel>("TransducerUnitsCode"); }
		}

		public TextBoxControlViewModel TransducerUpperLimit
		{
			get { return this.GetControlById<TextBoxControlViewModel>("TransducerUpperLimit"); }
		}

		public TextBoxControlViewModel TransducerLowerLimit
		{
			get { return this.GetControlById<TextBoxControlViewModel>("TransducerLowerLimit"); }
		}

		public TextBoxControlViewModel TransducerMinimumSpan
		{
			get { return this.GetControlById<TextBoxControlViewModel>("TransducerMinimumSpan"); }
		}

		public TextBoxControlViewModel TransducerSerialNumber
		{
			get { return this.GetControlById<TextBoxControlViewModel>("TransducerSerialNumber"); }
		}

		/// <summary>
		/// Handles DTM specific event messages
		/// Behaviour in case Event messages are received is either a direct change of a view's state or a request of parameters and changes of the views state in the handler of the parameter response.
		/// It is up to DTM vendor to decide what is appropriated in his special case.
		/// </summary>
		protected override void HandleDtmSpecificEvent(FdtList<DtmEventMessage> eventMessages)
		{
			base.HandleDtmSpecificEvent(eventMessages); //call to framework package

            foreach (DtmEventMessage eventMessage in eventMessages)
			{
				if (eventMessage is OfflineDataUpdateMessage)
				{
					base.RefreshControlData(DataSource.FromDataSet);
				}
			}
		}

		protected override void HandleGetControlDataResponse(GetControlDataResponse controlDataResponse)
		{
			base.HandleGetControlDataResponse(controlDataResponse);
			// Upper limit, lower limit and minimum span share the sensor unit; it is set after the
			// base handler so the caption belongs to the value just read, and it assumes a unit is
			// selected.
			TransducerUpperLimit.Unit = TransducerLowerLimit.Unit = TransducerMinimumSpan.Unit = TransducerUnitsCode.SelectedValue.Caption;
        }

		#endregion
    }
}
