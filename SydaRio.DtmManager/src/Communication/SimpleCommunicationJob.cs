/*
 * Runs one batch of parameter reads and writes against a device as an asynchronous operation that
 * can be cancelled. Callers queue requests with AddReadRequest and AddWriteRequest, get a
 * communication reference from the EstablishConnection methods, pass it to BeginCommunication and
 * later to EndCommunication, and then close the connection. The operation hands the queued
 * requests to a bus-mapping job and sends the transaction requests it builds through the device
 * model's communication provider. Each batch of responses is mapped back into the working copy,
 * and the cycle repeats while the job needs more transactions. Progress is scaled across these
 * rounds through shared percent fields, and any failure marks every queued parameter as insecure
 * with an error text before the operation fails.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Fdt;
using Fdt.Communication;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using SydaRio.DtmManager.Communication.BusMapping;
using SydaRio.DtmManager.Communication.BusMapping.Exceptions;
using SydaRio.DtmManager.Communication.BusMapping.Logging;
using SydaRio.DtmManager.FdtIntegration;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter;
using SydaRio.DtmManager.ParameterExposure.AuditTrail;
using Fdt.Frame.AuditTrail;
using SydaRio.DtmManager.Parameter.Types;
using SydaRio.DtmManager.Resources;

namespace SydaRio.DtmManager.Communication
{
    /// <summary>
    /// Holds its request lists, current transaction batch and progress counters as instance state,
    /// so one instance should run one communication at a time; DoCommunication resets only the
    /// progress counters, not the request lists.
    /// </summary>
    public class SimpleCommunicationJob
    {
        /// <summary>
        /// Group name under which every communication operation of this class is started on the DTM
        /// operation runner.
        /// </summary>
        private const string SimpleCommunicationJobGroup = "SimpleCommunicationJob";

        /// <summary>
        /// Read requests after expansion and de-duplication by AddReadRequest; a parameter ID
        /// appears here at most once.
        /// </summary>
        private readonly List<ParameterReadRequest> _parameterReadRequests;
        /// <summary>
        /// Write requests exactly as added; no de-duplication or null check is done.
        /// </summary>
        private readonly List<ParameterWriteRequest> _parameterWriteRequests;
        private readonly DeviceModelBase _deviceModel;
        private readonly IWorkingCopy _workingCopy;

        private readonly DtmOperationExecutionType _operationExecutionType;
        /// <summary>
        /// The batch sent in the current round, kept so the responses of that round can be mapped
        /// against the requests that produced them.
        /// </summary>
        private FdtList<TransactionRequest> _transactionRequests;

        /// <summary>
        /// Overall percent reached at the end of the previous round; CommunicationProgress adds the
        /// current round's share on top of it.
        /// </summary>
        private int _lastOverallPercentComplete;
        /// <summary>
        /// Last overall percent reported to the caller, copied into _lastOverallPercentComplete
        /// when a round ends.
        /// </summary>
        private int _currentOverallPercentComplete;
        /// <summary>
        /// The bus-mapping job's transaction-creation percent at the start of the current round;
        /// the difference from the job's current value is the share of 100 percent this round
        /// represents.
        /// </summary>
        private int _lastOverallTransactionsCreationPercent;

        /// <summary>
        /// Created only when audit trail is supported and writes are queued; otherwise it stays
        /// null and FinishExecute sends nothing.
        /// </summary>
        private AuditTrailSender _auditTrailSender;

        private readonly ResourceToken _communicationDescription;

        /// <summary>
        /// The provider request now in flight, or null between rounds; read and written only under
        /// _asyncResultLock.
        /// </summary>
        private IAsyncResult _communicationOperation;
        /// <summary>
        /// Culture passed to the bus-mapping job; it falls back to the device model's current
        /// culture when none is given.
        /// </summary>
        private readonly CultureInfo _cultureInfo;

        /// <summary>
        /// Uses an empty resource token as the communication description, which is passed on to the
        /// audit trail sender.
        /// </summary>
        public SimpleCommunicationJob(DeviceModelBase deviceModel, IWorkingCopy workingCopy, DtmOperationExecutionType operationExecutionType, CultureInfo cultureInfo)
            : this(deviceModel, workingCopy, operationExecutionType, new ResourceToken(string.Empty), cultureInfo)
        {
        }

        /// <summary>
        /// Guards _communicationOperation, so that CancelCommunication and the completion callbacks
        /// on other threads do not interleave their access to it.
        /// </summary>
        private readonly object _asyncResultLock = new object();

        /// <summary>
        /// The device model, working copy and description are required; a null culture is allowed
        /// and resolved below.
        /// </summary>
        public SimpleCommunicationJob(DeviceModelBase deviceModel, IWorkingCopy workingCopy, DtmOperationExecutionType operationExecutionType,
                                      ResourceToken communicationDescription, CultureInfo cultureInfo)
        {
            if (deviceModel == null)
            {
                throw new ArgumentNullException("deviceModel");
            }
            if (workingCopy == null)
            {
                throw new ArgumentNullException("workingCopy");
            }
            if (communicationDescription == null)
            {
                throw new ArgumentNullException("communicationDescription");
            }

            _deviceModel = deviceModel;
            _workingCopy = workingCopy;
            _operationExecutionType = operationExecutionType;
            _communicationDescription = communicationDescription;
            // The null-coalescing fallback means a null cultureInfo never reaches the bus-mapping
            // job while the device model has a current culture.
            _cultureInfo = cultureInfo ?? _deviceModel.CurrentCulture;

            _lastOverallPercentComplete = 0;
            _currentOverallPercentComplete = 0;
            _lastOverallTransactionsCreationPercent = 0;

            _parameterReadRequests = new List<ParameterReadRequest>();
            _parameterWriteRequests = new List<ParameterWriteRequest>();
        }

        /// <summary>
        /// Every get and set takes the shared lock; CancelCommunication locks the same object
        /// directly to read and cancel in one step.
        /// </summary>
        private IAsyncResult CommunicationOperation
        {
            get
            {
                lock (_asyncResultLock)
                {
                    return _communicationOperation;
                }
            }
            set
            {
                lock (_asyncResultLock)
                {
                    _communicationOperation = value;
                }
            }
        }

        /// <summary>
        /// Queues the requested parameter and every parameter that the online dataset reports as
        /// referencing it. Only the ID of the passed request is used, and a fresh request holding
        /// just that ID is stored.
        /// </summary>
        public void AddReadRequest(ParameterReadRequest parameterReadRequest)
        {
            var parameterIds = new List<string>();
            parameterIds.Add(parameterReadRequest.ParameterId);
            // Referencing parameters are read along with the requested one; the list below skips
            // any ID already collected.
            var referencingParameters = _deviceModel.OnlineDataset.GetReferencingParameters(parameterReadRequest.ParameterId);
            foreach (var refParam in referencingParameters)
            {
                if (!parameterIds.Contains(refParam))
                {
                    parameterIds.Add(refParam);
                }
            }

            foreach (var parameterId in parameterIds)
            {
                // Skips IDs already queued by earlier calls, so calling this twice for the same
                // parameter, or for two parameters sharing a reference, adds each ID once.
                if (_parameterReadRequests.All(p => p.ParameterId != parameterId))
                {
                    IParameter parameter = _workingCopy.ParameterAccess.GetParameter(parameterId);
                    // Parameters missing from the working copy are dropped, and so are those whose
                    // readability property is false; true is passed as the fallback value of the
                    // lookup.
                    if (parameter != null && parameter.TryGetValue(PropertyIds.IsReadable, true))
                    {
                        _parameterReadRequests.Add(new ParameterReadRequest {ParameterId = parameterId});
                    }
                }
            }
        }

        /// <summary>
        /// Appends as is; adding the same write twice sends it twice.
        /// </summary>
        public void AddWriteRequest(ParameterWriteRequest parameterWriteRequest)
        {
            _parameterWriteRequests.Add(parameterWriteRequest);
        }

        /// <summary>
        /// Blocking form of the connection setup: it begins with no callbacks and at once waits in
        /// EndGetConnection for the communication reference.
        /// </summary>
        public Guid EstablishConnection()
        {
            try
            {
                IAsyncResult asyncResult = _deviceModel.CommunicationProvider.BeginGetConnection(null, null, null);
                return _deviceModel.CommunicationProvider.EndGetConnection(asyncResult);
            }
            catch (Exception ex)
            {
                _deviceModel.DtmComponent.Logger.LogError(this, ex, "Failed to connect to device.");
                // A failed connection marks all queued read and write parameters as insecure with
                // the connection error text before the exception is rethrown to the caller.
                SetParametersToInsecureState(TextResources.FailedToConnectToDevice);
                throw;
            }
            
        }

        /// <summary>
        /// Starts the connection setup asynchronously; only a failure raised while beginning is
        /// logged and flagged here, and failures of the connection itself surface in
        /// EndEstablishConnection.
        /// </summary>
        public IAsyncResult BeginEstablishConnection(AsyncCallback callback, ProgressCallback progressCallback, object asyncState)
        {
            try
            {
                return _deviceModel.CommunicationProvider.BeginGetConnection(callback, progressCallback, asyncState);
            }
            catch (Exception ex)
            {
                _deviceModel.DtmComponent.Logger.LogError(this, ex, "Failed to connect to device.");
                SetParametersToInsecureState(TextResources.FailedToConnectToDevice);
                throw;
            }
        }

        /// <summary>
        /// Waits for the connection started by BeginEstablishConnection and returns its
        /// communication reference, which BeginCommunication and the close methods need.
        /// </summary>
        public Guid EndEstablishConnection(IAsyncResult asyncResult)
        {
            try
            {
                return _deviceModel.CommunicationProvider.EndGetConnection(asyncResult);
            }
            catch (Exception ex)
            {
                _deviceModel.DtmComponent.Logger.LogError(this, ex, "Failed to connect to device.");
                SetParametersToInsecureState(TextResources.FailedToConnectToDevice);
                throw;
            }
        }

        /// <summary>
        /// Passes the cancellation straight to the provider, without logging or marking parameters
        /// insecure.
        /// </summary>
        public void CancelEstablishConnection(IAsyncResult asyncResult)
        {
            _deviceModel.CommunicationProvider.CancelGetConnection(asyncResult);
        }

        /// <summary>
        /// Blocking close that lets pending transactions finish instead of aborting them.
        /// </summary>
        public void CloseConnection(Guid communicationReference)
        {
            ManualDtmOperation manualDtmOperation = _deviceModel.CommunicationProvider.BeginCloseConnection(communicationReference, null, null, null, AbortPendingTransactions.No);
            _deviceModel.CommunicationProvider.EndCloseConnection(manualDtmOperation);
        }

        public IAsyncResult BeginCloseConnection(Guid communicationReference, AsyncCallback callback, ProgressCallback progressCallback, object asyncState)
        {
            // An empty GUID is rejected here before the provider is asked to close anything.
            if (communicationReference == Guid.Empty)
            {
                throw new ArgumentException("Invalid communicationReference.", "communicationReference");
            }
            return _deviceModel.CommunicationProvider.BeginCloseConnection(communicationReference,
                                                                           callback, progressCallback, asyncState, AbortPendingTransactions.No);
        }

        public void EndCloseConnection(IAsyncResult asyncResult)
        {
            _deviceModel.CommunicationProvider.EndCloseConnection(asyncResult);
        }

        /// <summary>
        /// Wraps the whole job in a ManualDtmOperation, which is returned as the IAsyncResult that
        /// the caller later passes to EndCommunication or CancelCommunication.
        /// </summary>
        public IAsyncResult BeginCommunication(Guid communicationReference, AsyncCallback callback, ProgressCallback<FdtList<TransactionResponse>> progress, object asyncState)
        {
            // The work delegate receives the operation and its cancellation token and runs
            // DoCommunication with the caller's reference and progress callback captured.
            var communicationJobOperation = new ManualDtmOperation("CommunicationJob", (operation, token) => DoCommunication(operation, token, communicationReference, progress), callback, asyncState);

            // The execution type chosen at construction decides how the runner starts this
            // operation.
            _deviceModel.DtmComponent.DtmOperation.Start(SimpleCommunicationJobGroup, communicationJobOperation, _operationExecutionType);

            return communicationJobOperation;
        }

        /// <summary>
        /// Waits for the job operation; an exception stored by HandleException is expected to
        /// surface here.
        /// </summary>
        public void EndCommunication(IAsyncResult asyncResult)
        {
            DtmOperation.End(asyncResult);
        }

        public void CancelCommunication(IAsyncResult asyncResult)
        {
            // Only operations returned by BeginCommunication are accepted; any other IAsyncResult
            // raises an invalid-reference exception.
            var cancelOperation = asyncResult as ManualDtmOperation;
            if (cancelOperation == null)
            {
                throw new FdtInvalidReferenceException("Invalid async result.");
            }

            // Cancelling first sets the token, so the next ThrowIfCancellationRequested check in
            // DoCommunication or CommunicationCallback fails the job.
            cancelOperation.Cancel();

            // Reading and cancelling the in-flight provider request under the lock keeps it from
            // being replaced or cleared between the null check and the cancel call.
            lock (_asyncResultLock)
            {
                if (_communicationOperation != null)
                {
                    _deviceModel.CommunicationProvider.CancelCommunicationRequest(_communicationOperation);
                }
            }
        }

        /// <summary>
        /// Runs as the job operation's work. It builds the first transaction batch and starts it;
        /// further rounds and completion happen in CommunicationCallback, so this method returns
        /// before the job finishes.
        /// </summary>
        private void DoCommunication(ManualDtmOperation communicationJobOperation, DtmOperationCancellationToken token, Guid communicationReference, ProgressCallback<FdtList<TransactionResponse>> overallProgressCallback)
        {
            // Progress counters start at zero on every run, so the percent scaling in
            // CommunicationProgress begins fresh.
            ResetState();

            // Set up before any communication, so the audit trail can compare the write requests'
            // original values with the changed values later.
            InitializeAuditTrailSender();

            // With nothing queued, the caller still gets a 0 and a 100 percent report and the
            // operation completes without touching the connection.
            if (_parameterReadRequests.Count == 0 && _parameterWriteRequests.Count == 0)
            {
                if (overallProgressCallback != null)
                {
                    overallProgressCallback(new ProgressInfo<FdtList<TransactionResponse>>(0, null), communicationJobOperation.AsyncState);
                    overallProgressCallback(new ProgressInfo<FdtList<TransactionResponse>>(100, null), communicationJobOperation.AsyncState);
                }
                communicationJobOperation.SetCompleted();
                return;
            }

            try
            {
                // Cancellation is checked before the bus mapping and again before sending; an
                // exception from the token is caught below, so a cancelled job also marks
                // parameters insecure and fails the operation.
                token.ThrowIfCancellationRequested();
                var busMappingModel = _deviceModel.GetBusMappingModel();
                var logger = busMappingModel.CreateBusMappingLogger(_deviceModel.DtmComponent.RuntimeInformation.DtmRootPath, _deviceModel.DtmComponent.RuntimeInformation.DtmSystemTag);
                // The bus-mapping job receives read-only views of both request lists, the working
                // copy, a logger, the resource provider and the culture.
                var busMappingJobInitData = new BusMappingJobBasicInitData(_parameterReadRequests.AsReadOnly(), _parameterWriteRequests.AsReadOnly(), _workingCopy, logger, _deviceModel.ResourceProvider, _cultureInfo);
                BusMappingJobBase busMappingJob = busMappingModel.CreateBusMappingJob(busMappingJobInitData);

                // Stored in the field because MapTransactionResponses needs the same batch once
                // the responses arrive.
                _transactionRequests = busMappingJob.CreateCommunicationRequests();

                token.ThrowIfCancellationRequested();

                // Each progress report is rescaled into an overall percent, and completion goes to
                // CommunicationCallback, which either starts the next round or finishes the job.
                CommunicationOperation = _deviceModel.CommunicationProvider.BeginCommunicationRequest(_transactionRequests, communicationReference,
                                                                                                new ProgressCallback<FdtList<TransactionResponse>>((progressInfo, state) => CommunicationProgress(progressInfo, overallProgressCallback, busMappingJob, communicationJobOperation.AsyncState)),
                                                                                                asyncRes => CommunicationCallback(asyncRes, busMappingJob, communicationJobOperation, token, communicationReference, overallProgressCallback),
                                                                                                communicationJobOperation.AsyncState);
            }
            catch (TransactionRequestCreationException ex)
            {
                _deviceModel.DtmComponent.Logger.LogError(this, ex, "Failed to create the TransactionRequests.");
                HandleException(communicationJobOperation, ex, TextResources.FailedToCreateTransactionRequest);
            }
            catch (BusMappingException ex)
            {
                _deviceModel.DtmComponent.Logger.LogError(this, ex, "BusMapping error.");
                HandleException(communicationJobOperation, ex, TextResources.GeneralBusMappingError);
            }
            catch (Exception ex)
            {
                _deviceModel.DtmComponent.Logger.LogError(this, ex, "Failed to communication with the device.");
                HandleException(communicationJobOperation, ex, TextResources.FailedToCommunicateWithDevice);
            }
        }

        /// <summary>
        /// Clears the progress counters only; the request lists and the audit trail sender stay as
        /// they are.
        /// </summary>
        private void ResetState()
        {
            _lastOverallTransactionsCreationPercent = 0;
            _currentOverallPercentComplete = 0;
            _lastOverallPercentComplete = 0;
        }

        /// <summary>
        /// Collects the original value of each write request and builds a parameter-changed audit
        /// trail sender from them and the communication description.
        /// </summary>
        private void InitializeAuditTrailSender()
        {
            if (NeedSendAuditTrailEvent())
            {
                var originalValues = new List<ParameterDescription>();
                foreach (var parameterWriteRequest in _parameterWriteRequests)
                {
                    originalValues.Add(parameterWriteRequest.ParameterOriginalValue);
                }

                _auditTrailSender = new ParameterChangedAuditTrailSender(_workingCopy, originalValues, _deviceModel.DtmComponent, _deviceModel.ResourceProvider, _communicationDescription, true);
            }
        }

        /// <summary>
        /// True only when the device model supports audit trail and at least one write is queued.
        /// </summary>
        private bool NeedSendAuditTrailEvent()
        {
            if (_deviceModel.IsSupportedAuditTrail() && _parameterWriteRequests.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Completes one provider round. It maps the responses and then either starts another round
        /// with itself as the callback or finishes the job, so the job operation completes only
        /// through FinishExecute or HandleException.
        /// </summary>
        private void CommunicationCallback(IAsyncResult asyncResult, BusMappingJobBase busMappingJob, ManualDtmOperation communicationJobOperation, DtmOperationCancellationToken token, Guid communicationReference, ProgressCallback<FdtList<TransactionResponse>> overallProgressCallback)
        {
            try
            {
                // Cleared first so that a cancel arriving now does not target a request that has
                // already finished.
                CommunicationOperation = null;
                // Taken before the next batch is built, so the next round's share is the rise in
                // creation percent caused by that batch.
                _lastOverallTransactionsCreationPercent = busMappingJob.PercentTransactionsCreation;
                // Example: 40 percent reported so far becomes the base, and the next round's
                // reports start from 40.
                _lastOverallPercentComplete = _currentOverallPercentComplete;

                // Collects this round's responses; a failed request throws here and is handled
                // below.
                FdtList<TransactionResponse> responses = _deviceModel.CommunicationProvider.EndCommunicationRequest(asyncResult);

                token.ThrowIfCancellationRequested();

                // Responses are mapped even when some carry errors; those errors are only logged.
                MapTransactionResponses(responses, busMappingJob);

                // The bus-mapping job decides whether the responses call for more transactions,
                // for example for follow-up reads.
                if (busMappingJob.NeedMoreTransactions)
                {
                    token.ThrowIfCancellationRequested();

                    // Replaces the stored batch, so the next mapping pairs responses with the
                    // requests that were actually sent.
                    _transactionRequests = busMappingJob.CreateCommunicationRequests();

                    token.ThrowIfCancellationRequested();

                    // Same wiring as the first round in DoCommunication: the rescaled progress
                    // callback and this method as the completion callback.
                    CommunicationOperation = _deviceModel.CommunicationProvider.BeginCommunicationRequest(_transactionRequests, communicationReference,
                                                                                                    new
                                                                                                        ProgressCallback
                                                                                                        <
                                                                                                            FdtList
                                                                                                                <
                                                                                                                    TransactionResponse
                                                                                                                    >
                                                                                                            >(
                                                                                                            (
                                                                                                                progressInfo
                                                                                                                , state)
                                                                                                            =>
                                                                                                            CommunicationProgress
                                                                                                                (
                                                                                                                    progressInfo
                                                                                                                    ,
                                                                                                                    overallProgressCallback
                                                                                                                    ,
                                                                                                                    busMappingJob
                                                                                                                    ,
                                                                                                                    communicationJobOperation
                                                                                                                        .
                                                                                                                        AsyncState
                                                                                                                )),
                                                                                                    asyncRes => CommunicationCallback(asyncRes, busMappingJob, communicationJobOperation, token, communicationReference, overallProgressCallback), 
                                                                                                    communicationJobOperation.AsyncState);
                }
                else
                {
                    // No more transactions are needed, so the audit trail is sent and the job
                    // operation completes successfully.
                    FinishExecute(communicationJobOperation);
                }
            }
            catch (TransactionResponseMappingException ex)
            {
                _deviceModel.DtmComponent.Logger.LogError(this, ex, "Failed to analyze TransactionResponse.");
                HandleException(communicationJobOperation, ex, TextResources.FailedToAnalyzeTransactionResponse);
            }
            catch (TransactionRequestCreationException ex)
            {
                _deviceModel.DtmComponent.Logger.LogError(this, ex, "Failed to create TransactionRequest.");
                HandleException(communicationJobOperation, ex, TextResources.FailedToCreateTransactionRequest);
            }
            catch (BusMappingException ex)
            {
                _deviceModel.DtmComponent.Logger.LogError(this, ex, "BusMapping error.");
                HandleException(communicationJobOperation, ex, TextResources.GeneralBusMappingError);
            }
            catch (Exception ex)
            {
                _deviceModel.DtmComponent.Logger.LogError(this, ex, "Failed to communication with device.");
                HandleException(communicationJobOperation, ex, TextResources.FailedToCommunicateWithDevice);
            }
        }

        /// <summary>
        /// Logs any error responses, lets the bus-mapping job write the results into parameters
        /// using the matching request batch, and commits the working copy after each round.
        /// </summary>
        private void MapTransactionResponses(FdtList<TransactionResponse> responses, BusMappingJobBase busMappingJob)
        {
            LogErrorResponses(this.GetErrorResponses(responses));

            busMappingJob.MapCommunicationResponses(responses, _transactionRequests);
            _workingCopy.CommitChanges();
        }

        /// <summary>
        /// Returns a list that may be empty but is never null.
        /// </summary>
        private IEnumerable<TransactionResponse> GetErrorResponses(IEnumerable<TransactionResponse> responses)
        {
            var errorResponses = new FdtList<TransactionResponse>();
            foreach (var response in responses)
            {
                if (IsErrorTransactionResponse(response))
                {
                    errorResponses.Add(response);
                }
            }
            return errorResponses;
        }

        /// <summary>
        /// A response counts as an error exactly when it carries error information.
        /// </summary>
        private bool IsErrorTransactionResponse(TransactionResponse transactionResponse)
        {
            if (transactionResponse.ErrorInformation == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes one log entry for each error response. Example: label X, error E and code 5 give
        /// "DTM: X Error information: ", a line break, "E Error code: ", a line break, and then
        /// "5.".
        /// </summary>
        private void LogErrorResponses(IEnumerable<TransactionResponse> errorResponses)
        {
            // A null sequence logs nothing.
            if (null == errorResponses)
            {
                return;
            }

            foreach (var errorResponse in errorResponses)
            {
                var errorStringBuilder = new StringBuilder();
                errorStringBuilder.Append("DTM: ");
                errorStringBuilder.Append(errorResponse.ErrorInformation.DtmSystemGuiLabel);
                // AppendLine ends the label part with a line break, so the error value starts a
                // new line.
                errorStringBuilder.AppendLine(" Error information: ");
                errorStringBuilder.Append(errorResponse.ErrorInformation.Error.ToString());
                if (!string.IsNullOrEmpty(errorResponse.ErrorInformation.ErrorCode))
                {
                    errorStringBuilder.AppendLine(" Error code: ");
                    errorStringBuilder.Append(errorResponse.ErrorInformation.ErrorCode);
                }
                if (!string.IsNullOrEmpty(errorResponse.ErrorInformation.ErrorDescriptor))
                {
                    errorStringBuilder.AppendLine(" Error description: ");
                    errorStringBuilder.Append(errorResponse.ErrorInformation.ErrorDescriptor);
                }
                errorStringBuilder.Append(".");
                _deviceModel.DtmComponent.Logger.LogError(this, errorStringBuilder.ToString());
            }
        }

        /// <summary>
        /// Sends the audit trail only on this successful path; failed jobs go through
        /// HandleException and send none.
        /// </summary>
        private void FinishExecute(ManualDtmOperation operation)
        {
            if (_deviceModel.IsSupportedAuditTrail() && _auditTrailSender != null)
            {
                _auditTrailSender.SendAuditTrailNotification();
            }

            // Marks the job operation complete, which releases a caller waiting in
            // EndCommunication.
            operation.SetCompleted();
        }

        /// <summary>
        /// Converts a provider progress report for one round into an overall percent and forwards
        /// it together with the provider's message and intermediate result.
        /// </summary>
        private void CommunicationProgress(ProgressInfo<FdtList<TransactionResponse>> communicationProgressInfo, ProgressCallback<FdtList<TransactionResponse>> overallProgressCallback, BusMappingJobBase busMappingJob, object asyncState)
        {
            if (overallProgressCallback != null)
            {
                // Scales the round's percent by its share. Example: round 50 percent, creation
                // percent now 60 and 20 at round start gives 50*(60-20)/100 = 20; the integer
                // division truncates.
                int actualCommunicationAsPercent = (communicationProgressInfo.PercentComplete * (busMappingJob.PercentTransactionsCreation - _lastOverallTransactionsCreationPercent)) / 100;
                // Continuing the example, a base of 20 plus 20 reports 40 percent overall.
                int actualOverallPercent = _lastOverallPercentComplete + actualCommunicationAsPercent;

                var progressInfo = new ProgressInfo<FdtList<TransactionResponse>>(actualOverallPercent)
                {
                    Message = communicationProgressInfo.Message,
                    IntermediateResult = communicationProgressInfo.IntermediateResult
                };
                overallProgressCallback(progressInfo, asyncState);

                // Remembered so CommunicationCallback can make it the base for the next round; it
                // changes only when a progress callback was given.
                _currentOverallPercentComplete = actualOverallPercent;
            }
        }

        /// <summary>
        /// Every failure path of the job comes here: the parameters are flagged first, then the
        /// exception is stored on the operation for EndCommunication.
        /// </summary>
        private void HandleException(ManualDtmOperation communicationJobOperation, Exception exception, string errorMessage)
        {
            SetParametersToInsecureState(errorMessage);

            if (communicationJobOperation != null)
            {
                communicationJobOperation.SetException(exception);
            }
        }

        /// <summary>
        /// Flags each read and write parameter with the same message and commits the working copy
        /// once afterwards.
        /// </summary>
        private void SetParametersToInsecureState(string errorMessage)
        {
            foreach (var parameterReadRequest in _parameterReadRequests)
            {
                SetErrorInfo(parameterReadRequest.ParameterId, errorMessage);
            }

            foreach (var parameterWriteRequest in _parameterWriteRequests)
            {
                SetErrorInfo(parameterWriteRequest.ParameterId, errorMessage);
            }

            _workingCopy.CommitChanges();
        }

        /// <summary>
        /// Parameters that the working copy does not return are passed on as null and then skipped.
        /// </summary>
        private void SetErrorInfo(string parameterId, string errorInfo)
        {
            IParameter parameter = _workingCopy.ParameterAccess.GetParameter(parameterId);
            SetErrorInfo(parameter, errorInfo);
        }

        /// <summary>
        /// Virtual, so derived classes can change how a failed parameter is flagged; the base
        /// version sets only the properties the parameter already has.
        /// </summary>
        protected virtual void SetErrorInfo(IParameter parameter, string errorInfo)
        {
            if (parameter != null)
            {
                // Setting is guarded by HasProperty, so parameter types without insecure or
                // error-info properties are left unchanged.
                if (parameter.HasProperty(PropertyIds.IsInsecure))
                {
                    parameter.SetProperty(PropertyIds.IsInsecure, true);
                }

                if (parameter.HasProperty(PropertyIds.ErrorInfo))
                {
                    parameter.SetProperty(PropertyIds.ErrorInfo, errorInfo);
                }
            }
        }
    }
}
