/*
 * Holds a typed parameter value for an editable control and tracks its sync state. User edits
 * arrive through the Value setter, which validates the input, switches the control between normal
 * and invalid display and marks it Edited. Values read back from the source arrive through
 * UpdateValue, which marks the control Synchronized and records the baseline that
 * ShouldSetToModifiedState compares against.
 */
using SydaRio.DtmManager.Globalization;

namespace SydaRio.DtmManager.Gui.ViewModel
{
    public abstract class TypedParameterControlViewModel<TValue>
        : ParameterControlViewModel
       
    {
        #region Fields
        private TValue _value;
        /// <summary>
        /// Baseline for the Modified check, captured only by UpdateValue while the control is not
        /// Modified.
        /// </summary>
        private TValue _valueBeforeEditing;
        #endregion


        #region Construction
        protected TypedParameterControlViewModel(
            SynchronizationStrategy synchronizationStrategy)
            : this(synchronizationStrategy, null)
        {
        }

        protected TypedParameterControlViewModel(
            SynchronizationStrategy synchronizationStrategy,
            IResourceProvider resourceProvider)
            : base(synchronizationStrategy, resourceProvider)
        {
        }
        #endregion

        #region Properties
        public TValue Value
        {
            get { return _value; }
            set
            {
                // Captured before SetProperty overwrites the field, so the equality check below
                // can compare old and new.
                TValue oldTValue = _value;
                SetProperty(ref _value, value, "Value");
                if ( IsInvalidInput(value) )
                {
                    SetControlToInvalidState();
                    SyncState = ControlSyncState.Edited;
                }
                else
                {
                    SetControlToNormalState();
                    // In SynchronizeOnEdited mode, re-entering the same value (for example 5
                    // replacing 5) leaves SyncState untouched, whereas invalid input is marked
                    // Edited even when unchanged.
                    if ((SyncStrategy == SynchronizationStrategy.SynchronizeOnEdited)
                        && AreValueEqual(oldTValue, value))
                    {
                        return;
                    }
                    SyncState = ControlSyncState.Edited;
                }
            }
        }
        #endregion

        public void UpdateValue(TValue newValue)
        {
            SetProperty(ref _value, newValue, "Value");
            SyncState = ControlSyncState.Synchronized;
            // Once a modification is pending, later synchronizations leave the baseline where it
            // is, so the edit is still detected as a change.
            if (!Modified)
            {
                _valueBeforeEditing = _value;
            }
        }

        protected virtual bool AreValueEqual(
            TValue oldValue,
            TValue newValue)
        {
            return AreEqual(oldValue, newValue);
        }

        protected virtual bool IsInvalidInput(
            TValue value)
        {
            return false;
        }

        protected override bool ShouldSetToModifiedState()
        {
            bool sameValue = AreEqual(_value, _valueBeforeEditing);
            if ( sameValue == true )
            {
                Modified = false;
            } else
            {
                Modified = true;
            }
            // True whenever the current value differs from the baseline.
            return (Modified == true)
                   || ((SyncState == ControlSyncState.Edited)
                       && (sameValue == false));
        }

    }
}
