using System;
using System.Windows.Input;
using SydaRio.DtmManager.DtmUiMessages;
using SydaRio.DtmManager.ParameterExposure;
using SydaRio.DtmManager.Gui.ViewModel;
using SydaRio.DtmManager.Globalization;

namespace SydaRio.DtmManager.Gui.ViewModel
{
    /// <summary>
    /// Abstract base class for a view model of a parameter control
    /// </summary>
    public abstract class ParameterControlViewModel : ControlViewModel
    {
        #region public types

        /// <summary>
        /// Global constants for property names of this View Model (can be used in XAML)
        /// </summary>
        public static class PropertyNames
        {
            public const string Available = "Available";
            public const string Modified = "Modified";
            public const string Refreshing = "Refreshing";
            public const string SemanticError = "SemanticError";
            public const string State = "State";
            public const string StateMessage = "StateMessage";
            public const string Description = "Description";
            public const string Unit = "Unit";
            public const string Valid = "Valid";
            public const string ValidatorError = "ValidatorError";
            public const string Value = "Value";
            public const string Visible = "Visible";
            public const string DisplayFormat = "DisplayFormat";
            public const string EditFormat = "EditFormat";
            public const string Precision = "Precision";
        }
        #endregion

        /// <summary>
        /// Backing field for the <see cref="SyncStrategy"/> property
        /// </summary>
        private readonly SynchronizationStrategy _synchronizationStrategy;

        private bool _modified;
        private bool _refreshing;
        private string _semanticError;
        private ParameterState _state;
        private string _stateMessage;
        private string _description;
        private string _unit;
        private string _validatorError;

        /// <summary>
        /// Chains to the two-argument constructor with no resource provider, so every construction
        /// path runs the same initialisation.
        /// </summary>
        protected ParameterControlViewModel(SynchronizationStrategy synchronizationStrategy)
            : this(synchronizationStrategy, (IResourceProvider)null)
        {
        }

        private bool _available = true;
        private bool _valid = true;
        private bool _visible = true;


        private string _displayFormat;
        private string _editFormat;
        private ControlSyncState _syncState;
        private ICommand _lostFocusCommand;
        private ICommand _gotFocusCommand;
        private IFocusableControl _focusableControl;
        private short _precision;

        /// <summary>
        /// Event when the control sync state has changed
        /// </summary>
        public event EventHandler ControlSyncStateChanged;
        /// <summary>
        /// Event when the edit of a parameter was started ( onGotFocus)
        /// </summary>
        public event EventHandler EditStarted;
        /// <summary>
        /// Event when the edit of a parameter was finished (onLostFocus)
        /// </summary>
        public event EventHandler EditFinished;

        /// <summary>
        /// The defaults describe a fresh, valid, unmodified parameter in Normal state. Precision -1
        /// is the same "no precision" marker that Update writes when the info carries none.
        /// </summary>
        protected ParameterControlViewModel(
            SynchronizationStrategy synchronizationStrategy,
            IResourceProvider resourceProvider)
            : base(resourceProvider)
        {
            Available = true;
            Modified = false;
            Refreshing = false;
            State = ParameterState.Normal;
            StateMessage = null;
            Description = String.Empty;
            Unit = String.Empty;
            Valid = true;
            ValidatorError = String.Empty;
            Visible = true;
            DisplayFormat = String.Empty;
            EditFormat = String.Empty;
            Precision = -1;

            // This is assigned to the field rather than through SyncState. The setter would run
            // UpdateStateBasedOnUserInput, which calls the abstract ShouldSetToModifiedState
            // before the derived constructor has run, and would raise ControlSyncStateChanged
            // during construction.
            _syncState = ControlSyncState.Initial;
            _synchronizationStrategy = synchronizationStrategy;

            SuppressModifiedState = false;
        }

        /// <summary>
        /// Gets the current parameter value of this control
        /// </summary>
        public abstract ParameterUiInfo GetParameterValue();

