/*
 * Runs a batch of parameter read and write requests against a device as one asynchronous
 * operation. It wraps a SimpleCommunicationJob in a ManualDtmOperation started through the device
 * model's DTM operation service, then chains three steps through callbacks: establish the
 * connection, communicate, and close the connection. Progress is reported on an overall scale: the
 * connection covers the first 10 percent, communication the next 80, and 100 is reported once
 * closing finishes. The connection reference and the in-flight async results are state shared
 * across those callbacks. The async results are read and written under a lock so cancellation can
 * reach whichever step is active, and a non-empty reference tells the error path that the
 * connection must be closed before the job fails.
 */
namespace SydaRio.DtmManager.Communication
{
    using System;
    using System.Globalization;
    using Fdt;
    using Fdt.Communication;
    using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
    using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
    using FdtIntegration;
    using Globalization;
    using Parameter;

    public class CommunicationJob
    {
        private const string CommunicationJobGroup = "CommunicationJob";
        /// <summary>
        /// Share of the overall percentage given to connection setup; ConnectionProgress scales the
        /// connection's 0–100 onto 0–10.
        /// </summary>
        private const int PercentOfConnection = 10;
        /// <summary>
        /// Share of the overall percentage given to data exchange; it is added on top of the last
        /// connection percentage.
        /// </summary>
        private const int PercentOfCommunication = 80;
        private readonly DeviceModelBase _deviceModel;
        private readonly DtmOperationExecutionType _operationExecutionType;
        /// <summary>
        /// Guid.Empty means no connection is open, so HandleException fails the job without trying
        /// to close anything.
        /// </summary>
        private Guid _communicationReference;
        /// <summary>
        /// Guards _connectionOperation and _communicationOperation, which callbacks clear while
        /// CancelExecute may read them from another thread.
        /// </summary>
        private readonly object _asyncResultLock = new object();
        private IAsyncResult _connectionOperation;
        /// <summary>
        /// Base percentage that communication progress is added to; it is set from connection
        /// progress or defaulted to PercentOfConnection.
        /// </summary>
        private int _lastOverallPercentComplete;
        private IAsyncResult _communicationOperation;
        private readonly SimpleCommunicationJob _simpleCommunicationJob;

        /// <summary>
        /// Same as the other constructor, with an empty resource token as the communication
        /// description.
        /// </summary>
        public CommunicationJob(DeviceModelBase deviceModel, IWorkingCopy workingCopy, DtmOperationExecutionType operationExecutionType, CultureInfo cultureInfo = null)
            : this(deviceModel, workingCopy, operationExecutionType, new ResourceToken(string.Empty), cultureInfo)
        {
        }

        public CommunicationJob(DeviceModelBase deviceModel, IWorkingCopy workingCopy, DtmOperationExecutionType operationExecutionType, ResourceToken communicationDescription, CultureInfo cultureInfo = null)
        {
            _simpleCommunicationJob = new SimpleCommunicationJob(deviceModel, workingCopy, operationExecutionType, communicationDescription, cultureInfo);
            _deviceModel = deviceModel;
            _operationExecutionType = operationExecutionType;
            _lastOverallPercentComplete = 0;
            _communicationReference = Guid.Empty;
        }

        public void AddReadRequest(ParameterReadRequest parameterReadRequest)
        {
            _simpleCommunicationJob.AddReadRequest(parameterReadRequest);
        }

        public void AddWriteRequest(ParameterWriteRequest parameterWriteRequest)
        {
            _simpleCommunicationJob.AddWriteRequest(parameterWriteRequest);
        }

        /// <summary>
        /// The returned ManualDtmOperation is the handle that callers pass to EndExecute and
        /// CancelExecute. Its body, DoExecute, only starts the connection; the rest runs in
        /// callbacks until SetCompleted or SetException ends it.
        /// </summary>
        public IAsyncResult BeginExecute(AsyncCallback callback, Fdt.ProgressCallback progress, object asyncState)
        {
            var communicationJobOperation = new ManualDtmOperation(CommunicationJobGroup,
                                                                   (operation, token) => DoExecute(operation, token, progress, asyncState),
                                                                   callback, asyncState);

            _deviceModel.DtmComponent.DtmOperation.Start(CommunicationJobGroup, communicationJobOperation, _operationExecutionType);
            return communicationJobOperation;
        }

        public void EndExecute(IAsyncResult asyncResult)
        {
            DtmOperation.End(asyncResult);
        }

