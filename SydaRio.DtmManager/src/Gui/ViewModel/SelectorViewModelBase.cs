/*
 * Guards page navigation in a page selector. In page-oriented block mode, when the current page
 * has unsaved modifications, the user is asked whether to apply changes before the selection
 * moves. ProcessBeforePageChange runs that check inside a DTM operation and writes the verdict
 * into a SelectedNodeChangingEventArgs carried as the operation's async state. When that operation
 * completes, HandleSelectedPageChanged starts a second operation, asynchronous on a task, which
 * passes the same event args to the subclass's UpdateSelectedPage. The immediate change is always
 * refused, so the selection actually moves only through that callback.
 */
using System;
using System.Windows;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using SydaRio.DtmManager.Resources;

namespace SydaRio.DtmManager.Gui.ViewModel
{
    public abstract class SelectorViewModelBase : ViewModelElement
    {
        private readonly OperationMode _operationMode;
        private readonly IDtmUiViewModel _dtmUiViewModel;

        protected SelectorViewModelBase(IDtmUiViewModel dtmUiViewModel, OperationMode operationMode)
        {
            if (dtmUiViewModel == null)
            {
                throw new ArgumentNullException("dtmUiViewModel");
            } 
            
            _operationMode = operationMode;
            _dtmUiViewModel = dtmUiViewModel;
        }

        protected IDtmUiViewModel DtmUiViewModel
        {
            get
            {
                return _dtmUiViewModel;
            }
        }

        /// <summary>
        /// Returns whether navigation may proceed. A prompt appears only in page-oriented block
        /// mode, and only when a current page exists and reports modifications.
        /// </summary>
        protected virtual bool PreviewPageChange(PageViewModel currentPage, PageViewModel targetPage)
        {
            if (_operationMode != OperationMode.PageOrientedBlockMode
                || currentPage == null
                || !currentPage.IsModified)
            {
                return true;
            }

            // Yes calls ApplyAllChangesSynchronously with true and No calls it with false, and
            // either answer lets the change proceed. Cancel, or any other result, returns false
            // and keeps the current page.
            switch (_dtmUiViewModel.UserInterfaceFunctionComponent.FrameUi.ShowMessageBox(TextResources.PageChangingText,
                                                                                         TextResources.PageChangingTitle,
                                                                                          MessageBoxButton.YesNoCancel,
                                                                                          MessageBoxImage.Question))
            {
                case MessageBoxResult.Yes:
                    // The DTM UI stays disabled for the whole synchronous apply and is re-enabled
                    // only after it returns.
                    DtmUiViewModel.DisableDtmUi();
                    currentPage.ApplyAllChangesSynchronously(true);
                    DtmUiViewModel.EnableDtmUi();
                    return true;
                case MessageBoxResult.No:
                    DtmUiViewModel.DisableDtmUi();
                    currentPage.ApplyAllChangesSynchronously(false);
                    DtmUiViewModel.EnableDtmUi();
                    return true;
                default:
                    return false;
            }
        }
        
        /// <summary>
        /// Always returns false so the caller rejects the immediate selection change. The real
        /// decision arrives later through HandleSelectedPageChanged.
        /// </summary>
        protected bool ProcessBeforePageChange(IPageSelectorNode currentNodeItem, IPageSelectorNode targetNodeItem)
        {
            var operation = new DtmOperation("PreviewPageChange",
                context =>
                    {
                        var pageViewModel = GetCurrentPageViewModel(currentNodeItem);
                        var changingAccepted = PreviewPageChange(pageViewModel, targetNodeItem.PageViewModel);

                        // The async state is the SelectedNodeChangingEventArgs passed as the last
                        // constructor argument below. The null check skips filling it if another
                        // state object arrives.
                        var nodeInfo = context.AsyncState as SelectedNodeChangingEventArgs;

                        if (nodeInfo != null)
                        {
                            nodeInfo.ChangingAccepted = changingAccepted;
                            nodeInfo.CurrentSelectorItem = currentNodeItem;
                            nodeInfo.TargetSelectorItem = targetNodeItem;
                        }
                    }, HandleSelectedPageChanged, new SelectedNodeChangingEventArgs());

            _dtmUiViewModel.UserInterfaceFunctionComponent.DtmOperation.Start(operation);

            return false;
        }

        protected abstract void UpdateSelectedPage(SelectedNodeChangingEventArgs selectedNodeInfo);

        protected virtual PageViewModel GetCurrentPageViewModel(IPageSelectorNode currentNodeItem)
        {
            if (currentNodeItem == null)
            {
                return null;
            }

            return currentNodeItem.PageViewModel;
        }

        /// <summary>
        /// Completion callback of the preview operation. result.AsyncState carries the filled-in
        /// event args, and a failed cast hands null to UpdateSelectedPage.
        /// </summary>
        private void HandleSelectedPageChanged(IAsyncResult result)
        {
            var operation = new DtmOperation("SelectedNodeChanging",
                context =>
                    {
                        var selectedNodeInfo = result.AsyncState as SelectedNodeChangingEventArgs;
                        UpdateSelectedPage(selectedNodeInfo);
                    });

            // Unlike the preview operation, this one is explicitly started asynchronously on a
            // task thread.
            _dtmUiViewModel.UserInterfaceFunctionComponent.DtmOperation.Start(operation, DtmOperationExecutionType.Asynchronous, DtmOperationThreadType.Task);
        }
    }
}
