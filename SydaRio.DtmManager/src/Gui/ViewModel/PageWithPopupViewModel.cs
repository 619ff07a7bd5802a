using System;
using System.Collections.Generic;
using System.Linq;
using SydaRio.DtmManager.DtmUiMessages;
using Fdt;
using Fdt.Dtm;

namespace SydaRio.DtmManager.Gui.ViewModel
{
    /// <summary>
    /// Implementation of a page with popup capabilities
    /// </summary>
    public class PageWithPopupViewModel : PageViewModel
    {
        /// <summary>
        /// Constructor of this class
        /// </summary>
        /// <param name="pageId">The page Id</param>
        public PageWithPopupViewModel(string pageId) : base(pageId)
        {
        }

        /// <summary>
        /// Default constructor of this class
        /// </summary>
        public PageWithPopupViewModel() : this(Guid.NewGuid().ToString())
        {
        }

        /// <summary>
        /// Opens a popup transaction.
        /// This is the main internal method that triggers the cascades to open a new popup transaction.
        /// </summary>
        /// <param name="popupViewModel">A popup ViewModel to open</param>
        /// <param name="popupPageType">
        /// The type of the popup control; this must be a class that derives from UIElement.
        /// The popup control must have exactly the same name as the popup ViewModel except that
        /// the ViewModel has a "ViewModel" suffix (e.g. MyPopupPage instead of MyPopupPageViewModel).
        /// </param>
        protected void EditWithPopup(IStandardPopupViewModel popupViewModel, Type popupPageType)
        {
            // Both arguments are checked before anything is sent, so a null never leads to an open
            // transaction that no popup will later close.
            if (popupViewModel == null)
            {
                throw new ArgumentNullException("popupViewModel");
            }
            if (popupPageType == null)
            {
                throw new ArgumentNullException("popupPageType");
            }

            // Initialize the popup
            popupViewModel.Initialize(this.DtmUiViewModel);

            // Build the list of request messages
            FdtList<DtmRequestMessage> messages = new FdtList<DtmRequestMessage>();
            // The popup's PageId becomes the transaction id, and OnPopupClosing sends the same id
            // back in CloseTransactionRequest, so the popup must keep its PageId while it is open.
            OpenTransactionRequest openTransactionRequest = new OpenTransactionRequest(GetInvokeId(), this.PageId, popupViewModel.PageId);
            messages.Add(openTransactionRequest);

            // Invoke the DTM
            SendRequestMessages(messages, responses =>
            {
                // This runs only once the DTM has answered the open request, so the popup is never
                // shown before its transaction exists.
                ShowPopupPage(responses, popupViewModel, popupPageType);
            });
        }

        /// <summary>
        /// Presents the given popup control
        /// </summary>
        /// <param name="responses">The responses of the request for opening the transaction</param>
        /// <param name="popupViewModel">A popup ViewModel to open</param>
        /// <param name="popupControlType">
        /// The type of the popup control; this must be a class that derives from UIElement.
        /// The popup control must have exactly the same name as the popup ViewModel except that
        /// the ViewModel has a "ViewModel" suffix (e.g. MyPopupPage instead of MyPopupPageViewModel).
        /// </param>
        private void ShowPopupPage(IEnumerable<DtmResponseMessage> responses, IStandardPopupViewModel popupViewModel, Type popupControlType)
        {
            // On any error response no popup is shown and no Closing handler is attached, so no
            // CloseTransactionRequest will follow for this popup.
            if (responses.Any(r => r is ErrorResponse))
            {
                ErrorResponse errorResponse = (ErrorResponse)responses.FirstOrDefault(r => r is ErrorResponse);
                // Only the first error is logged; any others in the responses are ignored.
                if(errorResponse != null)
                {
                    LogError(errorResponse.ErrorDescription);
                }
                return;
            }

            // Show the popup
            popupViewModel.Closing += OnPopupClosing;
            ((ICoverWindowService)DtmUiViewModel).ShowCoverWindow(popupControlType, popupViewModel);
        }

        /// <summary>
        /// Method called when a popup is closing
        /// </summary>
        /// <param name="popupPageViewModel">The popup page's ViewModel</param>
        /// <param name="applyPendingChanges">The user's decision whether to apply any pending changes</param>
        protected virtual void OnPopupClosing(IStandardPopupViewModel popupPageViewModel, ApplyPendingChanges applyPendingChanges)
        {
            // Remove hook
            popupPageViewModel.Closing -= OnPopupClosing;
            // A popup view model that is not a PageViewModel skips the unload notification but is
            // still closed.
            PageViewModel pageViewModel = popupPageViewModel as PageViewModel;
            if (pageViewModel != null)
            {
                pageViewModel.PageControlUnloaded();
            }

            // Close the cover window and the legacy popup transaction
            ((ICoverWindowService)this.DtmUiViewModel).CloseCoverWindow();

            // Every value other than ApplyPendingChanges.Yes discards the popup's changes.
            bool applyChanges = applyPendingChanges == ApplyPendingChanges.Yes;
            CloseTransactionRequest closeTransactionRequest = new CloseTransactionRequest(this.GetInvokeId())
            {
                TransactionId = popupPageViewModel.PageId,
                PageId = this.PageId,
                Apply = applyChanges
            };
            // The response contents are not inspected; the follow-up runs the same way whether or
            // not the close request succeeded.
            SendRequestMessages(new FdtList<DtmRequestMessage>(closeTransactionRequest), reponses => HandleCloseTransactionResponse(applyChanges));
        }

        private void HandleCloseTransactionResponse(bool applyChanges)
        {
            // Offline, all changes are applied here whatever the user chose. Online, data is
            // refreshed from the data set only when the changes were applied.
            if(DtmUiViewModel.OperationMode == OperationMode.Offline)
            {
                ApplyAllChanges(true);
            }
            else
            {
                // In this case we have added changes to the set of ChangedInstances.
                // We must discard these changes to prevent from APPLY_DATA to push these changes.
                // On the other hand, we want to refresh our instance data so that it reflects to the DataSet which may have changed. 
                if (applyChanges)
                {
                    RefreshControlData(SydaRio.DtmManager.ParameterExposure.DataSource.FromDataSet);
                }
            }
        }
    }
}
