/*
 * Runs a list of transaction requests against a device as one cancellable operation: get a
 * connection, send the requests over it, close the connection, then complete with the responses or
 * the exception. Control passes through chained callbacks: DoTransaction asks for a connection,
 * GetConnectionCallback starts the communication request, and CommunicationCallback hands off to
 * FinishTransactionJob or StopTransactionJob. A CloseConnectionCallBack overload then completes
 * the operation. The two pending provider requests are kept under a lock so CancelExecute can
 * cancel whichever step is in flight. Each BeginExecute is paired with EndExecute to collect the
 * responses.
 */
using System;
using Fdt;
using Fdt.Communication;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Infrastructure;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;

namespace SydaRio.DtmManager.Communication
{
    /// <summary>
    /// Job for perform transaction in protocol level.
    /// </summary>
    public class TransactionJob
    {
        /// <summary>
        /// Used both as the operation's name and as the group passed to DtmOperation.Start.
        /// </summary>
        private const string TransactionJobGroup = "TransactionJob";
        /// <summary>
        /// Guards the two pending-request fields below, which the callbacks write and CancelExecute
        /// reads.
        /// </summary>
        private readonly object _asyncResultLock = new object();
        private readonly CommunicationProviderBase _communicationProvider;
        private readonly IDtmComponent _dtmComponent;
        private readonly DtmOperationExecutionType _operationExecutionType;
        /// <summary>
        /// Pending connection request; set by DoTransaction and set back to null as soon as
        /// GetConnectionCallback runs.
        /// </summary>
        private IAsyncResult _connectionOperation;
        /// <summary>
        /// Pending communication request; set in GetConnectionCallback and set back to null when
        /// CommunicationCallback runs.
        /// </summary>
        private IAsyncResult _communicationOperation;

        /// <summary>
        /// Initializes a new instance of the <see cref="TransactionJob"/> class.
        /// </summary>
        /// <param name="communicationProvider">The communication provider.</param>
        /// <param name="dtmComponent">The common component interface.</param>
        /// <param name="operationExecutionType">The dtm operation execution type.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Throwing when the communicationProvider is null.
        /// Throwing when the dtmComponent is null.
        /// </exception>
        public TransactionJob(CommunicationProviderBase communicationProvider, IDtmComponent dtmComponent, DtmOperationExecutionType operationExecutionType)
        {
            // Only the two references are checked; the execution type is an enum value and is
            // stored as given.
            if (communicationProvider == null)
            {
                throw new ArgumentNullException("communicationProvider");
            }

            if (dtmComponent == null)
            {
                throw new ArgumentNullException("dtmComponent");
            }

            this._communicationProvider = communicationProvider;
            this._dtmComponent = dtmComponent;
            this._operationExecutionType = operationExecutionType;
        }

        /// <summary>
        /// Starts execution of an asynchronous job for performing transaction to device.
        /// </summary>
        /// <param name="requests">The requests. Cannot be null.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="progress">The progress callback. Cannot be null.</param>
        /// <param name="asyncState">State of the async.</param>
        /// <returns>An asynchrounous.</returns>
        public IAsyncResult BeginExecute(FdtList<TransactionRequest> requests, AsyncCallback callback, ProgressCallback progress, object asyncState)
        {
            // The work lambda receives the operation itself and its cancellation token; requests,
            // progress and asyncState are captured here and carried through the callback chain.
            var operation = new ManualDtmOperation<FdtList<TransactionResponse>>(
                TransactionJobGroup,
                (manualDtmOperation, cancellationToken) =>
                    {
                        this.DoTransaction(manualDtmOperation, cancellationToken, requests, progress, asyncState);
                    },
                callback,
                asyncState);

            // The returned operation doubles as the IAsyncResult that EndExecute and CancelExecute
            // expect.
            this._dtmComponent.DtmOperation.Start(TransactionJobGroup, operation, this._operationExecutionType);

            return operation;
        }

        /// <summary>
        /// Waits for the pending asynchronous job operation to complete and returns the job result.
        /// </summary>
        /// <remarks>
        /// The callback function can return the response data of every Transaction even if some exceptions are thrown.
        /// </remarks>
        /// <param name="asyncResult">Represents an asynchronous operation started with BeginDoTransaction.</param>
        /// <returns>Contains a list of transaction response.</returns>
        public FdtList<TransactionResponse> EndExecute(IAsyncResult asyncResult)
        {
            // The operation only completes when one of the callbacks below calls SetResult or
            // SetException, so every path through the chain ends in one of those.
            var result = DtmOperation<FdtList<TransactionResponse>>.End(asyncResult);
            return result;
        }

