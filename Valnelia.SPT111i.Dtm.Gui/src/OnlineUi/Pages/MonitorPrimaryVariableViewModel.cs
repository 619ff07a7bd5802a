using Fdt;
using Fdt.Dtm;
using SydaRio.DtmManager.DtmUiMessages;
using SydaRio.DtmManager.Gui.ViewModel;
using SydaRio.DtmManager.ParameterExposure;
using System.Timers;

namespace Valnelia.SPT111i.Dtm.Gui.OnlineUi.Pages
{
    /// <summary>
    /// Live view of the primary variable, its unit, loop current and percent of range, reread from
    /// the device at a fixed interval while the page is shown.
    /// </summary>
    public class MonitorPrimaryVariableViewModel : PageViewModel
    {
        public System.Timers.Timer MonitorPVandCurrentTimer;
        /// <summary>
        /// Only read when the timer is created, so later changes do not alter the polling rate.
        /// </summary>
        public uint MonitorationIntervalInMs { get; set; } = 4000; // 4s

		#region BaseClass overrides
		protected override void CustomInitialize()
		{
			base.RefreshPageSummaryState(); //send get status to DTM Frame/UI

            SetupTimer();
		}

        private void SetupTimer()
        {
            // Keeps a repeated initialize from adding a second timer and a second Elapsed
            // subscription.
            if (MonitorPVandCurrentTimer != null) return;

            MonitorPVandCurrentTimer = new System.Timers.Timer(MonitorationIntervalInMs);
            MonitorPVandCurrentTimer.Enabled = false;

            //Register for the elapsed event
            MonitorPVandCurrentTimer.Elapsed += (o, e) => RefreshControlData(DataSource.FromDevice);
        }

        public override void PageControlLoaded()
		{
			base.PageControlLoaded(); //call to framework package

            // Depends on CustomInitialize having created the timer before the page loads.
            MonitorPVandCurrentTimer.Enabled = true;
        }

		public override void PageControlUnloaded()
		{
			base.PageControlUnloaded(); //call to framework package

            MonitorPVandCurrentTimer.Enabled = false;
        }


		/// <summary>
		/// Apply Control Data updates to the Control References
		/// </summary>
		protected override void CreateControlData()
		{
			// These ids must match the strings used by the property getters below.
			this.ControlData.Add(new ComboBoxControlViewModel("PrimaryVariableUnitsCodeDynamic"));
			this.ControlData.Add(new TextBoxControlViewModel("PrimaryVariableDynamic", TextBoxType.Float));
			this.ControlData.Add(new TextBoxControlViewModel("PrimaryVariableLoopCurrentDynamic", TextBoxType.Float));
			this.ControlData.Add(new TextBoxControlViewModel("PrimaryVariablePercentOfRange", TextBoxType.Float));
        }

        /// <summary>
        /// Primary Variable
        /// </summary>
        public TextBoxControlViewModel PrimaryVariable
		{
			get { return this.GetControlById<TextBoxControlViewModel>("PrimaryVariableDynamic"); }
		}

		/// <summary>
		/// Primary Variable units
		/// </summary>
		public ComboBoxControlViewModel PrimaryVariableUnitsCode
		{
			get { return this.GetControlById<ComboBoxControlViewModel>("PrimaryVariableUnitsCodeDynamic"); }
		}

		/// <summary>
		/// Primary Variable Loop Current
		/// </summary>
		public TextBoxControlViewModel PrimaryVariableLoopCurrent
		{
			get { return this.GetControlById<TextBoxControlViewModel>("PrimaryVariableLoopCurrentDynamic"); }
		}
		/// <summary>
		/// Primary Variable Percent of Range
		/// </summary>
		public TextBoxControlViewModel PrimaryVariablePercentOfRange
		{
			get { return this.GetControlById<TextBoxControlViewModel>("PrimaryVariablePercentOfRange"); }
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

        protected override void HandleGetControlDataResponse(SydaRio.DtmManager.DtmUiMessages.GetControlDataResponse controlDataResponse)
        {
			base.HandleGetControlDataResponse(controlDataResponse);
            // The unit label is copied after the base handler has updated the combobox, so it
            // shows the selection just read; it assumes a value is selected.
            PrimaryVariable.Unit = PrimaryVariableUnitsCode.SelectedValue.Caption; //Update PV unit label to current text of the PV Units combobox
		}

        #endregion
    }
}
