/*
 * Lets a user watch the device loop current, fix it to a chosen value and leave fixed mode, all
 * through request messages sent by the page. A timer created in CustomInitialize calls
 * SendReadLoopCurrentCommand at every MonitorationIntervalInMs while the page control is loaded. A
 * read response sets LoopCurrentValue from its data bytes and IsCurrentFixed from the device
 * status. RequestFixCurrent asks for confirmation; FixCurrent then validates FixedCurrentValue and
 * sends command 40 with it, while ExitFixedCurrent sends command 40 with four zero bytes. Each
 * command 40 is followed by a read so the display follows the device.
 */
using Fdt;
using Fdt.Dtm;
using SydaRio.DtmManager.DtmUiMessages;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Gui.ViewModel;
using SydaRio.DtmManager.ParameterExposure;
using Valnelia.MST885i.Dtm.Shared;
using Valnelia.MST885i.Dtm.Shared.HartObjects;
using Valnelia.MST885i.Dtm.Shared.UiMessages;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using System.Windows;

namespace Valnelia.SPT111i.Dtm.Gui.OnlineUi.Pages
{
    public class FixCurrentViewModel : PageViewModel
    {
		#region BaseClass overrides
		/// <summary>
		/// PageControlLoaded and PageControlUnloaded use the timer made here, so this must run
		/// first or they hit a null timer.
		/// </summary>
		protected override void CustomInitialize()
		{
			base.RefreshPageSummaryState(); //send get status to DTM Frame/UI

            SetupReadLoopCurrentTimer();

            handlerReadLoopCurrent = UpdateReadLoopCurrent;
            handlerFixLoopCurrent = UpdateFixLoopCurrent;
            handlerExitFixedLoopCurrent = UpdateExitFixedLoopCurrent;
		}

        private void SetupReadLoopCurrentTimer()
        {
            // Returning early keeps a single timer, so a second initialization never adds a second
            // Elapsed subscription.
            if (readLoopCurrentTimer != null) return;

            // The interval is read only here, so changing MonitorationIntervalInMs later does not
            // change this timer.
            readLoopCurrentTimer = new System.Timers.Timer(MonitorationIntervalInMs);
            // Stays off until the page control is loaded; System.Timers.Timer raises Elapsed on a
            // thread-pool thread, so polled reads are sent off the UI thread.
            readLoopCurrentTimer.Enabled = false;
            //Register for the elapsed event
            readLoopCurrentTimer.Elapsed += (o, e) => SendReadLoopCurrentCommand();
        }

        public override void PageControlLoaded()
		{
			base.PageControlLoaded(); //call to framework package

            // Starts polling, every 3000 ms by default, until the control is unloaded.
            readLoopCurrentTimer.Enabled = true;
        }

		public override void PageControlUnloaded()
		{
			base.PageControlUnloaded(); //call to framework package

            // The timer object is kept, so a later load restarts polling.
            readLoopCurrentTimer.Enabled = false;
        }

		/// <summary>
		/// Handles DTM specific event messages
		/// Behaviour in case Event messages are received is either a direct change of a view's state or a request of parameters and changes of the views state in the handler of the parameter response.
		/// It is up to DTM vendor to decide what is appropriated in his special case.
		/// </summary>
		protected override void HandleDtmSpecificEvent(FdtList<DtmEventMessage> eventMessages)
		{
			base.HandleDtmSpecificEvent(eventMessages);//call to framework package

            foreach (DtmEventMessage eventMessage in eventMessages)
			{
				// Offline data updates reload the controls from the data set, not from the device.
				if (eventMessage is OfflineDataUpdateMessage)
				{
					base.RefreshControlData(DataSource.FromDataSet);
				}
			}
		}

        protected override void HandleApplyChangesResponse(ApplyChangesResponse applyChangesResponse)
        {
			base.HandleApplyChangesResponse(applyChangesResponse);

            // Reads the loop current again after changes are applied so the display matches the
            // device.
            SendReadLoopCurrentCommand();
        }

        #endregion