        /// <summary>
        /// Cancels an asynchronous job operation.
        /// </summary>
        /// <param name="asyncResult">Represents an asynchronous operation started with BeginExecute.</param>
        public void CancelExecute(IAsyncResult asyncResult)
        {
            // Any other IAsyncResult, including null, fails the check below and gets
            // FdtInvalidReferenceException.
            var operation = asyncResult as ManualDtmOperation<FdtList<TransactionResponse>>;

            if (asyncResult as ManualDtmOperation<FdtList<TransactionResponse>> == null)
            {
                throw new FdtInvalidReferenceException("Invalid async result.");
            }
            
            // Cancelling the operation first lets the token check in GetConnectionCallback stop a
            // job whose connection is still being set up.
            operation.Cancel();

            // Held while reading both fields so a callback cannot swap a field to null or to a new
            // request midway through.
            lock (this._asyncResultLock)
            {
                if (this._connectionOperation != null) 
                {
                    this._communicationProvider.CancelGetConnection(this._connectionOperation);
                }

                if (this._communicationOperation != null)
                {
                    this._communicationProvider.CancelCommunicationRequest(this._communicationOperation);
                }
            }
        }

        /// <summary>
        /// Write-only; the setter takes the lock so these writes stay ordered with the reads in
        /// CancelExecute.
        /// </summary>
        private IAsyncResult ConnectionOperation
        {
            set
            {
                lock (this._asyncResultLock)
                {
                    this._connectionOperation = value;
                }
            }
        }

        private IAsyncResult CommunicationOperation
        {
            set
            {
                lock (this._asyncResultLock)
                {
                    this._communicationOperation = value;
                }
            }
        }

        private void DoTransaction(ManualDtmOperation<FdtList<TransactionResponse>> operation, DtmOperationCancellationToken cancellationToken, FdtList<TransactionRequest> requests, ProgressCallback progress, object asyncState)
        {
            try
            {
                // The job operation is passed as async state, so later callbacks recover it from
                // asyncResult.AsyncState.
                this.ConnectionOperation = this._communicationProvider.BeginGetConnection(ar => GetConnectionCallback(ar, cancellationToken, requests, progress, asyncState), operation);
            }
            catch (Exception exception)
            {
                // No connection exists yet, so the operation is failed directly with no close
                // step.
                this._dtmComponent.Logger.LogError(this, exception, "Failed to connect to device.");

                operation.SetException(exception);
            }
        }

        private void GetConnectionCallback(IAsyncResult asyncResult, DtmOperationCancellationToken cancellationToken, FdtList<TransactionRequest> requests, ProgressCallback progress, object asyncState)
        {
            // Cleared first, so a later cancel does not target a connection request that has
            // already finished.
            this.ConnectionOperation = null;

            // Guid.Empty stands for "no connection", which tells StopTransactionJob whether there
            // is anything to close.
            var communicationReference = Guid.Empty;

            try
            {
                communicationReference = this._communicationProvider.EndGetConnection(asyncResult);

                // Placed after the connection is obtained, so a cancel that arrived while
                // connecting still leads to that connection being closed in the catch below.
                cancellationToken.ThrowIfCancellationRequested();
                // The job operation from asyncResult.AsyncState is forwarded as state for
                // CommunicationCallback; the progress lambda ignores its own state and reports the
                // caller's asyncState.
                this.CommunicationOperation = this._communicationProvider.BeginCommunicationRequest(requests, communicationReference, (progressInfo, state) => this.CommunicationProgress(progressInfo, progress, asyncState), ar => CommunicationCallback(ar, communicationReference), asyncResult.AsyncState);
            }
            catch (Exception exception)
            {
                this._dtmComponent.Logger.LogError(this, exception, "Failed to communication with device.");

                // This cast can give null when the state is not the job operation; the stop and
                // close paths check for null before completing it.
                var transactionJobOperation = asyncResult.AsyncState as ManualDtmOperation<FdtList<TransactionResponse>>;
                this.StopTransactionJob(transactionJobOperation, exception, communicationReference);
            }
        }
        
