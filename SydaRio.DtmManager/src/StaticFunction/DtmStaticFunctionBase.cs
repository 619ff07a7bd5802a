using System;
using System.IO;
using Fdt;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Contract.Topology;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Dtm.Functions;
using Fdt.Dtm.Network;

namespace SydaRio.DtmManager.StaticFunction
{
    /// <summary>
    /// A <see cref="DtmStaticFunctionBase"/> instance represents a static function that can be used as a method supported by a CommunicationChannel object.
    /// </summary>
    public abstract class DtmStaticFunctionBase : IDtmStaticFunction2
    {
        /// <summary>
        /// Execute and Release operations share this group, so a release may queue behind
        /// executions, depending on the execution type.
        /// </summary>
        private const string StaticFunctionGroup = "StaticFunctionGroup";

        /// <summary>
        /// Chosen by the derived class and applied to Execute only; Release always runs
        /// sequentially.
        /// </summary>
        private readonly DtmOperationExecutionType _dtmOperationExecutionType;
        #region fields

        private Guid _staticFunctionTag;
        private string _dtmRootPath;
        private IDtmLogger _dtmLogger;
        private IDtmOperationController _dtmOperationController;
        private IParentCommunicationChannel _parentCommunicationChannel;
        private AddressInfo _deviceAddresses;
        private FdtList<NetworkDataItem> _networkDataItems;

        #endregion

        protected DtmStaticFunctionBase(DtmOperationExecutionType dtmOperationExecutionType)
        {
            _dtmOperationExecutionType = dtmOperationExecutionType;
        }

        /// <summary>
        /// Called by the DTM FDT framework for setting global references about the DTM environment at the ranges.
        /// </summary>
        /// <param name="staticFunction2Tag">(FDT tag) unique ID which can be used to associate static function with call "ProvideData2 and ProvideDataDescription2". If the "StaticFunction2Tag" is not available please use value "Guid.Empty". Format: With capitals without placing parentheses</param>
        /// <param name="dtmRootPath">Valid directory path where the DTM is located. The path should not refer to another DTM</param>
        /// <param name="dtmLogger">DTM logger<see cref="IDtmLogger"/> implementation.</param>
        /// <param name="dtmOperationController">DTM operation controller is a help object provided by the framework and should be used in the "Execute" and the "Release" methods.</param>
        /// <param name="parentCommunicationChannel">Parent communication channel object</param>
        /// <param name="deviceAddresses">Addressing information of the device node for this static function. Please see <see cref="AddressInfo"/>.</param>
        /// <param name="networkDataItems">List of network addressing information for the device nodes in the network. Seel <see cref="NetworkDataItem"/>.</param>
        public void Initialize(Guid staticFunction2Tag, string dtmRootPath, IDtmLogger dtmLogger, IDtmOperationController dtmOperationController, IParentCommunicationChannel parentCommunicationChannel, AddressInfo deviceAddresses, FdtList<NetworkDataItem> networkDataItems)
        {
            // An empty GUID is accepted: the frame passes Guid.Empty when no tag is available.

            // The path must be absolute, because a relative path would resolve against whatever
            // the current directory happens to be.
            if (string.IsNullOrEmpty(dtmRootPath) || !Path.IsPathRooted(dtmRootPath))
                throw new ArgumentException("Invalid DTM root path.", "dtmRootPath");

            if (dtmLogger == null)
                throw new ArgumentNullException("dtmLogger");

            if (dtmOperationController == null)
                throw new ArgumentNullException("dtmOperationController");

            if (parentCommunicationChannel == null)
                throw new ArgumentNullException("parentCommunicationChannel");

            if (deviceAddresses == null)
                throw new ArgumentNullException("deviceAddresses");

            if (networkDataItems == null)
                throw new ArgumentNullException("networkDataItems");

            // Fields are assigned only after every check passes, so a failed Initialize leaves the
            // previous values untouched.
            _staticFunctionTag = staticFunction2Tag;
            _dtmRootPath = dtmRootPath;
            _dtmLogger = dtmLogger;
            _dtmOperationController = dtmOperationController;
            _parentCommunicationChannel = parentCommunicationChannel;
            _deviceAddresses = deviceAddresses;
            _networkDataItems = networkDataItems;
        }

