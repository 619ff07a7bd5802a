/*
 * Connects a device's DTM to its parent communication channel, disconnects it again, and tracks
 * whether the DTM counts as online. Starting runs synchronously through the DTM operation
 * scheduler when the mode is online. Stopping is queued as an asynchronous operation and finished
 * with EndStopCommunication. Connect and disconnect steps run under one internal lock and first
 * check the runtime online state. A disconnecting flag, paired with a manual-reset event, lets
 * later calls wait up to one second for a pending disconnect. After each start or stop, the UI
 * gets a go-online or go-offline event and the device functions are refreshed.
 */
namespace SydaRio.DtmManager.Communication
{
    using System;
    using System.Threading;

    using Fdt;
    using Fdt.Dtm;
    using Fdt.Dtm.CommonComponent.Contract;
    using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
    using Fdt.Dtm.CommonComponent.Contract.Topology;
    using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;

    using SydaRio.DtmManager.DtmUiMessages;
    using SydaRio.DtmManager.FdtIntegration;

    public abstract class CommunicationHandlerBase : ICommunicationController, ICommunicationChannelConfiguration, IDisposable
    {
        /// <summary>
        /// Milliseconds that connect and stop wait for a pending disconnect. After that they go on
        /// regardless and recheck the online state.
        /// </summary>
        private const int WaitForDisconnectingTimeOut = 1000;

        private readonly object _internalLock = new object();

        /// <summary>
        /// Guards only the disconnecting flag and its event. It is kept apart from _internalLock so
        /// the disconnect callback can clear the flag while another thread holds _internalLock and
        /// waits on the event.
        /// </summary>
        private readonly object _stateLock = new object();

        private readonly DeviceModelBase _deviceModel;

        private bool _disconnecting;

        /// <summary>
        /// Signalled while no disconnect is pending and reset while one runs. The constructor sets
        /// it, so it starts signalled.
        /// </summary>
        private ManualResetEvent _nonDisconnectingState = new ManualResetEvent(false);

        private bool _disposed;

        private bool _isOnline;

        private ConnectMode? _connectMode;

        protected CommunicationHandlerBase(DeviceModelBase deviceModel)
        {
            this._deviceModel = deviceModel;
            this._nonDisconnectingState.Set();
        }

        /// <summary>
        /// Releases the resources held by this object.
        /// </summary>
        public void Release()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// IDisposable::Dispose
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Release and Dispose both end here, and a second call returns at the flag check. The
        /// event is closed only on the disposing path, but the reference is dropped either way.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this._disposed)
            {
                return ;
            }

            // Managed Objects
            if (disposing && this._nonDisconnectingState != null)
            {
                this._nonDisconnectingState.Close();
            }

            this._nonDisconnectingState = null;

            this._disposed = true;
        }

        protected bool IsOnline
        {
            get
            {
                lock (this._internalLock)
                {
                    return this._isOnline;
                }
            }

            set
            {
                lock (this._internalLock)
                {
                    this._isOnline = value;
                }
            }
        }

        protected DeviceModelBase DeviceModel
        {
            get
            {
                return this._deviceModel;
            }
        }

