using Fdt;
using Fdt.Dtm;
using SydaRio.DtmManager.DtmUiMessages;
using SydaRio.DtmManager.Gui.ViewModel;
using SydaRio.DtmManager.ParameterExposure;

namespace Valnelia.SPT111i.Dtm.Gui.OnlineUi.Pages
{
    /// <summary>
    /// Page that reads and edits the multidrop polling address.
    /// </summary>
    public class MultidropViewModel : PageViewModel
    {
		#region BaseClass overrides
		/// <summary>
		/// Apply Control Data updates to the Control References
		/// </summary>
		protected override void CreateControlData()
		{
            // This id must match the one used in the PollingAddress getter.
            this.ControlData.Add(new ComboBoxControlViewModel("PollingAddress"));
		}

        protected override void CustomInitialize()
		{
			base.RefreshPageSummaryState(); //send get status to DTM Frame/UI
		}

        public override void PageControlLoaded()
		{
			base.PageControlLoaded(); //call to framework package
            // Reads from the device on every load, so the shown address is current rather than
            // cached.
            RefreshControlData(DataSource.FromDevice);  //Read polling address already on load
		}

        public ComboBoxControlViewModel PollingAddress
		{
			get { return this.GetControlById<ComboBoxControlViewModel>("PollingAddress"); }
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

		#endregion
    }
}