        private void CommunicationCallback(IAsyncResult asyncResult, Guid communicationReference)
        {
            this.CommunicationOperation = null;
            var transactionJobOperation = asyncResult.AsyncState as ManualDtmOperation<FdtList<TransactionResponse>>;

            try
            {
                // On success the connection is closed before the responses reach the caller.
                var transactionResult = this._communicationProvider.EndCommunicationRequest(asyncResult);
                this.FinishTransactionJob(transactionJobOperation, transactionResult, communicationReference);
            }
            catch (Exception exception)
            {
                this._dtmComponent.Logger.LogError(this, exception, "Failed to communication with device.");

                this.StopTransactionJob(transactionJobOperation, exception, communicationReference);
            }
        }

        /// <summary>
        /// Converts the typed provider progress into a plain ProgressInfo with the same percentage
        /// and message; nothing is sent when no callback was given.
        /// </summary>
        private void CommunicationProgress(ProgressInfo<FdtList<TransactionResponse>> progressInfo, ProgressCallback progressCallback, object asyncState)
        {
            if (progressCallback != null)
            {
                var publishProgress = new ProgressInfo(progressInfo.PercentComplete) {Message = progressInfo.Message};
                progressCallback(publishProgress, asyncState);
            }
        }

        private void FinishTransactionJob(ManualDtmOperation<FdtList<TransactionResponse>> transactionJobOperation, FdtList<TransactionResponse> transactionResult, Guid communicationReference)
        {
            try
            {
                // AbortPendingTransactions.No is passed; the responses are handed over in
                // CloseConnectionCallBack once closing finishes.
                this._communicationProvider.BeginCloseConnection(communicationReference, asyncResult => this.CloseConnectionCallBack(asyncResult, transactionJobOperation, transactionResult), AbortPendingTransactions.No);
            }
            catch (Exception exception)
            {
                this._dtmComponent.Logger.LogError(this, exception, "Failed to close the connection.");

                // If closing cannot even start, the responses are still delivered so EndExecute is
                // not left waiting.
                if (transactionJobOperation != null)
                {
                    transactionJobOperation.SetResult(transactionResult);
                }
            }
        }

        private void StopTransactionJob(ManualDtmOperation<FdtList<TransactionResponse>> transactionJobOperation, Exception exception, Guid communicationReference)
        {
            // A non-empty reference means a connection was opened and must be closed before the
            // failure is reported.
            if (communicationReference != Guid.Empty)
            {
                try
                {
                    this._communicationProvider.BeginCloseConnection(communicationReference, asyncResult => this.CloseConnectionCallBack(asyncResult, transactionJobOperation, exception), AbortPendingTransactions.No);
                }
                catch (Exception caughtException)
                {
                    this._dtmComponent.Logger.LogError(this, caughtException, "Failed to close the connection.");

                    if (transactionJobOperation != null)
                    {
                        // The original failure is reported, not the close error, which is only
                        // logged.
                        transactionJobOperation.SetException(exception);
                    }
                }
            }
            else
            {
                /* While the connection fails, we should exit this operation, or else the EndDoTransaction will not be called. */
                /* Note that we don't close the connection while the communication reference is Guid.Empty. */
                if (transactionJobOperation != null)
                {
                    transactionJobOperation.SetException(exception);
                }
            }
        }

        /// <summary>
        /// Success-path completion: the finally block sets the responses even when
        /// EndCloseConnection throws, so a close error is logged but never replaces the result.
        /// </summary>
        private void CloseConnectionCallBack(IAsyncResult asyncResult, ManualDtmOperation<FdtList<TransactionResponse>> transactionJobOperation, FdtList<TransactionResponse> transactionResult)
        {
            try
            {
                this._communicationProvider.EndCloseConnection(asyncResult);
            }
            catch (Exception exception)
            {
                this._dtmComponent.Logger.LogError(this, exception, "Failed to close the connection.");
            }
            finally
            {
                if (transactionJobOperation != null)
                {
                    transactionJobOperation.SetResult(transactionResult);
                }
            }
        }

        /// <summary>
        /// Failure-path overload, chosen by the Exception argument: after closing, the operation
        /// fails with the exception that stopped the job, whatever the close outcome.
        /// </summary>
        private void CloseConnectionCallBack(IAsyncResult asyncResult, ManualDtmOperation<FdtList<TransactionResponse>> transactionJobOperation, Exception exception)
        {
            try
            {
                this._communicationProvider.EndCloseConnection(asyncResult);
            }
            catch (Exception caughtException)
            {
                this._dtmComponent.Logger.LogError(this, caughtException, "Failed to close the connection.");
            }
            finally
            {
                if (transactionJobOperation != null)
                {
                    transactionJobOperation.SetException(exception);
                }
            }
        }
    }
}
