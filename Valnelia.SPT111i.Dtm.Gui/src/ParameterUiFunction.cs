/*
 * Serves as the base for the DTM's parameter UI functions. Initialize creates the view model
 * through the subclass's CreateViewModel and initializes it, CreateControl wraps it in a
 * DtmUiView, and Close runs its close operation and then disposes it. The frame's Apply, Close,
 * Help and custom actions are forwarded to the view model, so Initialize must run before any of
 * them or CreateControl.
 */
using Fdt;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Dtm.Ui;
using SydaRio.DtmManager.Gui;
using SydaRio.DtmManager.Gui.ViewModel;
using Valnelia.SPT111i.Dtm.Gui.Views;

namespace Valnelia.SPT111i.Dtm.Gui
{
    /// <summary>
    /// A parameter UI function of the DTM: creates its view model when the frame initializes it,
    /// shows it in a <see cref="DtmUiView"/> and hands the frame's actions on to it.
    /// </summary>
    public abstract class ParameterUiFunction : UiFunctionBase
    {
        /// <summary>
        /// Null until Initialize; Close checks for null, while the Handle methods and CreateControl
        /// use it as set.
        /// </summary>
        private DtmUiViewModel _viewModel;

        protected abstract DtmUiViewModel CreateViewModel();

        protected override void Initialize(ManualDtmOperation operation, ProgressCallback progress)
        {
            _viewModel = CreateViewModel();
            _viewModel.Initialize(UserInterfaceFunctionComponent);
            operation.SetCompleted();
        }

        protected override void Close(ManualDtmOperation operation, ProgressCallback progress)
        {
            // Close can arrive without a prior Initialize. The close operation runs before Dispose
            // so that it still has a live view model.
            if (_viewModel != null)
            {
                _viewModel.PerformCloseOperation(progress);
                _viewModel.Dispose();
            }
            operation.SetCompleted();
        }

        protected override object CreateControl()
        {
            return new DtmUiView { DataContext = _viewModel };
        }

        protected override UiOperationMode GetOperationMode()
        {
            return UiOperationMode.Modeless;
        }

        protected override void HandleApply()
        {
            _viewModel.HandleApply();
        }

        protected override void HandleClose()
        {
            _viewModel.HandleClose();
        }

        protected override void HandleHelp()
        {
            _viewModel.HandleHelp();
        }

        protected override void HandleCustomAction(int actionId)
        {
            _viewModel.HandleCustomAction(actionId);
        }
    }
}