        /// <summary>
        /// It implements the beginning of an asynchronous execution of a <see cref="DtmStaticFunctionBase"/> .
        /// </summary>
        /// <param name="functionId">Id of the function to execute. This method is called by the fdt framework.</param>
        /// <param name="parameters">Parameters for the static method to be executed. They are wrapped by an <see cref="FunctionArgument"/> object. Their purpose depends on the respective DTM.</param>
        /// <param name="progress">The callback method is used to report progress back to the calling application. It can be null.</param>
        /// <param name="asyncState">This is a user-defined object to identify a specific call of BeginExecute method (multiple pending calls are possible). It can be null.</param>
        /// <param name="callback">Is the preferable way of getting status information about the Execute call. It can be null. If this is null, EndExecute is expected to be called after BeginExecute has returned.</param>
        /// <returns>It returns an IAsyncResult that is the representation object for a (pending) asynchronous call. This callback function is called with the corresponding IAsyncResult the moment function signals the end.</returns>
        public IAsyncResult BeginExecute(int functionId, FdtList<FunctionArgument> parameters, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            if (parameters == null)
                throw new ArgumentNullException("parameters");

            // The arguments are captured in the closure and read when the operation runs, not at
            // this call, so later changes to the list by the caller are seen by Execute.
            var operation = new ManualDtmOperation<FunctionResult>("ExecuteStaticFunction", (operation2, cancelToken) => Execute(operation2, cancelToken, functionId, parameters, progress), callback, asyncState);

            // Uses the controller saved by Initialize; calling this before Initialize throws a
            // NullReferenceException.
            _dtmOperationController.Start(StaticFunctionGroup, operation, _dtmOperationExecutionType);

            // The operation itself is the IAsyncResult, which is why CancelExecute and EndExecute
            // can cast it back.
            return operation;
        }

        /// <summary>
        /// Cancel of an pending asynchronous execution of a <see cref="DtmStaticFunctionBase"/> .
        /// This will cause an exception when the appropriated EndExecute method will be called.
        /// </summary>
        /// <param name="asyncResult">The async result provided by the call of BeginExecute().</param>
        public void CancelExecute(IAsyncResult asyncResult)
        {
            // Only results returned by BeginExecute are accepted; a release result or a foreign
            // IAsyncResult throws.
            var operation = asyncResult as ManualDtmOperation<FunctionResult>;
            if (operation == null)
                throw new ArgumentException("Could not interpret the async result.", "asyncResult");

            // A completed operation is not cancelled, so cancelling after completion is a no-op
            // and does not turn a finished result into an error.
            if (!operation.IsCompleted) operation.Cancel();
        }

        /// <summary>
        /// Ends an asynchronous execution of a <see cref="DtmStaticFunctionBase"/> .
        /// </summary>
        /// <param name="asyncResult">The async result provided by the call of BeginExecute().</param>
        /// <returns>Returns a object <see cref="FunctionResult"/> containing the results or null if it there is none.</returns>
        public FunctionResult EndExecute(IAsyncResult asyncResult)
        {
            // Rethrows any failure or cancellation of the operation to the caller, as the summary
            // of CancelExecute notes.
            return DtmOperation<FunctionResult>.End(asyncResult);
        }


        /// <summary>
        /// Initiates the release process of a <see cref="DtmStaticFunctionBase"/> .
        /// 
        /// Update progress:
        /// -Optional/Can be null.
        /// -Can be used to update the operation progress with a percentage value, and cancel the currently running release method.
        /// -There is no global cancellation. Therefore all methods which are using the progress object have to be capable in receiving life progress updates.
        /// 
        /// </summary>
        /// <param name="progress">The callback method to report progress back to the calling application. It can be null.</param>
        /// <param name="callback">The method to be called when the release completes. It can be null.</param>
        /// <param name="asyncState">This is a user-defined object to identify a specific call of BeginRelease method (multiple pending calls are possible). It can be null.</param>
        /// <returns>It returns an IAsyncResult that is the representation object for a (pending) asynchronous call. This callback function is called with the corresponding IAsyncResult the moment function signals the end.</returns>
        public IAsyncResult BeginRelease(ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            // The release operation reuses the name "ExecuteStaticFunction".
            var operation = new ManualDtmOperation("ExecuteStaticFunction", (operation2) => Release(operation2, progress), callback, asyncState);

            _dtmOperationController.Start(StaticFunctionGroup, operation, DtmOperationExecutionType.Sequentially);

            return operation;
        }

