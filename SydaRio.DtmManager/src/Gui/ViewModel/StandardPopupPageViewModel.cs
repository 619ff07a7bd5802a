/*
 * View model for a popup page whose OK and Close commands raise the Closing event with a decision
 * about pending changes. OK is enabled only while the page is modified and holds no invalid value,
 * and the refresh overrides re-query that condition. Executing OK disables the command, then syncs
 * pending changes in a DTM operation and waits for outstanding sync operations. Back on the UI
 * thread, it either re-enables OK when the summary state is invalid or closes with
 * ApplyPendingChanges.Yes. Close raises Closing with ApplyPendingChanges.No immediately.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using SydaRio.DtmManager.Common;

namespace SydaRio.DtmManager.Gui.ViewModel
{
    public class StandardPopupPageViewModel : PageViewModel, IStandardPopupViewModel
    {
        private readonly RelayCommand _okCommand;
        private readonly RelayCommand _closeCommand;

        private Visibility _applyVisibility;

        /// <summary>
        /// Starts with an empty handler, so raising it works even with no subscribers.
        /// </summary>
        public event Action<IStandardPopupViewModel, ApplyPendingChanges> Closing = (popupViewModel, applyPendingChanges) => {}; 


        public StandardPopupPageViewModel(string pageId, IDtmUiViewModel dtmUiViewModel)
            : base(pageId)
        {
            if (dtmUiViewModel == null)
            {
                throw new ArgumentNullException("dtmUiViewModel");
            } 

            _okCommand = new RelayCommand(ExecuteOkCommand, IsOkEnabled);
            _closeCommand = new RelayCommand(ExecuteCloseCommand);

            // The Apply button is hidden in parameter-oriented mode and shown in every other mode.
            if (dtmUiViewModel.OperationMode == OperationMode.ParameterOrientedMode)
            {
                ApplyVisibility = Visibility.Collapsed;
            }
            else
            {
                ApplyVisibility = Visibility.Visible;
            }
        }

        public ICommand OkCommand
        {
            get
            {
                return _okCommand;
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                return _closeCommand;
            }
        }

        public Visibility ApplyVisibility
        {
            get 
            {
                return _applyVisibility; 
            }
            set 
            { 
                SetProperty(ref _applyVisibility, value, "ApplyVisibility"); 
            }
        }

        protected override void RefreshInvalidState()
        {
            base.RefreshInvalidState();

            _okCommand.OnCanExecuteChanged();
        }

        protected override void RefreshModifiedState()
        {
            base.RefreshModifiedState();

            _okCommand.OnCanExecuteChanged();
        }

        protected virtual bool IsOkEnabled(object obj)
        {
            return !HasInvalidValue && IsModified;
        }

        protected virtual void ClosingPopup(ApplyPendingChanges applyPendingChanges)
        {
            FireClosingPopupEvent(this, applyPendingChanges);
        }

        protected void FireClosingPopupEvent(IStandardPopupViewModel popupViewModel, ApplyPendingChanges applyPendingChanges)
        {
            if (Closing != null)
            {
                Closing(popupViewModel, applyPendingChanges);
            }
        }

        private void ExecuteOkCommand(object obj)
        {
            var operation = new DtmOperation("ClosingPopupOperation",
                context =>
                {
                    // Pending edits are pushed first. The code then waits up to
                    // Constants.WaitForSyncOperationTimeout for outstanding sync operations before
                    // the summary state is read. The cast throws if DtmUiViewModel does not
                    // implement ISyncOperationManager.
                    SyncPendingChangesWithBl();
                    ((ISyncOperationManager)DtmUiViewModel).WaitForPendingSyncOperations(Constants.WaitForSyncOperationTimeout);
                    RunOnUiThread(operationContext =>
                        {
                            // An invalid summary keeps the popup open and re-enables OK so the
                            // user can correct values.
                            if (ParameterSummaryState == ParameterExposure.ParameterState.Invalid)
                            {
                                _okCommand.Enable();
                            }
                            else
                            {
                                ClosingPopup(ApplyPendingChanges.Yes);
                            }
                        });
                }); 

            DtmUiViewModel.UserInterfaceFunctionComponent.DtmOperation.Start(operation);
        
            // Disabled right after the operation starts, which blocks repeated clicks. OK is
            // re-enabled only on the invalid path, because a valid result raises Closing instead.
            _okCommand.Disable();
        }

        private void ExecuteCloseCommand(object obj)
        {
            ClosingPopup(ApplyPendingChanges.No);
        } 
    }
}
