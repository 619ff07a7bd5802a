/*
 * Manages one DTM's connection to its parent communication channel. Thread-safe state changes
 * through SetState drive three ManualResetEvents, and blocking operations wait on those events
 * until the state settles. Communication must be started first, with StartCommunication, which
 * connects at once in Online mode or defers the connect in Offline mode. After that, GetConnection
 * hands out per-client GUIDs that all stand for the single parent reference, and
 * BeginCommunicationRequest/EndCommunicationRequest forward transactions to the parent channel.
 * When loggers are registered, each transaction ID is replaced on the way out, mapped back on the
 * way in, and the request/response pairs are passed to the loggers. Parent aborts, the optional
 * device type check and disconnects arrive as callbacks that move the state back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

using Fdt;
using Fdt.Communication;
using Fdt.Datatypes;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Contract.Topology;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;

using SydaRio.DtmManager.Communication.Logging;
using SydaRio.DtmManager.DtmUiMessages;
using SydaRio.DtmManager.FdtIntegration;

using DtmOperation = Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations.DtmOperation;
using IParentCommunication = Fdt.Dtm.CommonComponent.Contract.Topology.IParentCommunication;

namespace SydaRio.DtmManager.Communication
{

	#region class CommunicationProviderBase 

	/// <summary>
	/// Abstract base for a DTM communication controller; derived classes supply the connect and
	/// disconnect requests and the device type check, while this class owns the state machine, the
	/// connection bookkeeping and transaction logging.
	/// </summary>
	public abstract class CommunicationProviderBase : ICommunicationController, IDisposable
	{
		#region enum CommunicationManagerState 

		/// <summary>
		/// Declaration order matters: IsDtmOnline treats every value from CommunicationAllowed
		/// onward as online, so inserting or reordering members changes that result.
		/// </summary>
		protected enum CommunicationManagerState
		{
			Initial,
			CommunicationNotAllowed,
			CommunicationAllowed,
			Connecting,
			CheckingDeviceType,
			Disconnecting,
			DisconnectingDeviceTypeCheckFailed,
			ConnectionEstablished
		}

		#endregion

		#region private members

		private readonly DeviceModelBase _deviceModel;

		private readonly object _stateLock = new object();
		/// <summary>
		/// Starts as CommunicationNotAllowed, so GetConnection is refused until StartCommunication
		/// has run.
		/// </summary>
		private CommunicationManagerState _state = CommunicationManagerState.CommunicationNotAllowed;

		/// <summary>
		/// Held for the whole body of GetConnection and CloseConnection, so connect, wait and close
		/// steps of different clients never interleave.
		/// </summary>
		private readonly object _connectOperationLock = new object();

		/// <summary>
		/// The three events mirror _state and are only changed inside SetState; in the transitional
		/// states all three are reset so that waits block until a settled state is reached.
		/// </summary>
		private ManualResetEvent _connectionNotEstablishedState = new ManualResetEvent(false);
		private ManualResetEvent _connectionEstablishedState = new ManualResetEvent(false);
		private ManualResetEvent _disconnectingDeviceTypeCheckFailedState = new ManualResetEvent(false);

		/// <summary>
		/// Reference received from the parent in the ConnectResponse; Guid.Empty when no parent
		/// connection is open. Every client reference from GetConnection is forwarded as this one
		/// value.
		/// </summary>
		private Guid _communicationReference;
		/// <summary>
		/// Stored by StartCommunication; CloseConnection reads it to decide whether closing the
		/// last client also closes the parent connection.
		/// </summary>
		private ConnectMode _connectMode;
		/// <summary>
		/// Also passed as the async state of BeginConnect in StartCommunication, and this stored
		/// copy is the one GetConnection passes, so ConnectCallback can read the mode back.
		/// </summary>
		private DeviceTypeCheckMode _deviceTypeCheckMode;

		/// <summary>
		/// Client references issued by GetConnection; guarded by _connectionListLock together with
		/// _communicationReference.
		/// </summary>
		private readonly List<Guid> _connections = new List<Guid>();
		private readonly object _connectionListLock = new object();

		private readonly object _asyncResultLock = new object();
		/// <summary>
		/// Pending parent BeginConnect result, kept so CancelGetConnection can cancel it; cleared
		/// when the connect completes or is aborted.
		/// </summary>
		private IAsyncResult _connectAsyncResult;

		private bool _disposed;

		/// <summary>
		/// Used to access logger list.
		/// </summary>
		private readonly object _loggerLock = new object();

		/// <summary>
		/// Communication loggers.
		/// </summary>
		private readonly List<ICommunicationLogger> _loggers = new List<ICommunicationLogger>();

		/// <summary>
		/// Mapping communication request asyncResult to transactionInfoList.
		/// </summary>
		private Dictionary<IAsyncResult, List<TransactionInfo>> _pendingTransactionInfoTable;

		/// <summary>
		/// Mapping communication request asyncResult to transactionIdMappingInfoList.
		/// </summary>
		private Dictionary<IAsyncResult, List<TransactionIdMappingInfo>> _transactionIdMappingInfoTable;

		/// <summary>
		/// Counter for the IDs substituted into logged requests; starts at 1 and advances once per
		/// request.
		/// </summary>
		private ulong _transactionId = 1;	// communication transaction ID

		#endregion

		#region constructor

		protected CommunicationProviderBase(DeviceModelBase deviceModel)
		{
			_deviceModel = deviceModel;
			// Called here, not only by the field initializer, so the events are signalled to match
			// the initial state and the first WaitForConnectionState returns at once.
			SetState(CommunicationManagerState.CommunicationNotAllowed);
		}

		#endregion

		#region DeviceModel 

		protected DeviceModelBase DeviceModel
		{
			get { return _deviceModel; }
		}

		#endregion

		#region CurrentDtmOnlineState 

		protected OnlineState CurrentDtmOnlineState
		{
			// Read from the DTM runtime information; CancelGetConnection only cancels the parent
			// connect when this is OnlineGateway.
			get { return _deviceModel.DtmComponent.RuntimeInformation.DtmOnlineState; }
		}

		#endregion

		#region CurrentState

		protected CommunicationManagerState CurrentState
		{
			// Read under the same lock SetState writes under, so callers on callback threads see
			// the latest value.
			get { lock (_stateLock) { return _state; } }
		}

		#endregion

		#region events

		/// <summary>
		/// ConnectionAbortHandling and ConnectionAbortHandled are raised before and after the abort
		/// bookkeeping in ConnectAbortCallback; ConnectionClosed is raised after a successful
		/// parent disconnect.
		/// </summary>
		public event EventHandler<ConnectionAbortHandlingEventArgs> ConnectionAbortHandling;
		public event EventHandler<ConnectionAbortHandlingEventArgs> ConnectionAbortHandled;
		public event Action ConnectionClosed;

		private void OnConnectionAbortHandling(AbortMessage abortMessage)
		{
			// The handler is copied to a local first, so a subscriber removed between the null
			// check and the call cannot cause a null invocation.
			EventHandler<ConnectionAbortHandlingEventArgs> handling = ConnectionAbortHandling;
			if (handling != null)
			{
				var e = new ConnectionAbortHandlingEventArgs(abortMessage);
				handling(this, e);
			}
		}

		private void OnConnectionAbortHandled(AbortMessage abortMessage)
		{
			EventHandler<ConnectionAbortHandlingEventArgs> handled = ConnectionAbortHandled;
			if (handled != null)
			{
				var e = new ConnectionAbortHandlingEventArgs(abortMessage);
				handled(this, e);
			}
		}

		private void OnConnectionClose()
		{
			Action connClose = ConnectionClosed;
			if (connClose != null)
				connClose();
		}

		#endregion

		#region FDT CommunicationController implementation

		#region ICommunicationController.StartCommunication 

		/// <summary>
		/// Explicit interface entry point: rejects calls after disposal, then delegates to the
		/// virtual StartCommunication so derived classes can extend it.
		/// </summary>
		void ICommunicationController.StartCommunication(ConnectMode onlineConnectMode, DeviceTypeCheckMode deviceTypeCheckMode)
		{
			if (_disposed)
				throw new ObjectDisposedException("The object has been disposed.");

			StartCommunication(onlineConnectMode, deviceTypeCheckMode);
		}

		#endregion

		#region ICommunicationController.BeginStopCommunication

		IAsyncResult ICommunicationController.BeginStopCommunication(ProgressCallback progress,
																	 AsyncCallback callback, object asyncState)
		{
			if (_disposed)
				throw new ObjectDisposedException("The object has been disposed.");

			// StopCommunication is wrapped in a ManualDtmOperation and started through the DTM
			// operation infrastructure; the returned operation is the IAsyncResult the caller
			// later passes to EndStopCommunication.
			var dtmOperation = new ManualDtmOperation(
				"StopCommunication",
				operation => StopCommunication(operation, progress),
				callback,
				asyncState);

			_deviceModel.DtmComponent.DtmOperation.Start(dtmOperation);
			return dtmOperation;
		}

		#endregion

		#region ICommunicationController.EndStopCommunication

		void ICommunicationController.EndStopCommunication(IAsyncResult asyncResult)
		{
			if (_disposed)
				throw new ObjectDisposedException("The object has been disposed.");

			DtmOperation.End(asyncResult);
		}

		#endregion

		#endregion

		#region IDispose implementation

		/// <summary>
		/// Performs application-defined tasks associated with resetting, releasing, or resetting unmanaged resources.
		/// </summary>
		/// <filterpriority>2</filterpriority>
		public void Dispose()
		{
			Dispose(true);

			// Finalization is suppressed because Dispose(true) has already released the wait
			// handles.
			GC.SuppressFinalize(this);
		}

		#endregion

		#region protected methods

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		/// <param name="disposing">
		/// <c>true</c> to release both managed and unmanaged resources; 
		/// <c>false</c> to release only unmanaged resources.
		/// </param>
		protected virtual void Dispose(bool disposing)
		{
			// A repeated call is a no-op, so Dispose and Release may both be called.
			if (_disposed)
				return;

			if (disposing)
			{
				// Only an explicit dispose closes the wait handles; the references are cleared in
				// either case.
				if (_connectionNotEstablishedState != null)
					_connectionNotEstablishedState.Close();
				if (_connectionEstablishedState != null)
					_connectionEstablishedState.Close();
				if (_disconnectingDeviceTypeCheckFailedState != null)
					_disconnectingDeviceTypeCheckFailedState.Close();
			}
			
			_connectionNotEstablishedState = null;
			_connectionEstablishedState = null;
			_disconnectingDeviceTypeCheckFailedState = null;

			_disposed = true;
		}

		#region IFdtChannelCommunication implementation

		/// <summary>
		/// Asychronous Operation "GetConnection", DTM is RequestSender. 
		/// </summary>
		/// <param name="callback">Callback to complete the asynchronous operation.</param>
		/// <param name="asyncState">User-defined state information that is passed to the callback delegate.</param>
		/// <returns>An <see cref="IAsyncResult"/> object that represents the operation.</returns>
		public virtual IAsyncResult BeginGetConnection(AsyncCallback callback, object asyncState)
		{
			// Forwards with no progress callback.
			return BeginGetConnection(callback, null, asyncState);
		}

		/// <summary>
		/// Asychronous Operation "GetConnection", DTM is RequestSender. 
		/// </summary>
		/// <param name="callback">Callback to complete the asynchronous operation (optional).</param>
		/// <param name="progressCallback">Delegate for progress information (optional).</param>
		/// <param name="asyncState">User-defined state information that is passed to the callback delegate (optional).</param>
		/// <returns>An <see cref="IAsyncResult"/> object that represents the operation.</returns>
		public virtual IAsyncResult BeginGetConnection(AsyncCallback callback,
													   ProgressCallback progressCallback, object asyncState)
		{
			if (_disposed)
				throw new ObjectDisposedException("The object has been disposed.");

			// Started on a dedicated thread because GetConnection blocks on the state events until
			// the parent connect settles.
			var dtmOperation = new ManualDtmOperation<Guid>(
				"GetConnection",
				(operation, token) => GetConnection(operation, token, progressCallback),
				callback,
				asyncState);

			_deviceModel.DtmComponent.DtmOperation.Start(dtmOperation, DtmOperationExecutionType.DedicatedThread);
			return dtmOperation;
		}

		/// <summary>
		/// Under the connect lock, this refuses to run until communication is allowed. In
		/// CommunicationAllowed (an Offline start, or after an abort) it starts the parent connect
		/// first. It then waits for a settled state, and registers a fresh client reference only
		/// when the connection was established. Example: with state ConnectionEstablished no
		/// connect is started, WaitAny returns 0 at once, and the new GUID is added and returned.
		/// </summary>
		private void GetConnection(ManualDtmOperation<Guid> dtmOperation, DtmOperationCancellationToken token,
								   ProgressCallback progressCallback)
		{
			lock (_connectOperationLock)
			{
				if (CurrentState == CommunicationManagerState.CommunicationNotAllowed)
				{
					dtmOperation.SetException(new FdtOperationFailedException("Invalid DTM Online State, please set DTM on-line first."));
					return;
				}

				// A new GUID per call, distinct from the parent reference, so each client can be
				// closed on its own.
				var communicationReference = Guid.NewGuid();
				lock (_stateLock)
				{
					if (_state == CommunicationManagerState.CommunicationAllowed)
					{
						ConnectRequest connectRequest = CreateConnectRequest();

						// Cancellation is checked after the request is built but before
						// BeginConnect, so an operation cancelled by then does not start a parent
						// connect.
						token.ThrowIfCancellationRequested();

						// The device type check mode is passed as the async state so
						// ConnectCallback can read it from its IAsyncResult.
						ConnectionAsyncResult = GetParentChannel().BeginConnect(connectRequest, ConnectAbortCallback, progressCallback,
                                                                                ConnectCallback, _deviceTypeCheckMode);

						// Connecting resets all three events, so the wait below blocks until
						// ConnectCallback, the device type check or an abort settles the state.
						SetState(CommunicationManagerState.Connecting);
					}
				}

				// True only when the established event fires first; a not-established state
				// (failed connect or abort) or a failed device type check yields false and the
				// operation fails.
				if (WaitForGetConnectionResult())
				{
					AddConnection(communicationReference);
					dtmOperation.SetResult(communicationReference);
				}
				else
				{
					dtmOperation.SetException(new FdtOperationFailedException("Could not connect to the device."));
				}
			}

		}

		/// <summary>
		/// Asychronous Operation "GetConnection", DTM is RequestSender. 
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> object that represents the <see cref="BeginGetConnection"/> call.</param>
		/// <returns>The "communicationReference" received in the "ConnectResponse" object.</returns>
		public virtual Guid EndGetConnection(IAsyncResult asyncResult)
		{
			if (_disposed)
				throw new ObjectDisposedException("The object has been disposed.");

			return DtmOperation<Guid>.End(asyncResult);
		}

		/// <summary>
		/// Cancel Operation "GetConnection", DTM is RequestSender.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> object that represents the <see cref="BeginGetConnection"/> call.</param>
		public virtual void CancelGetConnection(IAsyncResult asyncResult)
		{
			if (_disposed)
				throw new ObjectDisposedException("The object has been disposed.");

			// Only operations created by BeginGetConnection are accepted; anything else is
			// reported as an invalid reference.
			var manualDtmOperation = asyncResult as ManualDtmOperation<Guid>;	
			if (manualDtmOperation == null)
				throw new FdtInvalidReferenceException("Invalid asynchronous result.");

			manualDtmOperation.Cancel();

			// The parent connect is cancelled as well only in the OnlineGateway state while the
			// connect is still pending.
			if (CurrentDtmOnlineState == OnlineState.OnlineGateway && CurrentState == CommunicationManagerState.Connecting)
				if (ConnectionAsyncResult != null)
				GetParentChannel().CancelConnect(ConnectionAsyncResult);
		}

		/// <summary>
		/// Asynchronous Operation "CloseConnection", DTM is RequestSender.
		/// </summary>
		/// <param name="communicationReference">"communicationReference" that identifies an open connection.</param>
		/// <param name="callback">Callback to complete the asynchronous operation.</param>
		/// <param name="abortPendingTransactions">Whether to abort all pending transactions.</param>
		/// <returns>An <see cref="IAsyncResult"/> object that represents the operation.</returns>
		public virtual ManualDtmOperation BeginCloseConnection(Guid communicationReference, AsyncCallback callback, AbortPendingTransactions abortPendingTransactions = AbortPendingTransactions.No)
		{
			// Forwards with no progress callback and no async state.
			return BeginCloseConnection(communicationReference, callback, null, null, abortPendingTransactions);
		}

		/// <summary>
		/// Asynchronous Operation "CloseConnection", DTM is RequestSender.
		/// </summary>
		/// <param name="communicationReference">"communicationReference" that identifies an open connection.</param>
		/// <param name="callback">Callback to complete the asynchronous operation.</param>
		/// <param name="progressCallback">Delegate for progress information.</param>
		/// <param name="asyncState">User-defined state information that is passed to the callback delegate.</param>
		/// <param name="abortPendingTransactions">Whether to abort all pending transactions.</param>
		/// <returns>An <see cref="IAsyncResult"/> object that represents the operation.</returns>
		public virtual ManualDtmOperation BeginCloseConnection(Guid communicationReference, AsyncCallback callback, ProgressCallback progressCallback, object asyncState, AbortPendingTransactions abortPendingTransactions = AbortPendingTransactions.No)
		{
			// Runs CloseConnection on a dedicated thread, since closing the last connection may
			// disconnect synchronously from the parent.
			var dtmOperation = new ManualDtmOperation(
				"CloseConnection",
				operation => CloseConnection(operation, communicationReference, progressCallback, abortPendingTransactions),
				callback,
				asyncState);

			_deviceModel.DtmComponent.DtmOperation.Start(dtmOperation, DtmOperationExecutionType.DedicatedThread);
			return dtmOperation;
		}

		/// <summary>
		/// Asynchronous Operation "CloseConnection", DTM is RequestSender.
		/// </summary>
		/// <param name="asyncResult">Result of operation "BeginCloseConnection".</param>
		public virtual void EndCloseConnection(IAsyncResult asyncResult)
		{
			if (_disposed)
				throw new ObjectDisposedException("The object has been disposed.");

			DtmOperation.End(asyncResult);
		}

		/// <summary>
		/// Asychronous Operation "CommunicationRequest", DTM is RequestSender.
		/// </summary>
		/// <param name="requests">List of <see cref="TransactionRequest"/></param>
		/// <param name="communicationReference">"communicationReference" that identifies an open connection</param>
		/// <param name="progress">Delegate for progress information (optional).</param>
		/// <param name="callback">Delegate when to call if communication has finished (optional).</param>
		/// <param name="asyncState">User-defined state information that is passed to the callback delegate (optional).</param>
		/// <returns>An <see cref="IAsyncResult"/> object that represents the operation.</returns>
		public virtual IAsyncResult BeginCommunicationRequest(FdtList<TransactionRequest> requests, Guid communicationReference,
															  ProgressCallback<FdtList<TransactionResponse>> progress,
															  AsyncCallback callback, object asyncState)
		{
			if (_disposed)
				throw new ObjectDisposedException("The object has been disposed.");

			// Accepts a client reference from GetConnection or the parent reference itself. The
			// parent channel is always called with the parent reference, whichever one the caller
			// passed.
			if (!ExistingConnection(communicationReference))
				throw new FdtOperationFailedException("Invalid communicationReference or connection has been aborted by parent channel.");

			Fdt.FdtList<TransactionRequest> transactionRequestList = new FdtList<TransactionRequest>();

			#region logger

			// Logger presence is sampled once, so the requests sent and the tables filled below
			// follow the same choice even if loggers change meanwhile.
			bool hasLogger;
			lock (_loggerLock)
			{
				hasLogger = _loggers.Any();
			}

			List<TransactionIdMappingInfo> transIdMappingInfoList = null;
			List<TransactionInfo> currentTransactionInfoList = null;
			// With loggers, each request is cloned and given a generated sequential ID, and the
			// original ID is kept in a mapping. Example: a request with Id "A" is sent as "1", and
			// the response with Id "1" is later renamed back to "A".
			if (hasLogger)
			{
				transIdMappingInfoList = new List<TransactionIdMappingInfo>();
				currentTransactionInfoList = new List<TransactionInfo>();
				foreach (TransactionRequest request in requests)
				{
					TransactionRequest originalRequest = request.Clone();
					string transId = GenerateUniqueTransactionId();
					var transactionIdMappingInfo = new TransactionIdMappingInfo(request.Id, transId);
					transIdMappingInfoList.Add(transactionIdMappingInfo);
					originalRequest.Id = transId;
					transactionRequestList.Add(originalRequest);
					currentTransactionInfoList.Add(new TransactionInfo
														{
															RequestTimeStamp = DateTime.Now,
															Request = originalRequest
														});
				}
			}
			else
			{
				// Without loggers the caller's list goes to the parent unchanged, with its own
				// IDs.
				transactionRequestList = requests;
			}

			#endregion

			// Call the communication request method of GatewayChannel
			var asyncResult = GetParentChannel().BeginCommunicationRequest(transactionRequestList, _communicationReference, progress, callback, asyncState);

			#region logging

			// Both tables are keyed by the parent's IAsyncResult, so EndCommunicationRequest can
			// find the entries for this call; they are created lazily on first use.
			if (hasLogger)
			{
				lock (_loggerLock)
				{
					if (_transactionIdMappingInfoTable == null)
						_transactionIdMappingInfoTable = new Dictionary<IAsyncResult, List<TransactionIdMappingInfo>>();
					_transactionIdMappingInfoTable.Add(asyncResult, transIdMappingInfoList);

					if (_pendingTransactionInfoTable == null)
						_pendingTransactionInfoTable = new Dictionary<IAsyncResult, List<TransactionInfo>>();
					_pendingTransactionInfoTable.Add(asyncResult, currentTransactionInfoList);
				}
			}

			#endregion

			return asyncResult;
		}

		/// <summary>
		/// Generates a unique transaction id for communication.
		/// </summary>
		private string GenerateUniqueTransactionId()
		{
			// Returns the current value and then advances it; at UInt64.MaxValue that value is
			// returned and the counter wraps to 0.
			var transactionId = _transactionId.ToString(System.Globalization.CultureInfo.InvariantCulture);
			if (_transactionId < UInt64.MaxValue)
			{
				_transactionId++;
				return transactionId;
			}
			else
			{
				_transactionId = 0;
				return transactionId;
			}
		}

		/// <summary>
		/// Asynchronous Operation "CommunicationRequest", DTM is RequestSender.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> object that represents the <see cref="BeginCommunicationRequest"/> call.</param>
		/// <returns>Returns a List of <see cref="TransactionResponse"/>.</returns>
		public virtual FdtList<TransactionResponse> EndCommunicationRequest(IAsyncResult asyncResult)
		{
			if (_disposed)
				throw new ObjectDisposedException("The object has been disposed.");

			#region logger

			// Sampled again here, on its own, and also decides whether the finally block removes
			// table entries.
			bool hasLogger;
			lock (_loggerLock)
			{
				hasLogger = _loggers.Any();
			}

			#endregion

			try
			{
				// Ends the request on the parent channel; any exception propagates after the
				// finally block has run.
				FdtList<TransactionResponse> originalResponseList =
					_deviceModel.DtmComponent.ParentCommunicationChannel.Communication.
						EndCommunicationRequest(asyncResult);

				FdtList<TransactionResponse> responseList;

				#region logging

				// Each response is cloned, matched by its generated ID to the pending request
				// entry (filling in response and receive time), and then given back the caller's
				// original ID. A response with no entry keeps its ID and is still returned.
				if (hasLogger)
				{
					DateTime responseReceivedTime = DateTime.Now;
					var loggerCache = new List<TransactionInfo>();
					responseList = new FdtList<TransactionResponse>();
					var pendingTransactionInfoList = new List<TransactionInfo>();
					var transappingInfoList = new List<TransactionIdMappingInfo>();
					lock (_loggerLock)
					{
						if (_pendingTransactionInfoTable.ContainsKey(asyncResult))
						{
							pendingTransactionInfoList =
								_pendingTransactionInfoTable.First(item => item.Key == asyncResult).Value;
						}
						if (_transactionIdMappingInfoTable.ContainsKey(asyncResult))
						{
							transappingInfoList =
								_transactionIdMappingInfoTable.First(item => item.Key == asyncResult).Value;
						}
					}
					foreach (TransactionResponse originalResponse in originalResponseList)
					{
						TransactionResponse mappedResponse = originalResponse.Clone();
						TransactionInfo transactionInfo =
							pendingTransactionInfoList.FirstOrDefault(
								transactionInfo1 =>
								transactionInfo1.Request != null && transactionInfo1.Request.Id == mappedResponse.Id);
						if (transactionInfo != null)
						{
							transactionInfo.Response = mappedResponse;
							transactionInfo.ResponseTimeStamp = responseReceivedTime;
							loggerCache.Add(transactionInfo);
						}
						TransactionIdMappingInfo transIdMappingInfo = transappingInfoList.FirstOrDefault(item => item.MappedId == mappedResponse.Id);
						if (transIdMappingInfo != null)
						{
							string originalId = transIdMappingInfo.OriginalId;
							mappedResponse.Id = originalId;
						}
						responseList.Add(mappedResponse);
					}

					// Loggers are copied under the lock and called outside it, so a slow logger
					// does not block adding or removing loggers.
					var loggers = new List<ICommunicationLogger>();
					lock (_loggerLock)
					{
						loggers.AddRange(_loggers);
					}
					foreach (ICommunicationLogger logger in loggers)
					{
						logger.LogTransactions(loggerCache);
					}
				}
				else
				{
					responseList = originalResponseList;
				}

				#endregion

				return responseList;
			}
			finally
			{
				#region logging

				// The entries are removed in finally, so a failed EndCommunicationRequest also
				// drops its table entries.
				if (hasLogger)
				{
					lock (_loggerLock)
					{
						_pendingTransactionInfoTable.Remove(asyncResult);
						_transactionIdMappingInfoTable.Remove(asyncResult);
					}
				}

				#endregion
			}
		}

		/// <summary>
		/// Cancel Operation "CommunicationRequest", DTM is RequestSender.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> object that represents the <see cref="BeginCommunicationRequest"/> call.</param>
		public virtual void CancelCommunicationRequest(IAsyncResult asyncResult)
		{
			if (_disposed)
				throw new ObjectDisposedException("The object has been disposed.");

			// Cancellation goes straight to the parent channel with the parent's IAsyncResult.
			GetParentChannel().CancelCommunicationRequest(asyncResult);
		}

		#endregion

		#region public methods

		/// <summary>
		/// Determines whether the DTM is on-line.
		/// </summary>
		/// <returns>Returns true, if the DTM is on-line, otherwise false.</returns>
		public bool IsDtmOnline()
		{
			if (_disposed)
				throw new ObjectDisposedException("The object has been disposed.");

			// Relies on the enum order: CommunicationAllowed, Connecting, CheckingDeviceType,
			// Disconnecting, DisconnectingDeviceTypeCheckFailed and ConnectionEstablished all
			// count as online.
			return CurrentState >= CommunicationManagerState.CommunicationAllowed;
		}

		/// <summary>
		/// Gets the CommunicationReference of the ParentChannel that was returned in the ConnectResponse.
		/// </summary>
		/// <param name="communicationReference"><see cref="Guid"/> communicationReference</param>
		public Guid GetConnectionCommunicationReference(Guid communicationReference)
		{
			if (!ExistingConnection(communicationReference))
				throw new FdtOperationFailedException("Invalid communicationReference.");

			// Every valid client reference maps to the one parent reference, so all clients share
			// a single parent connection.
			return _communicationReference;
		}

		/// <summary>
		/// Releases all resources.
		/// </summary>
		public void Release()
		{
			// Disposes without suppressing finalization, unlike Dispose().
			Dispose(true);
		}

		#endregion

		/// <summary>
		/// Stores the state and sets exactly the matching event under the state lock, so waiters
		/// never see the events disagree with _state.
		/// </summary>
		protected void SetState(CommunicationManagerState state)
		{
			lock (_stateLock)
			{
				_state = state;

				// Initial, CommunicationNotAllowed and CommunicationAllowed are all settled "not
				// connected" states and signal only the not-established event.
				if (_state == CommunicationManagerState.Initial)
				{
					_connectionNotEstablishedState.Set();
					_connectionEstablishedState.Reset();
					_disconnectingDeviceTypeCheckFailedState.Reset();
				}
				else if (_state == CommunicationManagerState.CommunicationNotAllowed)
				{
					_connectionNotEstablishedState.Set();
					_connectionEstablishedState.Reset();
					_disconnectingDeviceTypeCheckFailedState.Reset();
				}
				else if (_state == CommunicationManagerState.CommunicationAllowed)
				{
					_connectionNotEstablishedState.Set();
					_connectionEstablishedState.Reset();
					_disconnectingDeviceTypeCheckFailedState.Reset();
				}
				else if (_state == CommunicationManagerState.ConnectionEstablished)
				{
					// Only this state signals the established event, which is index 0 in both wait
					// methods and thus their only success result.
					_connectionNotEstablishedState.Reset();
					_connectionEstablishedState.Set();
					_disconnectingDeviceTypeCheckFailedState.Reset();
				}
				else if (_state == CommunicationManagerState.Connecting)
				{
					// Connecting, Disconnecting and CheckingDeviceType reset all three events, so
					// every wait blocks until the state settles.
					_connectionNotEstablishedState.Reset();
					_connectionEstablishedState.Reset();
					_disconnectingDeviceTypeCheckFailedState.Reset();
				}
				else if (_state == CommunicationManagerState.Disconnecting)
				{
					_connectionNotEstablishedState.Reset();
					_connectionEstablishedState.Reset();
					_disconnectingDeviceTypeCheckFailedState.Reset();
				}
				else if (_state == CommunicationManagerState.DisconnectingDeviceTypeCheckFailed)
				{
					// Signals only the device type check failure event, which only
					// WaitForGetConnectionResult watches; WaitForConnectionState keeps blocking
					// until DisconnectCallback settles the state.
					_connectionNotEstablishedState.Reset();
					_connectionEstablishedState.Reset();
					_disconnectingDeviceTypeCheckFailedState.Set();
				}
				else if (_state == CommunicationManagerState.CheckingDeviceType)
				{
					_connectionNotEstablishedState.Reset();
					_connectionEstablishedState.Reset();
					_disconnectingDeviceTypeCheckFailedState.Reset();
				}
			}
		}

		/// <summary>
		/// Stores the modes, then waits for a settled state. Online mode starts the parent connect
		/// immediately; Offline mode only allows communication, so the connect happens on the first
		/// GetConnection. Any other mode throws before the going-online UI event is sent.
		/// </summary>
		protected virtual void StartCommunication(ConnectMode onlineConnectMode,
												  DeviceTypeCheckMode deviceTypeCheckMode)
		{
			_connectMode = onlineConnectMode;
			_deviceTypeCheckMode = deviceTypeCheckMode;
			// Blocks while a connect, device type check or disconnect is still in progress.
			WaitForConnectionState();

			if (onlineConnectMode == ConnectMode.Online)
			{
				lock (_stateLock)
				{
					var connectRequest = CreateConnectRequest();

					ConnectionAsyncResult = GetParentChannel().BeginConnect(connectRequest, ConnectAbortCallback, null,
                                                                            ConnectCallback, deviceTypeCheckMode);

					SetState(CommunicationManagerState.Connecting);
				}
			}
			else if (onlineConnectMode == ConnectMode.Offline)
				SetState(CommunicationManagerState.CommunicationAllowed);
			else
				throw new ArgumentException("Invalid onlinedConnectMode", "onlineConnectMode");

			// Notifies the UI that the DTM went online and refreshes the device model's functions.
			_deviceModel.DtmComponent.Functions.SendUiFunctionEvent(new DtmGoOnlineEventData());
			_deviceModel.RefreshFunctions();
		}

		/// <summary>
		/// Waits for a settled state. Without a parent connection (CommunicationAllowed) it only
		/// withdraws permission; otherwise it disconnects synchronously and clears all client
		/// references.
		/// </summary>
		protected virtual void StopCommunication(ManualDtmOperation operation, ProgressCallback progress)
		{
			WaitForConnectionState();

			if (CurrentState == CommunicationManagerState.CommunicationAllowed)
			{
				SetState(CommunicationManagerState.CommunicationNotAllowed);
				operation.SetCompleted();
			}
			else
			{
				SetState(CommunicationManagerState.Disconnecting);

				try
				{
					StopCommunication(progress, operation.AsyncState);
					RemoveAllConnections();
					
					SetState(CommunicationManagerState.CommunicationNotAllowed);
					operation.SetCompleted();
				}
				catch (FdtConnectionAbortedException)
				{
					// A connection already aborted by the parent counts as disconnected: state and
					// references are cleared and the operation still completes.
					SetState(CommunicationManagerState.CommunicationNotAllowed);

					lock (_connectionListLock)
					{
						RemoveAllConnections();
						_communicationReference = Guid.Empty;
					}

					operation.SetCompleted();
				}
				catch (Exception ex)
				{
					// On any other failure the state returns to ConnectionEstablished and the
					// method returns before the going-offline UI event.
					operation.SetException(ex);
					SetState(CommunicationManagerState.ConnectionEstablished);
					return;
				}
			}

			_deviceModel.DtmComponent.Functions.SendUiFunctionEvent(new DtmGoOfflineEventData());
			_deviceModel.RefreshFunctions();
		}

		/// <summary>
		/// Waits until the current connection state has been reached (sync before doing real work).
		/// </summary>
		protected bool WaitForConnectionState()
		{
			// Returns true only if the established event (index 0) fires; it blocks indefinitely
			// while the state is transitional.
			return WaitHandle.WaitAny(new WaitHandle[] { _connectionEstablishedState, _connectionNotEstablishedState }) == 0;
		}

		/// <summary>
		/// Waits until the GetConnection operation is completed.
		/// </summary>
		protected bool WaitForGetConnectionResult()
		{
			// Like WaitForConnectionState but also wakes on a failed device type check, so a
			// waiting GetConnection can fail instead of blocking through the disconnect.
			return WaitHandle.WaitAny(new WaitHandle[] { _connectionEstablishedState, _connectionNotEstablishedState, _disconnectingDeviceTypeCheckFailedState }) == 0;
		}

		/// <summary>
		/// Gets the GatewayChannel
		/// </summary>
		protected IParentCommunication GetParentChannel()
		{
			return _deviceModel.DtmComponent.ParentCommunicationChannel.Communication;
		}

		/// <summary>
		/// Creates a <see cref="DisconnectRequest"/> object that can be used to close a connection.
		/// </summary>
		/// <param name="communicationReference">"communicationReference" to the connection to be closed.</param>
		/// <param name="abortPendingTransactions">Whether to abort pending transactions.</param>
		/// <returns>A configured <see cref="DisconnectRequest"/> object.</returns>
		protected DisconnectRequest CreateDisconnectRequest(Guid communicationReference, AbortPendingTransactions abortPendingTransactions)
		{
			// Builds the request with the derived class, then turns on AbortPendingTransactions
			// only for AbortPendingTransactions.Yes.
			var request = CreateDisconnectRequest(communicationReference);
			if (abortPendingTransactions == AbortPendingTransactions.Yes)
				request.AbortPendingTransactions = true;

			return request;
		}

		#region Callback methods

		/// <summary>
		/// Subscribers are notified before and after the bookkeeping, so the Handled event sees the
		/// reset state.
		/// </summary>
		protected virtual void ConnectAbortCallback(AbortMessage abortMessage)
		{
			OnConnectionAbortHandling(abortMessage);

			HandleAbortCallback(abortMessage);
			
			OnConnectionAbortHandled(abortMessage);
		}

		/// <summary>
		/// After an abort the state returns to CommunicationAllowed, so the next GetConnection
		/// reconnects. All client references are cleared, so BeginCommunicationRequest rejects the
		/// old ones.
		/// </summary>
		private void HandleAbortCallback(AbortMessage abortMessage)
		{
			if (abortMessage != null)
			{
				if (NeedInformUserConnectionAborted(abortMessage.CommunicationReference))
				{
					InformUserConnectionAborted(abortMessage);
				}
			}
			
			ConnectionAsyncResult = null;
			SetState(CommunicationManagerState.CommunicationAllowed);
			_deviceModel.DtmComponent.Functions.SendUiFunctionEvent(new DtmGoNotConnectedEventData());
			lock (_connectionListLock)
			{
				_communicationReference = Guid.Empty;
				_connections.Clear();
			}
		}

		/// <summary>
		/// Hook for derived classes; by default every abort is reported.
		/// </summary>
		protected virtual bool NeedInformUserConnectionAborted(Guid communicationReference)
		{
			return true;
		}

		/// <summary>
		/// Builds one header line and one line per abort detail, with the aborting DTM's label and
		/// cause, and logs the text as an error.
		/// </summary>
		protected virtual void InformUserConnectionAborted(AbortMessage abortmessage)
		{
			var sb = new StringBuilder();
			sb.AppendLine(string.Format("The connection \"{0}\" has been aborted by parent channel.", abortmessage.CommunicationReference));
			foreach (AbortDetails abortDetail in abortmessage.Details)
			{
				sb.Append(string.Format("DTM \"{0}\" aborted the connection. ", abortDetail.DtmSystemGuiLabel));
				sb.AppendLine(string.Format("Cause: {0}", abortDetail.Cause));
			}
			_deviceModel.DtmComponent.Logger.LogError(this, sb.ToString());
		}

		#endregion

        /// <summary>
        /// Adding a logger makes later BeginCommunicationRequest calls substitute and map
        /// transaction IDs.
        /// </summary>
        protected void AddCommunicationLogger(ICommunicationLogger logger)
		{
			lock (_loggerLock)
			{
				_loggers.Add(logger);
			}
		}

        protected void RemoveCommunicationLogger(ICommunicationLogger logger)
		{
			lock (_loggerLock)
			{
				_loggers.Remove(logger);
			}
		}

        /// <summary>
        /// Returns a copy of the client reference list taken under the lock, so callers can
        /// enumerate it while connections change.
        /// </summary>
        internal IEnumerable<Guid> GetDummyCommunicationReferences(Guid realCommunicationReference)
		{
			lock (_connectionListLock)
			{
				return _connections.GetRange(0, _connections.Count);
			}
		}

		#endregion

		#region private methods

		#region CommunicationManager 

		/// <summary>
		/// Completion of the parent BeginConnect. A failed EndConnect returns to
		/// CommunicationAllowed, which signals the not-established event so a waiting GetConnection
		/// fails. With the check mode Off the connection is established at once; otherwise the
		/// derived device type check runs on a dedicated thread.
		/// </summary>
		private void ConnectCallback(IAsyncResult asyncResult)
		{
			ConnectionAsyncResult = null;

			try
			{
				ConnectResponse connectResponse = GetParentChannel().EndConnect(asyncResult);
				_communicationReference = connectResponse.CommunicationReference;
			}
			catch
			{
				SetState(CommunicationManagerState.CommunicationAllowed);
				return;
			}

			try
			{
				// The async state must be the DeviceTypeCheckMode passed to BeginConnect; any
				// other type is logged and the cast exception rethrown.
				if ((DeviceTypeCheckMode)asyncResult.AsyncState == DeviceTypeCheckMode.Off)
				{
					SetState(CommunicationManagerState.ConnectionEstablished);
					_deviceModel.DtmComponent.Functions.SendUiFunctionEvent(new DtmGoConnectedOnlineEventData());
					return;
				}
			}
			catch (InvalidCastException ex)
			{
				_deviceModel.DtmComponent.Logger.LogError(this, ex, "Failed to convert AsyncState to DeviceTypeCheckMode.");
				throw;
			}

			// CheckingDeviceType keeps all events reset, so waiting GetConnection calls stay
			// blocked until the check result is set.
			SetState(CommunicationManagerState.CheckingDeviceType);

			var checkDeviceTypeOperation = new ManualDtmOperation<DeviceTypeCheckResult>(
				"CheckDeviceType",
				operation => CheckDeviceType(operation, _communicationReference),
				CheckDeviceTypeCallback,
				null);

			_deviceModel.DtmComponent.DtmOperation.Start(checkDeviceTypeOperation, DtmOperationExecutionType.DedicatedThread);
		}

		/// <summary>
		/// A result that is not the expected operation type counts as Other; an exception from the
		/// check counts as Incorrect.
		/// </summary>
		private void CheckDeviceTypeCallback(IAsyncResult asyncResult)
		{
			var result = asyncResult as ManualDtmOperation<DeviceTypeCheckResult>;
			if (result == null)
			{
				SetDeviceTypeCheckResult(DeviceTypeCheckResult.Other);
				return;
			}

			DeviceTypeCheckResult checkResult;
			try
			{
				checkResult = result.GetResult();
			}
			catch (Exception)
			{
				checkResult = DeviceTypeCheckResult.Incorrect;
			}

			SetDeviceTypeCheckResult(checkResult);
		}

		/// <summary>
		/// The result always goes to the parent first. Anything other than Correct starts a
		/// disconnect that aborts pending transactions; if that disconnect cannot even be started,
		/// the connection is kept as established.
		/// </summary>
		private void SetDeviceTypeCheckResult(DeviceTypeCheckResult deviceTypeCheckResult)
		{
			GetParentChannel().SetDeviceTypeCheckResult(deviceTypeCheckResult);
			if (deviceTypeCheckResult != DeviceTypeCheckResult.Correct)
			{
				try
				{
					SetState(CommunicationManagerState.DisconnectingDeviceTypeCheckFailed);

					var request = CreateDisconnectRequest(_communicationReference, AbortPendingTransactions.Yes);
					GetParentChannel().BeginDisconnect(request, null, DisconnectCallback, null);
				}
				catch (Exception)
				{
					SetState(CommunicationManagerState.ConnectionEstablished);
					_deviceModel.DtmComponent.Functions.SendUiFunctionEvent(new DtmGoConnectedOnlineEventData());
				}
			}
			else
			{
				SetState(CommunicationManagerState.ConnectionEstablished);
				_deviceModel.DtmComponent.Functions.SendUiFunctionEvent(new DtmGoConnectedOnlineEventData());
			}
		}

		/// <summary>
		/// Completes the disconnect started after a failed device type check, clearing the parent
		/// reference when EndDisconnect succeeds; the final state is CommunicationAllowed, so a
		/// later GetConnection can reconnect.
		/// </summary>
		private void DisconnectCallback(IAsyncResult asyncResult)
		{
			try
			{
				GetParentChannel().EndDisconnect(asyncResult);
				_communicationReference = Guid.Empty;
			}
			catch (Exception)
			{
				SetState(CommunicationManagerState.ConnectionEstablished);
				_deviceModel.DtmComponent.Functions.SendUiFunctionEvent(new DtmGoConnectedOnlineEventData());
			}

			SetState(CommunicationManagerState.CommunicationAllowed);
		}

		/// <summary>
		/// Synchronous parent disconnect: BeginDisconnect and EndDisconnect run back to back on the
		/// calling thread, and nothing is done when no parent reference is set.
		/// </summary>
		private void StopCommunication(ProgressCallback progressCallback, object asyncState, AbortPendingTransactions abortPendingTransactions = AbortPendingTransactions.No)
		{
			if (_communicationReference != Guid.Empty)
			{
				var request = CreateDisconnectRequest(_communicationReference, abortPendingTransactions);
				IAsyncResult asyncResult = GetParentChannel().BeginDisconnect(request, progressCallback, null, asyncState);
				GetParentChannel().EndDisconnect(asyncResult);
				_communicationReference = Guid.Empty;

				OnConnectionClose();
				_deviceModel.DtmComponent.Functions.SendUiFunctionEvent(new DtmGoNotConnectedEventData());
			}
		}

		/// <summary>
		/// An unknown reference completes at once, with progress 0 and 100 reported. Closing the
		/// last client in Offline mode also disconnects from the parent, while in Online mode the
		/// parent connection stays open until StopCommunication. Example: with two clients, the
		/// first close only removes its reference and the second disconnects.
		/// </summary>
		private void CloseConnection(ManualDtmOperation operation, Guid communicationReference, ProgressCallback progressCallback, AbortPendingTransactions abortPendingTransactions)
		{
			lock (_connectOperationLock)
			{
				if (!ExistingConnection(communicationReference))
				{
					if (progressCallback != null)
					{
						progressCallback(new ProgressInfo(0), operation.AsyncState);
					}

					operation.SetCompleted();

					if (progressCallback != null)
					{
						progressCallback(new ProgressInfo(100), operation.AsyncState);
					}

					return;
				}

				// Counts only client references; the parent reference itself is not in the list.
				if (LastConnection())
				{
					if (_connectMode == ConnectMode.Offline)
					{
						WaitForConnectionState();
						if (CurrentState == CommunicationManagerState.ConnectionEstablished)
						{
							SetState(CommunicationManagerState.Disconnecting);
							try
							{
								StopCommunication(progressCallback, operation.AsyncState, abortPendingTransactions);
								SetState(CommunicationManagerState.CommunicationAllowed);
							}
							catch (Exception ex)
							{
								SetState(CommunicationManagerState.ConnectionEstablished);
								operation.SetException(ex);
								return;
							}
						}
					}
				}

				RemoveConnection(communicationReference);
				operation.SetCompleted();
			}
		}

		private void AddConnection(Guid communicationReference)
		{
			lock (_connectionListLock)
			{
				_connections.Add(communicationReference);
			}
		}

		private void RemoveConnection(Guid communicationReference)
		{
			lock (_connectionListLock)
			{
				_connections.Remove(communicationReference);
			}
		}

		private void RemoveAllConnections()
		{
			lock (_connectionListLock)
			{
				_connections.Clear();
			}
		}

		/// <summary>
		/// True for the parent reference or any issued client reference, checked under the same
		/// lock that guards both.
		/// </summary>
		private bool ExistingConnection(Guid communicationReference)
		{
			bool result;
			lock (_connectionListLock)
			{
				result = communicationReference == _communicationReference ||
				         _connections.Any(item => item == communicationReference);
			}
			return result;
		}

		private bool LastConnection()
		{
			return ConnectionCount() == 1;
		}

		private int ConnectionCount()
		{
			int count;
			lock (_connectionListLock)
			{
				count = _connections.Count;
			}
			return count;
		}

		/// <summary>
		/// Locked because it is written from parent callback threads and read by
		/// CancelGetConnection.
		/// </summary>
		private IAsyncResult ConnectionAsyncResult
		{
			get {lock (_asyncResultLock)
				{
					return _connectAsyncResult;
				}
}
			set {lock (_asyncResultLock)
				{
					_connectAsyncResult = value;
				}
}
		}

		#endregion

		#endregion

		#region nested classes

		/// <summary>
		/// Pairs a caller's transaction ID with the generated ID sent to the parent, so responses
		/// can be renamed back.
		/// </summary>
		private class TransactionIdMappingInfo
		{
			public TransactionIdMappingInfo(string originalId, string mappedId)
			{
				OriginalId = originalId;
				MappedId = mappedId;
			}

			public string OriginalId { get; private set; }

			public string MappedId { get; private set; }
		}

		#endregion

		#region abstract methods

		/// <summary>
		/// Builds the request for BeginConnect; called while _stateLock is held.
		/// </summary>
		protected abstract ConnectRequest CreateConnectRequest();

		protected abstract DisconnectRequest CreateDisconnectRequest(Guid communicationReference);

		/// <summary>
		/// Runs on a dedicated thread and must complete the operation with a DeviceTypeCheckResult;
		/// an exception is treated as Incorrect.
		/// </summary>
		protected abstract void CheckDeviceType(ManualDtmOperation<DeviceTypeCheckResult> operation, Guid communicationReference);

		#endregion
	}

	#endregion
}