        #region private members
        private System.Timers.Timer readLoopCurrentTimer;

        private Action<IEnumerable<DtmResponseMessage>> handlerReadLoopCurrent;
        private Action<IEnumerable<DtmResponseMessage>> handlerFixLoopCurrent;
        private Action<IEnumerable<DtmResponseMessage>> handlerExitFixedLoopCurrent;

        /// <summary>
        /// Polling period in milliseconds, used only when the timer is created.
        /// </summary>
        public uint MonitorationIntervalInMs { get; set; } = 3000; // 3s
        /// <summary>
        /// Shown until the first read response arrives.
        /// </summary>
        private float loopCurrentValue = 4.0f;

        private string fixedCurrentValue = "";
        private bool isFixedCurrentInvalid = false;

        private bool isCurrentFixed = false;
        /// <summary>
        /// Four zero bytes, the command 40 payload used to leave fixed mode.
        /// </summary>
        private readonly byte[] bytesZeroFloat = new byte[4];
        #endregion

        #region public members

        public float LoopCurrentValue
        {
            get { return loopCurrentValue; }
            set
            {
                this.loopCurrentValue = value;
                base.InvokePropertyChanged(nameof(LoopCurrentValue));
            }
        }

        public bool IsFixedCurrentInvalid
        {
            get { return isFixedCurrentInvalid; }
            set
            {
                this.isFixedCurrentInvalid = value;
                base.InvokePropertyChanged(nameof(IsFixedCurrentInvalid));
            }
        }

        public bool IsCurrentFixed
        {
            get { return isCurrentFixed; }
            set
            {
                this.isCurrentFixed = value;
                base.InvokePropertyChanged(nameof(IsCurrentFixed));
            }
        }
        public string FixedCurrentValue
        {
            get { return fixedCurrentValue; }
            set
            {
                this.fixedCurrentValue = value;
                base.InvokePropertyChanged(nameof(FixedCurrentValue));
            }
        }

        #endregion

        #region private functions
        private void UpdateReadLoopCurrent(IEnumerable<DtmResponseMessage> responseMessages)
        {
            foreach (DtmResponseMessage responseMessage in responseMessages)
            {
                // A null message ends the loop and drops any later messages in the same batch.
                var sendCommandResponse = (SendCommandResponse)responseMessage;
                if (sendCommandResponse == null) return;
                // Reads the float at offset 0 of the response data; the status from the same
                // response then refreshes IsCurrentFixed.
                UpdateLoopCurrentValue(sendCommandResponse.CommandResponseData, 0);
                UpdateLoopCurrentStatus(sendCommandResponse.DeviceStatus);
            }
        }

        private void UpdateFixLoopCurrent(IEnumerable<DtmResponseMessage> responseMessages)
        {
            foreach (DtmResponseMessage responseMessage in responseMessages)
            {
                var sendCommandResponse = (SendCommandResponse)responseMessage;
                if (sendCommandResponse == null) return;
                // The value shown is not taken from this response; only the fixed flag is
                // refreshed here, and the value comes from the read sent right after.
                UpdateLoopCurrentStatus(sendCommandResponse.DeviceStatus);
            }
        }

        private void UpdateExitFixedLoopCurrent(IEnumerable<DtmResponseMessage> responseMessages)
        {
            foreach (DtmResponseMessage responseMessage in responseMessages)
            {
                var sendCommandResponse = (SendCommandResponse)responseMessage;
                if (sendCommandResponse == null) return;
                UpdateLoopCurrentStatus(sendCommandResponse.DeviceStatus);
            }
        }

        private void UpdateLoopCurrentValue(byte[] loopCurrentByteValue, int index)
        {
            try
            {
                // Any exception from the conversion is swallowed, so LoopCurrentValue keeps its
                // previous value.
                LoopCurrentValue = TypeConverter.BytesToFloat(loopCurrentByteValue, index);
            }
            catch (Exception)
            { }
        }