        /// <summary>
        /// Throws FdtInvalidReferenceException for any result not created by BeginExecute.
        /// Otherwise it cancels the outer operation first, so that GetConnectionCallback's token
        /// check stops the chain, then cancels whichever inner step is still recorded.
        /// </summary>
        public void CancelExecute(IAsyncResult asyncResult)
        {
            var operation = asyncResult as ManualDtmOperation;
            if (!(asyncResult is ManualDtmOperation))
            {
                throw new FdtInvalidReferenceException("Invalid async result.");
            }
            operation.Cancel();
            lock (_asyncResultLock)
            {
                if (_connectionOperation != null)
                {
                    _simpleCommunicationJob.CancelEstablishConnection(_connectionOperation);
                }
                if (_communicationOperation != null)
                {
                    _simpleCommunicationJob.CancelCommunication(_communicationOperation);
                }
            }
        }

        /// <summary>
        /// Write-only, and set under the lock, so CancelExecute never reads a half-updated step
        /// while a callback is replacing it.
        /// </summary>
        private IAsyncResult ConnectionOperation
        {
            set
            {
                lock (_asyncResultLock)
                {
                    _connectionOperation = value;
                }
            }
        }

        private IAsyncResult CommunicationOperation
        {
            set
            {
                lock (_asyncResultLock)
                {
                    _communicationOperation = value;
                }
            }
        }

        private void DoExecute(ManualDtmOperation communicationJobOperation, DtmOperationCancellationToken token, Fdt.ProgressCallback progress, object asyncState)
        {
            // Clears the reference and percentage left over from an earlier run on this instance.
            ResetState();

            try
            {
                ConnectionOperation = _simpleCommunicationJob.BeginEstablishConnection(asyncResult => GetConnectionCallback(asyncResult, communicationJobOperation, token, progress),
                    (progressInfo, state) => ConnectionProgress(progressInfo, progress, state), asyncState);
            }
            catch (Exception exception)
            {
                // The reference is still empty here, so HandleException fails the operation
                // directly without closing anything.
                HandleException(communicationJobOperation, exception);
            }
        }

        private void ResetState()
        {
            _communicationReference = Guid.Empty;
            _lastOverallPercentComplete = 0;
        }

        private void GetConnectionCallback(IAsyncResult asyncResult, ManualDtmOperation communicationJobOperation, DtmOperationCancellationToken token, Fdt.ProgressCallback overallProgressCallback)
        {
            try
            {
                // Cleared before ending the connection step, so a later cancel does not target a
                // step that has already finished.
                ConnectionOperation = null;
                _communicationReference = _simpleCommunicationJob.EndEstablishConnection(asyncResult);
                // Covers runs where the connection reported no progress, for example when no
                // progress callback was given. Then communication starts at 10. If the connection
                // reached 50 percent, the base stays 5 and communication maps onto 5–85.
                if (_lastOverallPercentComplete == 0)
                {
                    _lastOverallPercentComplete = PercentOfConnection;
                }
                // Checked only after the connection is open. A cancel during connecting therefore
                // lands here, and HandleException closes the connection because the reference is
                // now set.
                token.ThrowIfCancellationRequested();
                CommunicationOperation = _simpleCommunicationJob.BeginCommunication(_communicationReference, asyncRes => CommunicationCallback(asyncRes, communicationJobOperation, overallProgressCallback),
                    (progressInfo, state) => CommunicationProgress(progressInfo, overallProgressCallback, communicationJobOperation.AsyncState), communicationJobOperation.AsyncState);
            }
            catch (Exception exception)
            {
                HandleException(communicationJobOperation, exception);
            }
        }

        /// <summary>
        /// When a connection is open, it closes it first and reports the original exception from
        /// the close callback. If the close cannot even start, it logs that failure and sets the
        /// original exception at once. Without a connection, it fails the operation immediately.
        /// </summary>
        private void HandleException(ManualDtmOperation communicationJobOperation, Exception exception)
        {
            if (_communicationReference != Guid.Empty)
            {
                try
                {
                    _deviceModel.CommunicationProvider.BeginCloseConnection(_communicationReference, asyncResult => CloseConnectionCallBack(asyncResult, communicationJobOperation, exception), AbortPendingTransactions.No);
                }
                catch (Exception closingException)
                {
                    _deviceModel.DtmComponent.Logger.LogError(this, closingException, "Failed to close the connection.");
                    if (communicationJobOperation != null)
                    {
                        communicationJobOperation.SetException(exception);
                    }
                }
            }
            else if (communicationJobOperation != null)
            {
                communicationJobOperation.SetException(exception);
            }
        }

