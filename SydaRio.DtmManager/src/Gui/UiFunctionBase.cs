using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using Fdt;
using Fdt.Dtm.CommonComponent.Contract.UserInterface;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Dtm.Functions;
using Fdt.Dtm.Ui;

namespace SydaRio.DtmManager.Gui
{
    /// <summary>
    /// Base class for implementing a %DTM user interface for %DTM general methods and parameter methods.
    /// </summary>
    /// <threadsafety static="true" instance="false" />
    public abstract class UiFunctionBase : IUserInterfaceFunction, IUiFunctionState
    {
        /// <summary>
        /// Only the state field is guarded by this lock; the instance as a whole is not
        /// thread-safe.
        /// </summary>
        private readonly object _stateLock = new object();
        private UiFunctionState _currentState;

        /// <summary>
        /// Initializes a new instance of the <see cref="UiFunctionBase"/> class.
        /// </summary>
        protected UiFunctionBase()
        {
            _currentState = UiFunctionState.Default;
        }

        /// <summary>
        /// Gets the state of the user interface function.
        /// </summary>
        /// <value>The current <see cref="UiFunctionState"/> state.</value>
        public UiFunctionState CurrentState
        {
            get
            {
                lock (_stateLock)
                {
                    return _currentState;
                }
            }

            private set
            {
                lock (_stateLock)
                {
                    _currentState = value;
                }
            }
        }

        /// <summary>
        /// Gets the user interface function component.
        /// </summary>
        /// <value>The <see cref="IUserInterfaceFunctionComponent"/>.</value>
        public IUserInterfaceFunctionComponent UserInterfaceFunctionComponent
        {
            get;
            private set;
        }

        string IUserInterfaceFunction.DtmSystemGuiLabel
        {
            get;
            set;
        }

        UiOperationMode IUserInterfaceFunction.OperationMode
        {
            get
            {
                return GetOperationMode();
            }
        }

        /// <summary>
        /// Begins an asynchronous operation to initialize the user interface function.
        /// </summary>
        /// <param name="userInterfaceFunctionComponent"><see cref="IUserInterfaceFunctionComponent"/> instance for interacting with the DTM framework.</param>
        /// <param name="progress">Progress callback for the host to provide a progress of the initialization. The progress status is a continuous stream of values from 0 to 1. For example, if a function is divided in three parts representing read, write and verify then the reading procedure represent the value 0.33 when it is finished. This may represents a null-reference.</param>
        /// <param name="callback">An asynchronous callback to invoke when the initialization is complete. The host may specify a null-reference if no callback is needed.</param>
        /// <param name="asyncState">A user-provided object used to distinguish this asynchronous initialization request from other requests. This object is passed to the callback method. This object may be null.</param>
        /// <returns>An <see cref="IAsyncResult"/> object that indicates the status of the operation.</returns>
        IAsyncResult IUserInterfaceFunction.BeginInitialize(IUserInterfaceFunctionComponent userInterfaceFunctionComponent, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            if (userInterfaceFunctionComponent == null)
            {
                throw new ArgumentNullException("userInterfaceFunctionComponent");
            }

            // The component is stored before the operation starts, because Initialize, BeginClose
            // and the assembly loading all read it later.
            UserInterfaceFunctionComponent = userInterfaceFunctionComponent;
            // The caller's progress callback is captured in the lambda and handed to the
            // overridable Initialize when the operation runs.
            var manualOperation = new ManualDtmOperation("Initialize", operation => Initialize(operation, progress), callback, asyncState);

            // The state is set before the operation is started, so it already reads Initializing
            // if the background work finishes quickly.
            CurrentState = UiFunctionState.Initializing;
            userInterfaceFunctionComponent.DtmOperation.Start(manualOperation, Fdt.Dtm.CommonComponent.Contract.DtmOperations.DtmOperationExecutionType.Background);

            return manualOperation;
        }

        /// <summary>
        /// Ends a call to <see cref="IUserInterfaceFunction.BeginInitialize"/>.
        /// </summary>
        /// <param name="asyncResult">References an existing request for asynchronous initialization. This reference is obtained from the <see cref="IUserInterfaceFunction.BeginInitialize"/> method call that started the asynchronous initialization.</param>
        /// <exception cref="Fdt.FdtInitializationErrorException">A specific error happened during the initialization of the DTM user interface object.</exception>
        void IUserInterfaceFunction.EndInitialize(IAsyncResult asyncResult)
        {
            DtmOperation.End(asyncResult);
            // Running is set only after End returns; if End throws, the state stays Initializing.
            CurrentState = UiFunctionState.Running;
        }

