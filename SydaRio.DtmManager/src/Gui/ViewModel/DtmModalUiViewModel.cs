/*
 * Base view model for a modal DTM user interface that handles initialization, message exchange,
 * translation and shutdown. Initialize stores the function component, captures the thread's UI
 * culture, has the subclass register translators, and sends an initial request whose response
 * later fills the identification fields. It then sets identification-area visibility and runs
 * subclass initialization. Each request exchange is counted by a shared counter: it goes up on
 * send and down once the responses are processed on a background operation, or when the callback
 * fails. PerformCloseOperation waits on that counter. Tokens are translated through the translator
 * registered for their module, falling back to the raw token text.
 */
namespace SydaRio.DtmManager.Gui.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using Fdt;
    using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
    using Fdt.Dtm.CommonComponent.Contract.UserInterface;
    using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
    using Fdt.Dtm.Functions;
    using SydaRio.DtmManager.DtmUiMessages;
    using SydaRio.DtmManager.Globalization;
    using SydaRio.DtmManager.Utils;
    
    public abstract class DtmModalUiViewModel : ViewModelElement, IResourceProvider, IDisposable
    {
        #region Fields
        /// <summary>
        /// Lookups use FirstOrDefault, so when two translators share a module name only the first
        /// one added is ever used.
        /// </summary>
        private readonly IList<IResourceTranslator> _resourceTranslators = new List<IResourceTranslator>();
        private string _deviceName;
        private string _dtmSpecificLine1;
        private string _dtmSpecificLine2;
        /// <summary>
        /// Shared by the send path and the close path: SendRequestMessages increments it, the
        /// response-handling paths decrement it, and WaitForPendingOperations waits on it, so every
        /// increment needs a matching decrement.
        /// </summary>
        private readonly ManualResetEventCounter _runningOperationsCounter = new ManualResetEventCounter();
        /// <summary>
        /// Captured once during Initialize, so later changes to the thread's UI culture do not
        /// reach this value or the translators already added.
        /// </summary>
        private CultureInfo _currentCulture;
        private Visibility _identificationAreaVisibility;
        #endregion Fields

        /// <summary>
        /// Initializes a new instance of the DtmModalUiViewModel class.
        /// </summary>
        protected DtmModalUiViewModel()
        {
        }

        #region Properties
        public IUserInterfaceFunctionComponent UserInterfaceFunctionComponent { get; private set; }

        /// <summary>
        /// Yields Guid.Empty until a component with a function is present, for example before
        /// Initialize has run.
        /// </summary>
        public Guid InvokeId
        {
            get
            {
                if ((this.UserInterfaceFunctionComponent != null) && (this.UserInterfaceFunctionComponent.Function != null))
                {
                    return this.UserInterfaceFunctionComponent.Function.InvokeId;
                }

                return Guid.Empty;
            }
        }

        public IEnumerable<IResourceTranslator> ResourceTranslators
        {
            get { return this._resourceTranslators; }
        }

        // Current culture is the UI culture at the moment, where we can switch the language.
        public CultureInfo CurrentCulture
        {
            get
            {
                return this._currentCulture;
            }

            private set
            {
                this._currentCulture = value;
            }
        }
        #endregion Properties

        #region ParameterControlViewModel properties
        public string DeviceName
        {
            get
            {
                return this._deviceName;
            }

            set
            {
                this.SetProperty<string>(ref this._deviceName, value, PropertyNames.DeviceName);
            }
        }

        public string DtmSpecificLine1
        {
            get
            {
                return this._dtmSpecificLine1;
            }

            set
            {
                this.SetProperty<string>(ref this._dtmSpecificLine1, value, PropertyNames.DtmSpecificLine1);
            }
        }

        public string DtmSpecificLine2
        {
            get
            {
                return this._dtmSpecificLine2;
            }

            set
            {
                this.SetProperty<string>(ref this._dtmSpecificLine2, value, PropertyNames.DtmSpecificLine2);
            }
        }

        public Visibility IdentificationAreaVisibility
        {
            get
            {
                return this._identificationAreaVisibility;
            }

            set
            {
                this.SetProperty<Visibility>(ref this._identificationAreaVisibility, value, PropertyNames.IdentificationAreaVisibility);
            }
        }
        #endregion ParameterControlViewModel properties

        #region Interface IResourceProvider implementation

        /// <summary>
        /// Order matters: the component must be set first because InvokeId, sending and the
        /// visibility check all read it. A null component makes the request step throw, since
        /// SendRequestMessages dereferences it without a check.
        /// </summary>
        public void Initialize(IUserInterfaceFunctionComponent userInterfaceFunctionComponent)
        {
            // Set parameters.
            this.UserInterfaceFunctionComponent = userInterfaceFunctionComponent;
            // Sets CurrentCulture before calling CreateResourceTranslators, because
            // AddResourceTranslator copies CurrentCulture into each translator as it is added.
            this.InitializeResourceTranslator();

            // The request is asynchronous, so DeviceName and the specific lines are filled only
            // when the response is processed, which can be after Initialize and CustomInitialize
            // have returned.
            this.InitializeDtmUi();

            // Initialize IdentificationAreaVisibility.
            this.InitializeIdentificationAreaVisibility();

            // Perform custom initialization.
            this.CustomInitialize();
        }

        /// <summary>
        /// Called from Initialize after CurrentCulture is set; implementations register their
        /// translators through AddResourceTranslator.
        /// </summary>
        protected abstract void CreateResourceTranslators();

        /// <summary>
        /// Overrides should still wait for pending operations, otherwise closing can proceed while
        /// responses are still being processed.
        /// </summary>
        public virtual void PerformCloseOperation(ProgressCallback progress)
        {
            // Wait until the operation ends.
            this.WaitForPendingOperations();
        }

        public IResourceTranslator GetDefaultTranslator()
        {
            // The default translator is the one whose module name is empty; returns null when none
            // is registered, and T(token) then builds its token with that null translator.
            return this._resourceTranslators.FirstOrDefault(it => it.ResourceModule == string.Empty);
        }

        public IResourceTranslator GetTranslator(string resourceModule)
        {
            return this._resourceTranslators.FirstOrDefault(it => it.ResourceModule == resourceModule);
        }

        public string TranslateToken(ResourceToken token)
        {
            // When no translator matches the module, the token text itself is shown; a token whose
            // module has no registered translator displays its untranslated key.
            IResourceTranslator translator = this._resourceTranslators.FirstOrDefault(it => it.ResourceModule == token.Module);
            if (translator != null)
            {
                return translator.TranslateString(token.Token);
            }
            else
            {
                return token.Token;
            }
        }

        public string TranslateToken(ResourceToken token, CultureInfo culture)
        {
            IResourceTranslator translator = this._resourceTranslators.FirstOrDefault(it => it.ResourceModule == token.Module);
            if (translator != null)
            {
                // Same lookup as the overload above, but the caller's culture is passed to the
                // translator instead of leaving the translator's own culture in effect.
                return translator.TranslateString(token.Token, culture);
            }
            else
            {
                return token.Token;
            }
        }
        #endregion Interface IResourceProvider implementation

        #region tagging methods on token.
        /// <summary>
        /// Set a token to a default module.
        /// </summary>
        /// <param name="token">Evaluated token.</param>
        /// <returns>GuiResourceToken to the default module.</returns>
        protected GuiResourceToken T(string token)
        {
            return new GuiResourceToken(this.GetDefaultTranslator(), token);
        }

        /// <summary>
        /// Set a token to a specified module.
        /// </summary>
        /// <param name="token">Evaluated token.</param>
        /// <param name="resourceModule">Resource module.</param>
        protected GuiResourceToken T(string token, string resourceModule)
        {
            return new GuiResourceToken(this.GetTranslator(resourceModule), token);
        }

        /// <summary>
        /// Set a string to a constant.
        /// </summary>
        /// <param name="constant">Evaluated constant.</param>
        /// <returns>GuiResourceToken to the constant.</returns>
        protected GuiResourceToken C(string constant)
        {
            // Wraps literal text with no translator, for strings that must not be translated.
            return new GuiResourceToken(constant);
        }
        #endregion tagging methods on token.

        #region adding translators.
        /// <summary>
        /// Adds a translator to the list respecting the actual culture.
        /// </summary>
        /// <param name="resourceTranslator">The resource translator.</param>
        protected void AddResourceTranslator(IResourceTranslator resourceTranslator)
        {
            // The culture is copied at the moment of adding. A translator added before Initialize
            // captures the culture would receive a null culture.
            resourceTranslator.CurrentCulture = this.CurrentCulture;
            this._resourceTranslators.Add(resourceTranslator);
        }
        #endregion

        #region Implementation of Disposable
        /// <summary>
        /// Disposes the instance.
        /// </summary>
        public void Dispose()
        {
            // Delegates to the virtual overload so subclasses can release their resources; the
            // base overload releases nothing and does not wait for pending operations.
            this.Dispose(true);
        }

        /// <summary>
        /// Disposes the instance.
        /// </summary>
        /// <param name="disposing">Flag indicating whether the call comes from the Dispose method.</param>
        protected virtual void Dispose(bool disposing)
        {
        }
        #endregion Implementation of Disposable

        /// <summary>
        /// Marks the begin of an asynchronous operation.
        /// <para>
        /// This should always be called when a <em>SendXXXMessages</em> operation is initiated to ensure that the DTM is not closed until
        /// all messages sent by the DTM UI are answered.
        /// </para>
        /// </summary>
        protected void OperationStarted()
        {
            this._runningOperationsCounter.Increment();
        }
        
        /// <summary>
        /// Marks the end of an asynchronous operation.
        /// <para>
        /// This should always be called when a <em>SendXXXMessages</em> operation is over to really end the DTM UI.
        /// </para>
        /// </summary>
        protected void OperationEnded()
        {
            this._runningOperationsCounter.Decrement();
        }

        /// <summary>
        /// Waits until all tasks using asynchronous operations finished.
        /// </summary>
        protected void WaitForPendingOperations()
        {
            this._runningOperationsCounter.Wait();
        }

        /// <summary>
        /// Runs last in Initialize, possibly before the initial response has filled the
        /// identification fields.
        /// </summary>
        protected virtual void CustomInitialize()
        {
            // This function can be used to perform custom initialization for sub classes.
        }

        protected virtual void SetModalResult(FunctionResult functionResult)
        {
            // Unlike InvokeId, this dereferences the component and its function without null
            // checks, so it requires a completed Initialize.
            this.UserInterfaceFunctionComponent.Function.SetModalResult(functionResult);
        }

        protected virtual void SendCloseRequest()
        {
            this.UserInterfaceFunctionComponent.Function.SendCloseRequest();
        }

        protected virtual IAsyncResult SendRequestMessages(FdtList<Fdt.Dtm.DtmRequestMessage> requests)
        {
            // The count goes up before sending so that a close waiting on the counter cannot miss
            // an exchange that has just begun.
            this.OperationStarted();
            // The method group binds to the IAsyncResult overload of SendMessagesCallback, which
            // ends the exchange and schedules response processing.
            return this.UserInterfaceFunctionComponent.DtmUiMessaging.BeginSendMessages(requests, null, this.SendMessagesCallback, null);
        }

        protected virtual void ProcessMessages(Fdt.Dtm.DtmResponseMessage dtmResponseMessage)
        {
            // Exceptions from handlers are logged rather than rethrown, so one bad response does
            // not stop the loop from processing the remaining responses.
            try
            {
                // Response types other than these two are ignored here; subclasses override this
                // to handle their own types and call base to keep the initialization handling.
                if (dtmResponseMessage is InitializeDtmUiResponse)
                {
                    var initializeDtmUiResponse = (InitializeDtmUiResponse)dtmResponseMessage;
                    this.HandleInitializeDtmUiResponse(initializeDtmUiResponse);
                }
                else if (dtmResponseMessage is ErrorResponse)
                {
                    var errorResponse = dtmResponseMessage as ErrorResponse;
                    this.LogError(errorResponse.ErrorDescription);
                }
            }
            catch (Exception exception)
            {
                this.LogException("ProcessMessages", exception);
            }
        }

        /// <summary>
        /// A null response is ignored. The setters raise change notifications, so the
        /// identification area updates when the response arrives.
        /// </summary>
        protected virtual void HandleInitializeDtmUiResponse(InitializeDtmUiResponse initializeDtmUiResponse)
        {
            if (initializeDtmUiResponse != null)
            {
                this.DeviceName = initializeDtmUiResponse.DeviceName;
                this.DtmSpecificLine1 = initializeDtmUiResponse.DtmSpecificLine1;
                this.DtmSpecificLine2 = initializeDtmUiResponse.DtmSpecificLine2;
            }
        }

        protected virtual void LogError(string errorMessage)
        {
            if ((this.UserInterfaceFunctionComponent != null) && (this.UserInterfaceFunctionComponent.Logger != null))
            {
                // Uses the runtime subclass name as the log source. The message is dropped when no
                // component or logger is present.
                this.UserInterfaceFunctionComponent.Logger.LogError(this.GetType().Name, errorMessage);
            }
        }

        protected virtual void LogException(string classification, Exception exception)
        {
            if ((this.UserInterfaceFunctionComponent != null) && (this.UserInterfaceFunctionComponent.Logger != null))
            {
                // Logs the exception and its message under the runtime type name; does nothing
                // when no component or logger is present.
                this.UserInterfaceFunctionComponent.Logger.LogError(this.GetType().Name, exception, exception.Message);
            }
        }

        private void InitializeResourceTranslator()
        {
            // Taken from the thread calling Initialize, which determines the culture all
            // translators receive.
            this.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            this.CreateResourceTranslators();
        }

        private void InitializeDtmUi()
        {
            var initializeDtmUiRequest = new InitializeDtmUiRequest(this.InvokeId);
            this.SendRequestMessages(new FdtList<Fdt.Dtm.DtmRequestMessage>(initializeDtmUiRequest));
        }

        private void SendMessagesCallback(IAsyncResult asyncResult)
        {
            try
            {
                // Exceptions raised while ending the exchange are caught below, so the counter is
                // still decremented.
                FdtList<Fdt.Dtm.DtmResponseMessage> responses = this.UserInterfaceFunctionComponent.DtmUiMessaging.EndSendMessages(asyncResult);

                // Response processing runs as a background DtmOperation rather than inside this
                // messaging callback.
                var dtmOperation = new DtmOperation(
                    "HandleResponses", 
                    context => 
                    { 
                        // Calls the IEnumerable overload, whose finally block performs the
                        // decrement matching the increment in SendRequestMessages.
                        SendMessagesCallback(responses);
                        return;
                    });

                this.UserInterfaceFunctionComponent.DtmOperation.Start(dtmOperation, DtmOperationExecutionType.Asynchronous, DtmOperationThreadType.Background);
            }
            catch (Exception exception)
            {
                this.LogException("SendMessagesCallback", exception);
                // On this path the responses will never be processed, so the counter is
                // decremented here to balance the increment in SendRequestMessages.
                this.OperationEnded();
            }
        }

        private void SendMessagesCallback(IEnumerable<Fdt.Dtm.DtmResponseMessage> responses)
        {
            try
            {
                foreach (var response in responses)
                {
                    this.ProcessMessages(response);
                }
            }
            catch (Exception exception)
            {
                this.LogException("SendMessagesCallback", exception);
            }
            finally
            {
                // The finally block makes the decrement happen even when processing throws, so
                // WaitForPendingOperations is not left waiting on this exchange.
                this.OperationEnded();
            }
        }

        #region Initializations
        private void InitializeIdentificationAreaVisibility()
        {
            // The area is hidden only when the function explicitly sets ShowIdentificationArea to
            // false. A missing component or function leaves it visible.
            if ((this.UserInterfaceFunctionComponent != null) && (this.UserInterfaceFunctionComponent.Function != null) && (this.UserInterfaceFunctionComponent.Function.ShowIdentificationArea == false))
            {
                this.IdentificationAreaVisibility = Visibility.Collapsed;
            }
            else
            {
                this.IdentificationAreaVisibility = Visibility.Visible;
            }
        }
        #endregion Initializations

        /// <summary>
        /// Contains names of the properties.
        /// </summary>
        public static class PropertyNames
        {
            /// <summary>
            /// These names are passed to SetProperty for change notifications and must match the
            /// property names that bindings refer to.
            /// </summary>
            public const string DeviceName = "DeviceName";
            public const string DtmSpecificLine1 = "DtmSpecificLine1";
            public const string DtmSpecificLine2 = "DtmSpecificLine2";
            public const string IdentificationAreaVisibility = "IdentificationAreaVisibility";
        }
    }
}