        /// <summary>
        /// Rejects calls after disposal, then defers to the overridable protected version.
        /// </summary>
        void ICommunicationController.StartCommunication(ConnectMode onlineConnectMode, DeviceTypeCheckMode deviceTypeCheckMode)
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException("The object has been disposed.");
            }

            this.StartCommunication(onlineConnectMode, deviceTypeCheckMode);
        }

        IAsyncResult ICommunicationController.BeginStopCommunication(ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException("The object has been disposed.");
            }

            // The stop work runs later on the scheduler. The returned operation is the
            // IAsyncResult that the caller passes to EndStopCommunication.
            var operation = new DtmOperation("StopCommunication", context => this.StopCommunication(progress), callback, asyncState);
            this.GetScheduler().Start(operation, DtmOperationExecutionType.Asynchronous);
            return operation;
        }

        void ICommunicationController.EndStopCommunication(IAsyncResult asyncResult)
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException("The object has been disposed.");
            }

            DtmOperation.End(asyncResult);
        }

        /// <summary>
        /// Records the connect mode, which DisconnectFromParentChannel reads later. Only
        /// ConnectMode.Online connects here, blocking until the GoOnline operation finishes. Any
        /// other mode marks the DTM online without touching the channel.
        /// </summary>
        protected virtual void StartCommunication(ConnectMode onlineConnectMode, DeviceTypeCheckMode deviceTypeCheckMode)
        {
            this._connectMode = onlineConnectMode;
            if (onlineConnectMode == ConnectMode.Online)
            {
                var operation = new DtmOperation("GoOnline", context => this.ConnectToParentChannel());
                this._deviceModel.DtmComponent.DtmOperation.Start(operation, DtmOperationExecutionType.Synchronous);
            }

            this.IsOnline = true;
            this._deviceModel.DtmComponent.Functions.SendUiFunctionEvent(new DtmGoOnlineEventData());
            this._deviceModel.RefreshFunctions();
        }

        public bool IsDtmOnline()
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException("The object has been disposed.");
            }

            return this.IsOnline;
        }

        protected virtual void StopCommunication(ProgressCallback progress)
        {
            lock (this._internalLock)
            {
                // If a disconnect is under way, by runtime state or by the own flag, this waits
                // for it first so the Connected check below sees its outcome.
                if (this.GetDtmOnlineState() == OnlineState.Disconnecting || this.IsDisconnecting())
                {
                    this._nonDisconnectingState.WaitOne(WaitForDisconnectingTimeOut);
                }

                // Only a connected channel is disconnected, and here it blocks: EndDisconnect
                // follows at once on the same thread. The flag is set around it so concurrent
                // callers wait.
                if (this.GetDtmOnlineState() == OnlineState.Connected)
                {
                    this.SetDisconnecting();
                    var asyncResult = this.GetParentChannel().BeginDisconnect(null, null, null, null);
                    this.GetParentChannel().EndDisconnect(asyncResult);
                    this.ResetDisconnecting();
                }
            }

            // Done outside the lock. The DTM is marked offline even if the channel was never
            // connected.
            this.IsOnline = false;
            this._deviceModel.DtmComponent.Functions.SendUiFunctionEvent(new DtmGoOfflineEventData());
            this._deviceModel.RefreshFunctions();
        }

        public virtual void ConnectToParentChannel()
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException("The object has been disposed.");
            }

            lock (this._internalLock)
            {
                // Waits only on the runtime Disconnecting state, not on the own flag.
                if (this.GetDtmOnlineState() == OnlineState.Disconnecting)
                {
                    this._nonDisconnectingState.WaitOne(WaitForDisconnectingTimeOut);
                }

                // Connects only from Offline. If the channel is Connected or in any other state,
                // nothing changes, so repeated calls do nothing.
                if (this.GetDtmOnlineState() == OnlineState.Offline)
                {
                    var parentChannel = this.GetParentChannel();
                    var asyncResult = parentChannel.BeginConnect(null, null, null, null, null);
                    parentChannel.EndConnect(asyncResult);
                }
            }
        }

        public virtual void DisconnectFromParentChannel()
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException("The object has been disposed.");
            }

            // Public calls are non-final, so they disconnect only when the DTM started with
            // NoOnlineOnRun.
            this.DisconnectFromParentChannel(false);
        }

        protected void DisconnectFromParentChannel(bool final)
        {
            lock (this._internalLock)
            {
                // Nothing to do unless the channel is connected. A disconnect already in flight is
                // not started twice.
                if (this.GetDtmOnlineState() != OnlineState.Connected || this.IsDisconnecting())
                {
                    return;
                }

                // A non-final request goes on only when the recorded mode is NoOnlineOnRun. For
                // example, after StartCommunication(Online), a public DisconnectFromParentChannel
                // returns here and the channel stays connected. A call with final set to true
                // skips this test.
                if (!final
                    && (!this._connectMode.HasValue
                        || this._connectMode != ConnectMode.NoOnlineOnRun))
                {
                    return;
                }

                // This disconnect does not block. The callback ends it and clears the
                // disconnecting flag, so the flag is set first: the callback may run before
                // BeginDisconnect returns.
                this.SetDisconnecting();
                this.GetParentChannel().BeginDisconnect(null, null, this.DisconnectFromParentChannelCallback, null);
            }
        }

        /// <summary>
        /// Derived handlers list the channel configurations they offer.
        /// </summary>
        public abstract System.Collections.Generic.IEnumerable<CommunicationChannelConfiguration> GetChannelConfigurations();

        protected IParentCommunication GetParentChannel()
        {
            return this._deviceModel.DtmComponent.ParentCommunicationChannel.Communication;
        }

        /// <summary>
        /// Runs when the non-blocking disconnect completes, possibly on another thread. It takes
        /// only _stateLock, so a caller holding _internalLock while waiting on the event does not
        /// block it.
        /// </summary>
        private void DisconnectFromParentChannelCallback(IAsyncResult asyncResult)
        {
            this.GetParentChannel().EndDisconnect(asyncResult);
            this.ResetDisconnecting();
        }

        private IDtmOperationController GetScheduler()
        {
            return this._deviceModel.DtmComponent.DtmOperation;
        }

        /// <summary>
        /// Read from the DTM runtime, so it can differ from IsOnline. For example, after a start in
        /// a mode other than Online, IsOnline is true while this may still report Offline.
        /// </summary>
        private OnlineState GetDtmOnlineState()
        {
            return this._deviceModel.DtmComponent.RuntimeInformation.DtmOnlineState;
        }

        /// <summary>
        /// The flag and the event change together under _stateLock, so readers of the flag and
        /// waiters on the event see the same state.
        /// </summary>
        private void SetDisconnecting()
        {
            lock (this._stateLock)
            {
                this._disconnecting = true;
                this._nonDisconnectingState.Reset();
            }
        }

        private void ResetDisconnecting()
        {
            lock (this._stateLock)
            {
                this._disconnecting = false;
                this._nonDisconnectingState.Set();
            }
        }

        private bool IsDisconnecting()
        {
            lock (this._stateLock)
            {
                return this._disconnecting;
            }
        }
    }
}