        /// <summary>
        /// Begins an asynchronous operation to close the user interface function.
        /// </summary>
        /// <param name="progress">Progress callback for the host to provide a progress of the initialization. The progress status is a continuous stream of values from 0 to 1. For example, if a function is divided in three parts representing read, write and verify then the reading procedure represent the value 0.33 when it is finished. This may represents a null-reference.</param>
        /// <param name="callback">An asynchronous callback to invoke when the initialization is complete. The host may specify a null-reference if no callback is needed.</param>
        /// <param name="asyncState">A user-provided object used to distinguish this asynchronous initialization request from other requests. This object is passed to the callback method. This object may be null.</param>
        /// <returns>An <see cref="IAsyncResult"/> object that indicates the status of the operation.</returns>
        IAsyncResult IUserInterfaceFunction.BeginClose(ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            // BeginClose uses the component stored by BeginInitialize, so calling it before a
            // successful BeginInitialize throws a NullReferenceException.
            var manualOperation = new ManualDtmOperation("Close", operation => Close(operation, progress), callback, asyncState);

            CurrentState = UiFunctionState.Closing;
            UserInterfaceFunctionComponent.DtmOperation.Start("CloseUiFunctionGroup", manualOperation, Fdt.Dtm.CommonComponent.Contract.DtmOperations.DtmOperationExecutionType.Background);

            return manualOperation;
        }

        /// <summary>
        /// Ends a call to <see cref="IUserInterfaceFunction.BeginClose"/>.
        /// </summary>
        /// <param name="asyncResult">References an existing request for asynchronous closing. This reference is obtained from the <see cref="IUserInterfaceFunction.BeginClose"/> method call that started the asynchronous closing.</param>
        /// <exception cref="Fdt.FdtCannotCloseUiException">A specific error happened during closing of the DTM user interface object and therefore this object should not be closed.</exception>
        /// <exception cref="Fdt.FdtCannotCloseUiException">A possible data loss of the editing state of the parameter items would happen.</exception>
        void IUserInterfaceFunction.EndClose(IAsyncResult asyncResult)
        {
            try
            {
                DtmOperation.End(asyncResult);
            }
            catch (FdtCannotCloseUiException)
            {
                // A refused close puts the state back to Running before rethrowing, so the host
                // sees a UI that is still open.
                CurrentState = UiFunctionState.Running;
                throw;
            }

            // Any other exception from End passes through and leaves the state at Closing.
            CurrentState = UiFunctionState.Closed;
        }

        /// <summary>
        /// Invoked after container is loaded.
        /// </summary>
        void IUserInterfaceFunction.ControlLoaded()
        {
            OnControlLoaded();
        }

        /// <summary>
        /// Creates the user interface.
        /// </summary>
        /// <returns>The user interface instance.</returns>
        object IUserInterfaceFunction.CreateControl()
        {
            // The assemblies that only the layout references are loaded before the derived class
            // builds the control, so the markup can resolve their types.
            LoadReferencedAssemblies();
            return CreateControl();
        }

        /// <summary>
        /// Invokes a custom action defined by the DTM specified by actionId.
        /// </summary>
        /// <param name="actionId"> DTM-defined action ID. </param>
        void IUserInterfaceFunction.InvokeCustomAction(int actionId)
        {
            HandleCustomAction(actionId);
        }

        /// <summary>
        /// Invoke a standard action offered by the DTM.
        /// </summary>
        /// <param name="action"> The standard action to invoke. </param>
        /// <exception cref="Fdt.OperationCanceledException">The user interface function does not handle the 'Apply' standard action.</exception>
        void IUserInterfaceFunction.InvokeStandardAction(StandardActionId action)
        {
            // Any action other than Apply, Close or Help is ignored without error.
            switch (action)
            {
                case StandardActionId.Apply:
                    HandleApply();
                    break;
                case StandardActionId.Close:
                    HandleClose();
                    break;
                case StandardActionId.Help:
                    HandleHelp();
                    break;
            }
        }

        /// <summary>
        /// The PossibleDeadlockDetected method can be called if an internal communication (within the same host) of a thread synchronization method (BeginMethod/EndMethod or via a DtmOperation) blocks. This is used for thread diagnostic information and vertical thread synchronization.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "This method should never be used")]
        void IUserInterfaceFunction.PossibleDeadlockDetected(Fdt.Dtm.CommonComponent.Contract.DtmDiagnosticInformation diagnosticInformation)
        {
        }

        /// <summary>
        /// When overridden in a derived class, creates the user interface instance.
        /// </summary>
        /// <returns>The user interface instance.</returns>
        protected abstract object CreateControl();

        /// <summary>
        /// When overridden in a derived class, gets the operation mode of the user interface function.
        /// </summary>
        /// <returns>The <see cref="UiOperationMode"/>.</returns>
        protected abstract UiOperationMode GetOperationMode();

        /// <summary>
        /// When overriden in a derived class, can perform any initialization that is typically performed after the user interface element is created.
        /// </summary>
        /// <param name="operation">Upon execution the operation requires to set the completed state by invoking <see cref="DtmOperation.SetCompleted" />. The operation is never null.</param>
        /// <param name="progress">Non-blocking progress callback for the host (e.g. GUI). The progress status is a continuous stream of values from 0 to 100. For example, if closing of the container is divided in three parts prepare sending data, sending data and checking consistency with each consuming the same amount of time then the 'check for consistency' procedure represent the value 66 when being executed. This may represents a null-reference. The progress reporting is optional.</param>
        protected virtual void Initialize(ManualDtmOperation operation, ProgressCallback progress)
        {
            // The default completes at once; an override must call SetCompleted itself, otherwise
            // the End call does not return.
            operation.SetCompleted();
        }