        /// <summary>
        /// Method to fire event when control sating has changed
        /// </summary>
        /// <param name="oldVale"></param>
        /// <param name="newValue"></param>
        private void OnControlSyncStateChanged(ControlSyncState oldVale, ControlSyncState newValue)
        {
            // The handler is copied first so a subscriber removed between the null check and the
            // call cannot cause a NullReferenceException.
            var handler = ControlSyncStateChanged;
            if (handler != null)
            {
                var args = new SyncStateChangeEventArgs(oldVale, newValue);
                handler(this, args);
            }
        }
        /// <summary>
        /// fire event when Edit started
        /// </summary>
        protected virtual void OnEditStarted()
        {
            var handler = EditStarted;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// fire event when edit finished
        /// </summary>
        protected virtual void OnEditFinished()
        {
            var handler = EditFinished;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        #region public Methods

        /// <summary>
        /// Gets or sets the current sync state of this view model relative to the device sync state
        /// </summary>
        public ControlSyncState SyncState
        {
            get { return _syncState; }
            protected set
            {
                // Edited passes even when the state is already Edited. Every edit therefore
                // re-evaluates the state and raises the event, with old and new value both Edited.
                if ((_syncState != value)|| value == ControlSyncState.Edited)
                {
                    var oldSyncState = _syncState;
                    _syncState = value;
                    // Entering Synchronized leaves State and StateMessage as they are. They are
                    // next set when Update calls UpdateState and copies the message from the
                    // parameter info.
                    if (value != ControlSyncState.Synchronized)
                    {
                        //After a user interaction has occurred the state needs to be changed to Modified or Invalid according to the FDT-Specifications.
                        UpdateStateBasedOnUserInput();
                    }
                    // Raised after the state update, so handlers already see the new State and
                    // StateMessage.
                    OnControlSyncStateChanged(oldSyncState, _syncState);
                }
            }
        }

        /// <summary>
        /// Gets the synchronization strategy to use
        /// </summary>
        public SynchronizationStrategy SyncStrategy
        {
            get { return _synchronizationStrategy; }
        }

        /// <summary>
        /// Available property of the parameter 
        /// </summary>
        public bool Available
        {
            get { return _available; }
            set { SetProperty(ref _available, value); }
        }

        /// <summary>
        /// Modified property of the parameter 
        /// </summary>
        public bool Modified
        {
            get { return _modified; }
            set { SetProperty(ref _modified, value); }
        }

        /// <summary>
        /// Refreshing property of the parameter
        /// </summary>
        public bool Refreshing
        {
            get { return _refreshing; }
            set { SetProperty(ref _refreshing, value); }
        }
        /// <summary>
        /// State of the Paramater (Normal / Invalid / Modified / Unavailable / Refreshing)
        /// </summary>
        public ParameterState State
        {
            get { return _state; }
            protected internal set { SetProperty(ref _state, value); }
        }
        /// <summary>
        /// State Message depending on Device Culture Info as string
        /// </summary>
        public string StateMessage
        {
            get { return _stateMessage; }
            protected set { SetProperty(ref _stateMessage, value); }
        }
        /// <summary>
        /// Description depending on Device Culture Info as string
        /// </summary>
        public string Description
        {
            get { return _description; }
            set { SetProperty( ref _description, value); }
        }
        /// <summary>
        /// Unit depending on Device Culture Info as string
        /// </summary>
        public string Unit
        {
            get { return _unit; }
            set { SetProperty(ref _unit, value); }
        }
        /// <summary>
        /// Validation of the parameter 
        /// </summary>
        public bool Valid
        {
            get { return _valid; }
            set { SetProperty(ref _valid, value); }
        }
        /// <summary>
        /// ValidatorError string for the parameter UI
        /// </summary>
        public string ValidatorError
        {
            get { return _validatorError; }
            set { SetProperty( ref _validatorError, value); }
        }

        /// <summary>
        /// Visible property of the parameter 
        /// </summary>
        /// <seealso cref="ControlViewModel.Visible"/>
        public bool Visible
        {
            get { return _visible; }
            set { SetProperty(ref _visible, value); }
        }
        /// <summary>
        /// Gets or sets the precision of this parameter (if it contains a floating-point value)
        /// </summary>
        public short Precision
        {
            get { return _precision; }
            set { SetProperty(ref _precision, value); }
        }
        /// <summary>
        /// Gets or sets the display format for this parameter
        /// </summary>
        public string DisplayFormat
        {
            get { return _displayFormat; }
            set { SetProperty(ref _displayFormat, value); }
        }
        /// <summary>
        /// Gets or sets the edit format for this parameter
        /// </summary>
        public string EditFormat
        {
            get { return _editFormat; }
            set { SetProperty(ref _editFormat, value); }
        }
        /// <summary>
        /// Gets/ sets the semantic error for the Paramater control 
        /// </summary>
        public string SemanticError
        {
            get { return _semanticError; }
            set { SetProperty(ref _semanticError, value); }
        }
        #endregion public Methods

        #region Command Properties
        /// <summary>
        /// Gets the command for the LostFocus function of the parameter control
        /// </summary>
        public ICommand LostFocusCommand
        {
            get
            {
                if (_lostFocusCommand == null)
                {
                    // Created once on first access, so every binding gets the same instance; it is
                    // always executable.
                    _lostFocusCommand = new RelayCommand(RunLostFocusCommand, o => true);
                }
                return _lostFocusCommand;
            }
        }

        /// <summary>
        ///  Gets the command for the GotFocus function of the parameter control
        /// </summary>
        public ICommand GotFocusCommand
        {
            get
            {
                if (_gotFocusCommand == null)
                {
                    _gotFocusCommand = new RelayCommand(RunGotFocusCommand, o => true);
                }
                return _gotFocusCommand;
            }
        }
        /// <summary>
        /// If true, a state transition to <see cref="ParameterState.Modified"/> may not occur if
        /// a potential user input happend that would stimulate such a transition.
        /// </summary>
        /// <remarks>This value is purley runtime and should never be serialized!</remarks>
        public bool SuppressModifiedState
        {
            // Read by both UpdateState and UpdateStateBasedOnUserInput. It only removes the
            // Modified branch, so the next rule in the order (Unavailable, Refreshing or Normal)
            // applies instead.
            get;
            set;
        }
        #endregion 

        /// <summary>
        /// Update the ControlViewModel Properties with the Data from the given parameter
        /// </summary>
        /// <param name="parameterUiInfo"></param>
        public override void Update(ParameterUiInfo parameterUiInfo)
        {
            
            // A null info leaves the view model untouched, including the base class properties.
            if (parameterUiInfo == null)
                return;

            base.Update(parameterUiInfo);

            // Flags without a value keep their current setting, so a partial info only changes
            // what it carries.
            if (parameterUiInfo.Available != null && parameterUiInfo.Available.HasValue)
                Available = parameterUiInfo.Available.Value;
            if (parameterUiInfo.Modified != null && parameterUiInfo.Modified.HasValue)
                Modified = parameterUiInfo.Modified.Value;
            if (parameterUiInfo.Refreshing != null && parameterUiInfo.Refreshing.HasValue)
                Refreshing = parameterUiInfo.Refreshing.Value;
            // Unlike the other fields, Description is always overwritten. A null or empty
            // description becomes null, not the empty string set by the constructor.
            Description = !String.IsNullOrEmpty(parameterUiInfo.Description) ? parameterUiInfo.Description : null;

            // A null unit keeps the previous unit; an empty one clears it.
            if (parameterUiInfo.Unit != null)
                Unit = parameterUiInfo.Unit;
            if (parameterUiInfo.Visible != null && parameterUiInfo.Visible.HasValue)
                Visible = parameterUiInfo.Visible.Value;
            if (parameterUiInfo.Valid != null && parameterUiInfo.Valid.HasValue)
                Valid = parameterUiInfo.Valid.Value;
            if (parameterUiInfo.ValidationError != null)
                ValidatorError = parameterUiInfo.ValidationError;

            if (parameterUiInfo.DisplayFormat != null)
                DisplayFormat = parameterUiInfo.DisplayFormat;
            // Precision is reset to -1 when absent instead of keeping the old value, so a stale
            // precision never survives an update.
            if (parameterUiInfo.Precision != null && parameterUiInfo.Precision.HasValue)
                Precision = parameterUiInfo.Precision.Value;
            else
                Precision = -1;
            
            if (parameterUiInfo.EditFormat != null)
                EditFormat = parameterUiInfo.EditFormat;

            // Always overwritten, also with null; UpdateState below sets no message.
            StateMessage = parameterUiInfo.StateMessage;

            // Runs last so the state is computed from all the flags just assigned.
            UpdateState();
        }

        /// <summary>
        /// Starts a synchronization with the <see cref="DeviceDescription{TValue}"/>
        /// </summary>
        public virtual void OnSynchronizationStarted()
        {
            // Any target state other than Synchronized, this one included, recomputes State and
            // StateMessage through UpdateStateBasedOnUserInput.
            SyncState = ControlSyncState.Synchronizing;
        }

        /// <summary>
        /// Indicates that synchronization with the <see cref="DeviceDescription{TValue}"/>
        /// has ended and new values are available
        /// </summary>
        public virtual void OnSynchronizationDone()
        {
            // Does not recompute State; see the SyncState setter.
            SyncState = ControlSyncState.Synchronized;
        }

        /// <summary>
        /// Must be called if the <see cref="DeviceDescription{TValue}"/> associated with this view model
        /// is disconnected
        /// </summary>
        public virtual void OnControlDisconnected()
        {
        }
        /// <summary>
        /// Set Focus to the current paramater if a FocusableControl is installed
        /// </summary>
        public void SetFocus()
        {
            // Without a focusable control this does nothing.
            if (_focusableControl != null)
            {
                _focusableControl.SetFocus();
            }
        }
        /// <summary>
        /// Setting Focusable Control for this parameter 
        /// see <see cref="SetFocus"/>
        /// </summary>
        /// <param name="focusableControl"></param>
        public void SetFocusableControl(IFocusableControl focusableControl)
        {
            // Replaces any previous control; null makes SetFocus a no-op.
            _focusableControl = focusableControl;
        }

        /// <summary>
        /// Update the state correspond to the FDT Specification
        /// </summary>
        protected virtual void UpdateState()
        {
            ParameterState newState;
            
            // Priority is Invalid, Modified, Unavailable, Refreshing, Normal. For example, Valid
            // false with Modified true gives Invalid, and Available false with Refreshing true
            // gives Unavailable.
            if (!Valid)
               newState = ParameterState.Invalid;
            else if (Modified && !SuppressModifiedState)
               newState = ParameterState.Modified;
            else if (!Available)
               newState = ParameterState.Unavailable;
            else if (Refreshing)
               newState = ParameterState.Refreshing;
            else
               newState = ParameterState.Normal;

            State = newState;
        }

        /// <summary>
        /// Updates the state text and state flag based on the fact that the user has performed an input
        /// into the control.
        /// </summary>
        protected void UpdateStateBasedOnUserInput()
        {
            /* There might have been some user input to the control.
             * In this case the control must transition from Invalid to Modified, if the
             * information received from the controld isn't valid anymore.
             */
            if (!Valid)
            {
                // Same priority as UpdateState, but each branch sets State together with a
                // matching localized StateMessage.
                State = ParameterState.Invalid;
                StateMessage = GetInvalidStateMessage();
            }
            else if (ShouldSetToModifiedState() && !SuppressModifiedState)
            {
                // Here Modified is decided by ShouldSetToModifiedState, not by the Modified
                // property that UpdateState reads.
                State = ParameterState.Modified;
                StateMessage = GetModifiedStateMessage();
            }
            else if (!Available)
            {
                State = ParameterState.Unavailable;
                // The Unavailable state shows the InSecureState text.
                StateMessage = GetInsecureStateMessage();
            }
            else if (Refreshing)
            {
                State = ParameterState.Refreshing;
                StateMessage = GetRefreshingStateMessage();
            }
            else
            {                
                State = ParameterState.Normal;
                StateMessage = GetNormalStateMessage();
            }
        }

        /// <summary>
        /// Returns a message for the invalid state depending on the 
        /// device's <see cref="CurrentCulture">culture</see>.
        /// </summary>        
        protected virtual string GetInvalidStateMessage()
        {
            // Tokens are looked up in the dtmMANAGER3_Standard_Library resources for
            // CurrentCulture. Overriding one of these methods changes the text for that state
            // only.
            return ResourceProvider.TranslateToken(new ResourceToken("dtmMANAGER3_Standard_Library", "InvalidUserInput"), CurrentCulture);            
        }

        /// <summary>
        /// Returns a message for the modified state depending on the 
        /// device's <see cref="CurrentCulture">culture</see>.
        /// </summary>        
        protected virtual string GetModifiedStateMessage()
        {
            return ResourceProvider.TranslateToken(new ResourceToken("dtmMANAGER3_Standard_Library", "ModifiedState"), CurrentCulture);            
        }

        /// <summary>
        /// Returns a message for the insecure state depending on the 
        /// device's <see cref="CurrentCulture">culture</see>.
        /// </summary>        
        protected virtual string GetInsecureStateMessage()
        {
            return ResourceProvider.TranslateToken(new ResourceToken("dtmMANAGER3_Standard_Library", "InSecureState"), CurrentCulture);            
        }

        /// <summary>
        /// Returns a message for the refreshing state depending on the 
        /// device's <see cref="CurrentCulture">culture</see>.
        /// </summary>        
        protected virtual string GetRefreshingStateMessage()
        {
            return ResourceProvider.TranslateToken(new ResourceToken("dtmMANAGER3_Standard_Library", "RefreshingState"), CurrentCulture);                        
        }

        /// <summary>
        /// Returns a message for the normal state depending on the 
        /// device's <see cref="CurrentCulture">culture</see>.
        /// </summary>        
        protected virtual string GetNormalStateMessage()
        {            
            // Normal shows an empty message rather than null.
            return String.Empty; 
        }

        /// <summary>
        /// Decides whether user input counts as a modification. It is called on every SyncState
        /// change except to Synchronized, and SuppressModifiedState overrides a true result.
        /// </summary>
        protected abstract bool ShouldSetToModifiedState();

        /// <summary>
        /// Valid is cleared first so the Invalid branch wins regardless of the other flags.
        /// </summary>
        protected void SetControlToInvalidState()
        {
            Valid = false;
            UpdateStateBasedOnUserInput();
        }

        /// <summary>
        /// Restoring Valid does not force Normal; the recomputed state may still be Modified,
        /// Unavailable or Refreshing.
        /// </summary>
        protected void SetControlToNormalState()
        {
            Valid = true;
            UpdateStateBasedOnUserInput();
        }

        protected bool ControlInInvalidState()
        {
            return !Valid;
        }

        /// <summary>
        /// The command parameter is ignored; losing focus only raises EditFinished.
        /// </summary>
        private void RunLostFocusCommand(object parameter)
        {
            OnEditFinished();            
        }

        /// <summary>
        /// The command parameter is ignored; gaining focus only raises EditStarted.
        /// </summary>
        private void RunGotFocusCommand(object parameter)
        {
            OnEditStarted();    
        }               
    }
}