        private void UpdateLoopCurrentStatus(DeviceStatusEnum deviceStatus)
        {
            // True only while the device status has the LoopCurrentFixed flag, so the indicator
            // follows the device and not the last command sent.
            IsCurrentFixed = deviceStatus.HasFlag(DeviceStatusEnum.LoopCurrentFixed);
        }

        public void ExitFixedCurrent()
        {
            SendExitFixedCurrentCommand();
        }

        public void RequestFixCurrent()
        {
            // The confirmation box runs on a new thread so the caller returns at once; on OK,
            // FixCurrent and its sends also run on that thread.
            var thread = new Thread(() =>
            {
                MessageBoxResult messageBoxResult = DtmUiViewModel.UserInterfaceFunctionComponent.FrameUi.ShowMessageBox(
                    ((IResourceProvider)DtmUiViewModel).TranslateToken(MessageTokens.ConfirmFixCurrentMessage, ((ICurrentCultureInfo)DtmUiViewModel).CurrentCulture),
                    ((IResourceProvider)DtmUiViewModel).TranslateToken(MessageTokens.ConfirmFixCurrentTitle, ((ICurrentCultureInfo)DtmUiViewModel).CurrentCulture),
                    MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);

                if (messageBoxResult == MessageBoxResult.OK) FixCurrent();
            });

            thread.Start();
        }

        public void FixCurrent()
        {
            float parsedFixedCurrentValue = 0;

            // AllowDecimalPoint with the invariant culture accepts only digits and a dot: "12.5"
            // parses to 12.5, while "12,5", "-4" or "1e1" fail and mark the input invalid.
            if (!float.TryParse(FixedCurrentValue, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out parsedFixedCurrentValue))
            {
                IsFixedCurrentInvalid = true;
                return;
            }

            // Accepts 4.0 through 20.0 inclusive: 20 passes, while 3.9 or 20.5 set
            // IsFixedCurrentInvalid and send nothing.
            if (parsedFixedCurrentValue < 4.0 || parsedFixedCurrentValue > 20.0)
            {
                IsFixedCurrentInvalid = true;
                return;
            }

            IsFixedCurrentInvalid = false;

            try
            {
                // Any exception from conversion or sending is swallowed, and IsFixedCurrentInvalid
                // stays false.
                SendFixCurrentCommand(TypeConverter.FloatToBytes(parsedFixedCurrentValue));
            }
            catch (Exception)
            { }
        }

		#endregion

        #region Send Commands
		public void SendReadLoopCurrentCommand()
		{
			// Each request gets a fresh id from GetInvokeId, and its response goes to
			// handlerReadLoopCurrent, which updates both the value and the fixed flag.
			FdtList<DtmRequestMessage> requestMessages = new FdtList<DtmRequestMessage>
			{
				new SendCommandRequest(GetInvokeId(), 2) //hart command 2, single read command
			};

			this.SendRequestMessages(requestMessages, handlerReadLoopCurrent);
		}

        public void SendFixCurrentCommand(byte[] bytesCurrentValueToFix)
        {
            FdtList<DtmRequestMessage> requestMessages = new FdtList<DtmRequestMessage>
            {
                new SendCommandRequest(GetInvokeId(), 40, bytesCurrentValueToFix)  //Fix Current Command with user requested bytes for fixed current;
            };

            this.SendRequestMessages(requestMessages, handlerFixLoopCurrent);

            // Queued right after the fix request so the following response shows the current the
            // device now drives.
            SendReadLoopCurrentCommand();   //Update current value
        }

        public void SendExitFixedCurrentCommand()
        {
            FdtList<DtmRequestMessage> requestMessages = new FdtList<DtmRequestMessage>
            {
                new SendCommandRequest(GetInvokeId(), 40, bytesZeroFloat) //Fix Current Command with default value (0.0f) for exiting fixed loop current mode;
            };

            // Leaving fixed mode uses the same command 40 with the zero bytes; its response only
            // refreshes IsCurrentFixed, and the read below updates the value.
            this.SendRequestMessages(requestMessages, handlerExitFixedLoopCurrent);

            SendReadLoopCurrentCommand();   //Update current value
        }
        #endregion
    }
}