        /// <summary>
        /// When overriden in a derived class, can perform any closing activities that need to be done.
        /// </summary>
        /// <param name="operation">Upon execution the operation requires to set the completed state by invoking <see cref="DtmOperation.SetCompleted" />.</param>
        /// <param name="progress">Non-blocking progress callback for the host (e.g. GUI). The progress status is a continuous stream of values from 0 to 100. For example, if closing of the container is divided in three parts prepare sending data, sending data and checking consistency with each consuming the same amount of time then the 'check for consistency' procedure represent the value 66 when being executed. This may represents a null-reference. The progress reporting is optional.</param>
        protected virtual void Close(ManualDtmOperation operation, ProgressCallback progress)
        {
            // Same rule as Initialize: an override that never completes the operation stalls
            // EndClose.
            operation.SetCompleted();
        }

        /// <summary>
        /// Handles the apply standard action.
        /// </summary>
        /// <exception cref="OperationCanceledException">If no 'Apply' standard action should be offered.</exception>
        protected virtual void HandleApply()
        {
        }

        /// <summary>
        /// Handles the close standard action.
        /// </summary>
        protected virtual void HandleClose()
        {
        }

        /// <summary>
        /// Handles the help standard action.
        /// </summary>
        protected virtual void HandleHelp()
        {
        }

        /// <summary>
        /// Handles the custom action.
        /// </summary>
        /// <param name="actionId">DTM-defined action ID.</param>
        protected virtual void HandleCustomAction(int actionId)
        {
        }

        /// <summary>
        /// When overriden in a derived class, invoked after container is loaded.
        /// </summary>
        protected virtual void OnControlLoaded()
        {
        }

        private void LoadReferencedAssemblies()
        {
            // Attributes on the concrete type are handled first, then those on its assembly; the
            // same assembly can appear in both lists and is then loaded twice.
            object[] customAttributes = GetType().GetCustomAttributes(typeof(OnlyXamlReferencedAttribute), false);
            LoadReferencedAssemblies(customAttributes);

            customAttributes = GetType().Assembly.GetCustomAttributes(typeof(OnlyXamlReferencedAttribute), false);
            LoadReferencedAssemblies(customAttributes);
        }

        private void LoadReferencedAssemblies(IEnumerable<object> customAttributes)
        {
            // The root path is read once per attribute list and is relative to nothing else; it is
            // combined with each attribute's optional subfolder.
            string dtmRootPath = UserInterfaceFunctionComponent.DtmRootPath;
            foreach (var attribute in customAttributes)
            {
                var onlyXamlReferencedAttribute = attribute as OnlyXamlReferencedAttribute;
                if (onlyXamlReferencedAttribute != null)
                {
                    try
                    {
                        var assemblyName = new AssemblyName(onlyXamlReferencedAttribute.AssemblyName);
                        string assemblyRelativePath = onlyXamlReferencedAttribute.PathRelativeToDtmRootPath;
                        string assemblyPath = GetReferencedAssemblyPath(dtmRootPath, assemblyRelativePath, assemblyName);

                        Assembly assembly = null;
                        try
                        {
                            // Loading from the file path comes first; a failure is only logged, so
                            // the code can fall back to loading by name.
                            assembly = Assembly.LoadFrom(assemblyPath);
                        }
                        catch (Exception ex)
                        {
                            UserInterfaceFunctionComponent.Logger.LogError(this, string.Format(CultureInfo.InvariantCulture, "Failed to load referenced assembly {0} from path {1}, exception occured: {2}.", onlyXamlReferencedAttribute.AssemblyName, assemblyPath, ex));
                        }

                        if (assembly == null)
                        {
                            // The fallback loads by assembly name through the normal probing
                            // rules; if that also fails, the outer catch logs it and the loop goes
                            // on with the next attribute.
                            assembly = Assembly.Load(assemblyName);
                        }

                        UserInterfaceFunctionComponent.Logger.LogInfo(this, string.Format(CultureInfo.InvariantCulture, "Loaded referenced assembly {0}", assembly.FullName));
                    }
                    catch (Exception ex)
                    {
                        // One bad attribute never stops control creation; every load failure ends
                        // here as a log entry.
                        UserInterfaceFunctionComponent.Logger.LogError(this, ex, string.Format(CultureInfo.InvariantCulture, "Failed to load assembly {0}, exception occured: {1}", onlyXamlReferencedAttribute.AssemblyName, ex.Message));
                    }
                }
            }
        }

        private string GetReferencedAssemblyPath(string dtmRootPath, string assemblyRelativePath, AssemblyName assemblyName)
        {
            string assemblyPath;
            if (string.IsNullOrEmpty(assemblyRelativePath))
            {
                assemblyPath = Path.Combine(dtmRootPath, assemblyName.Name + ".dll");
            }
            else
            {
                // With a subfolder "Lib", the same name resolves to root\Lib\Foo.Bar.dll.
                assemblyPath = Path.Combine(dtmRootPath, assemblyRelativePath, assemblyName.Name + ".dll");
            }

            return assemblyPath;
        }
    }
}