        /// <summary>
        /// On success, completion waits for the close callback, which reports 100 percent. If
        /// starting the close throws, the job still completes successfully after logging. A failure
        /// ending communication goes through HandleException, which closes the still-open
        /// connection.
        /// </summary>
        private void CommunicationCallback(IAsyncResult asyncResult, ManualDtmOperation communicationJobOperation, Fdt.ProgressCallback progress)
        {
            try
            {
                CommunicationOperation = null;
                _simpleCommunicationJob.EndCommunication(asyncResult);
                try
                {
                    _deviceModel.CommunicationProvider.BeginCloseConnection(_communicationReference, result => CloseConnectionCallBack(result, communicationJobOperation, progress),
                        AbortPendingTransactions.No);
                }
                catch (Exception closingException)
                {
                    _deviceModel.DtmComponent.Logger.LogError(this, closingException, "Failed to close the connection.");
                    FinishExecute(communicationJobOperation);
                }
            }
            catch (Exception exception)
            {
                _deviceModel.DtmComponent.Logger.LogError(this, exception, "Failed to communication with device.");
                HandleException(communicationJobOperation, exception);
            }
        }

        /// <summary>
        /// Error-path close: the job always fails with the original exception, whatever the close
        /// outcome. The reference is cleared only when the close succeeds.
        /// </summary>
        private void CloseConnectionCallBack(IAsyncResult asyncResult, ManualDtmOperation communicationJobOperation, Exception exception)
        {
            try
            {
                _simpleCommunicationJob.EndCloseConnection(asyncResult);
                _communicationReference = Guid.Empty;
            }
            catch (Exception closingException)
            {
                _deviceModel.DtmComponent.Logger.LogError(this, closingException, "Failed to close the connection.");
            }
            finally
            {
                if (communicationJobOperation != null)
                {
                    communicationJobOperation.SetException(exception);
                }
            }
        }

        /// <summary>
        /// Success-path close: a failed close is only logged, and the job still reports 100 percent
        /// and completes through FinishExecute, which also clears the reference.
        /// </summary>
        private void CloseConnectionCallBack(IAsyncResult asyncResult, ManualDtmOperation communicationJobOperation, Fdt.ProgressCallback overallProgressCallback)
        {
            try
            {
                _simpleCommunicationJob.EndCloseConnection(asyncResult);
            }
            catch (Exception closingException)
            {
                _deviceModel.DtmComponent.Logger.LogError(this, closingException, "Failed to close the connection.");
            }
            finally
            {
                if (overallProgressCallback != null)
                {
                    overallProgressCallback(new ProgressInfo(100), communicationJobOperation.AsyncState);
                }
                FinishExecute(communicationJobOperation);
            }
        }

        private void ConnectionProgress(ProgressInfo connectionProgressInfo, Fdt.ProgressCallback progressCallback, object asyncState)
        {
            if (progressCallback != null)
            {
                // Integer arithmetic that truncates. For example, 50 percent gives 50*10/100 = 5
                // and 15 percent gives 1.
                int newPercentComplete = connectionProgressInfo.PercentComplete * PercentOfConnection / 100;
                var overallProgressInfo = new ProgressInfo(newPercentComplete) {Message = connectionProgressInfo.Message};
                progressCallback(overallProgressInfo, asyncState);
                // Stored only when a callback exists, so without one the base stays 0 and
                // GetConnectionCallback defaults it to 10.
                _lastOverallPercentComplete = newPercentComplete;
            }
        }

        private void CommunicationProgress(ProgressInfo communicationProgressInfo, Fdt.ProgressCallback progressCallback, object asyncState)
        {
            if (progressCallback != null)
            {
                // With a base of 10, 50 percent gives 10 + 50*80/100 = 50, and 100 percent gives
                // 90; the last 10 percent comes only from the close callback.
                var overallProgressInfo = new ProgressInfo(_lastOverallPercentComplete + communicationProgressInfo.PercentComplete * PercentOfCommunication / 100) { Message = communicationProgressInfo.Message };
                progressCallback(overallProgressInfo, asyncState);
            }
        }

        /// <summary>
        /// Clears the reference so a later HandleException on this instance does not try to close a
        /// connection that is no longer in use.
        /// </summary>
        private void FinishExecute(ManualDtmOperation communicationJobOperation)
        {
            _communicationReference = Guid.Empty;
            communicationJobOperation.SetCompleted();
        }
    }

    /// <summary>
    /// Event data carrying an AbortMessage, set once in the constructor and read-only to other
    /// classes.
    /// </summary>
    public class ConnectionAbortHandlingEventArgs : EventArgs
    {
        public ConnectionAbortHandlingEventArgs(AbortMessage abortMessage)
        {
            AbortMessage = abortMessage;
        }

        public AbortMessage AbortMessage { get; private set; }
    }
}