        /// <summary>
        /// Is use to finish the release process. It will be called when the callback on BeginRelease completion is called.
        /// </summary>
        /// <param name="asyncResult">The async result provided by the call of BeginRelease().</param>
        public void EndRelease(IAsyncResult asyncResult)
        {
            DtmOperation.End(asyncResult);
        }

        /// <summary>
        /// It handles the detected deadlock.
        /// </summary>
        /// <param name="diagnosticInformation">Diagnostic information<see cref="DtmDiagnosticInformation"/>. It includs asynchronous calls and tasks.</param>
        public void PossibleDeadlockDetected(DtmDiagnosticInformation diagnosticInformation)
        {
            HandlePossibleDeadlock(diagnosticInformation);
        }

        /// <summary>
        /// Gets the uniqueId which is assigned by DTM FDT framework.
        /// </summary>
        protected Guid StaticFunctionTag
        {
            get { return _staticFunctionTag; }
        }

        /// <summary>
        /// Gets the DTM operation controller.
        /// </summary>
        protected IDtmOperationController DtmOperationController
        {
            get { return _dtmOperationController; }
        }

        /// <summary>
        /// Gets the local file system path of the DTM .
        /// </summary>
        protected string DtmRootPath
        {
            get { return _dtmRootPath; }
        }

        /// <summary>
        /// Gets the DTM logger.
        /// </summary>
        protected IDtmLogger DtmLogger
        {
            get { return _dtmLogger; }
        }

        /// <summary>
        /// Executes the static function with the given id.
        /// -If the communication with the device can take a lot of time, respecting the cancellation it is recommended to 
        /// save the <paramref name="cancellationToken"/> object and call its <see cref="DtmOperationCancellationToken.IsCancellationRequested"/> property 
        /// in a loop or before some extensive operation. Do not forget to call its <see cref="DtmOperationCancellationToken.ThrowIfCancellationRequested"/> property
        /// to make sure the operation would be finished as soon as possible.
        /// </summary>
        /// <param name="operation">Represents a manual DTM operation that does not need to be completed or cancelled within a single method. It could be a long running multistep operation.</param>
        /// <param name="cancellationToken">Provides the cancellation token for cancellation coordination.</param>
        /// <param name="functionId">The ID of the function to execute</param>
        /// <param name="arguments">The parameters for the static method to be executed.</param>
        /// <param name="progress">The callback method to report progress back to the calling application. It can be null.</param>
        protected abstract void Execute(ManualDtmOperation<FunctionResult> operation, DtmOperationCancellationToken cancellationToken, int functionId, FdtList<FunctionArgument> arguments, ProgressCallback progress);


        /// <summary>
        /// Releases the static function. By default the operation is completed immediately.
        /// </summary>
        /// <param name="operation">Is the operation object passed by the framework. It is used to support the calling DTM object</param>
        /// <param name="progress">The callback method to report progress back to the calling application. It can be null.</param>
        protected virtual void Release(ManualDtmOperation operation, ProgressCallback progress)
        {
            // Overrides must complete the operation themselves; otherwise EndRelease never returns
            // and the callback never fires.
            operation.SetCompleted();
        }

        /// <summary>
        /// This method is called by the FDT framework in case of a detected possible deadlock. 
        /// The diagnosticInformation represents an aggregated object including all pending operations at the call time. 
        /// It is intended to help a DTM developer resolve its deadlocks and Must not be used in any release version of DTM.
        /// </summary>
        /// <param name="diagnosticInformation">diagnosticInformation of a deadlock The object includes pending tasks and threads.</param>
        protected virtual void HandlePossibleDeadlock(DtmDiagnosticInformation diagnosticInformation)
        {
        }
    }
}
