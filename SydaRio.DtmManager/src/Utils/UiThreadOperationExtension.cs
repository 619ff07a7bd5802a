using System;
using System.Windows;
using System.Windows.Threading;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using SydaRio.DtmManager.Gui;
using SydaRio.DtmManager.Gui.ViewModel;

namespace SydaRio.DtmManager.Utils
{
    /// <summary>
    /// This class is designed to ensure critical block  operations are run on UI thread about which a Dtm developer doesn't feel sure to 
    /// be on UI thread.
    /// This class will automatically start a new DtmOperation thread to perform UI operation.
    /// </summary>
    public static class UiThreadOperationExtension
    {
        /// <summary>
        /// All UI work from these helpers is started under this one group name with sequential
        /// execution, so actions queued from any of the overloads below run one after another
        /// rather than in parallel.
        /// </summary>
        private const string UiThreadOperationGroup = "UiThreadOperationGroup";

        /// <summary>
        /// Any dtm developer should call his/her updates to UI in this method.
        /// <remarks>
        /// If a new thread needs to be created(because of the current thread is not on UI Thread), 
        /// and that thread is a DtmOperation thread this action will take time out count. 
        /// So please don't call very time consuming methods on UI thread.
        /// </remarks>
        /// </summary>
        /// <param name="uiFunction">current/working UFD instance</param>
        /// <param name="actionToRun">action to be updated to UI thread</param>
        public static void RunOnUiThread(this UiFunctionBase uiFunction, Action<DtmOperationContext> actionToRun)
        {
            // A fresh GUID gives each call its own operation name, so two calls with the same
            // action are never told apart only by name.
            var operationName = Guid.NewGuid().ToString();
            uiFunction.RunOnUiThread(actionToRun, operationName, null, null);
        }

        /// <summary>
        /// Any dtm developer should call his/her updates to UI in this method.
        /// This method "SafeRunOnUiThread" means this method will first check if Dtm is closed. If Dtm is closed than in the SafeRunOnUiThread function 
        /// we will directly invoke the actionToRun. The actionToRun can be executed as we know Dtm is closed and in this case actionToRun will be executed 
        /// immediately irrespective of any other DtmOperation which may be in progress.
        /// Otherwise we will try to use  the 1st Dtm Operation controller to schedule the actionToRun.
        /// actionToRun - which will be invoked.
        /// </summary>
        /// <param name="uiFunction">current/working UFD instance</param>
        /// <param name = "actionToRun">
        /// action to be updated to UI thread
        /// </param>
        public static void SafeRunOnUiThread(this UiFunctionBase uiFunction, Action actionToRun)
        {
            // The state is read once, so both branches below act on the same snapshot even if the
            // state changes during the call.
            var dtmState = uiFunction.CurrentState;
            // Closing and Closed are treated alike: once closing has begun, the operation
            // controller is bypassed for this method.
            bool isDtmClosed = dtmState == UiFunctionState.Closing || dtmState == UiFunctionState.Closed;
            // When closed, the action is posted to the WPF dispatcher instead of the DTM operation
            // controller, so it neither waits behind pending DTM operations nor counts against
            // their time-out.
            if (isDtmClosed)
            {
                //Dispatcher.BeginInvoke is used to fix smoke regression.
                Application.Current?.Dispatcher?.BeginInvoke(DispatcherPriority.Normal, actionToRun);
            }
            else
            {
                // The plain Action is wrapped to fit the DtmOperationContext signature; the
                // context is discarded. Passing a null operation name goes straight to the private
                // helper, skipping the closed-state check that the public overloads repeat.
                RunOnUiThread(uiFunction.UserInterfaceFunctionComponent.DtmOperation, _ => actionToRun(), null, null, null);
            }
        }

        /// <summary>  Any dtm developer should call his/her updates to UI in this method.
        /// 
        /// <remarks>  If a new thread needs to be created (because of the current thread is not on UI Thread), 
        ///            and that thread is a DtmOperation thread this action will take time out count. 
        ///            So please don't call very time consuming methods on UI thread.
        /// 
        /// </remarks>
        /// </summary>
        /// <param name="uiFunction">current/working UFD instance</param>
        /// <param name="actionToRun">action to be updated to UI thread</param>
        /// <param name="operationName">dtm operation name</param>
        public static void RunOnUiThread(this UiFunctionBase uiFunction, Action<DtmOperationContext> actionToRun, string operationName)
        {
            // Forwards with no callback and no async state; the five-argument overload is the only
            // place the closed-state check is made for this receiver type.
            uiFunction.RunOnUiThread(actionToRun, operationName, null, null);
        }

        /// <summary>  Any dtm developer should call his/her updates to UI in this method.
        /// 
        /// <remarks>  If a new thread needs to be created (because of the current thread is not on UI Thread), 
        ///            and that thread is a DtmOperation thread this action will take time out count. 
        ///            So please don't call very time consuming methods on UI thread.
        /// 
        /// </remarks>
        /// </summary>
        /// <param name="uiFunction">current/working UFD instance</param>
        /// <param name="actionToRun">action to be updated to UI thread</param>
        /// <param name="operationName">dtm operation name</param>
        /// <param name="callback">The method to be called when the asynchronous action completes.</param>
        public static void RunOnUiThread(this UiFunctionBase uiFunction, Action<DtmOperationContext> actionToRun, string operationName, AsyncCallback callback)
        {
            uiFunction.RunOnUiThread(actionToRun, operationName, callback, null);
        }

        /// <summary>  Any dtm developer should call his/her updates to UI in this method.
        /// 
        /// <remarks>  If a new thread needs to be created (because of the current thread is not on UI Thread), 
        ///            and that thread is a DtmOperation thread this action will take time out count. 
        ///            So please don't call very time consuming methods on UI thread.
        /// 
        /// </remarks>
        /// </summary>
        /// <param name="uiFunction">current/working UFD instance</param>
        /// <param name="actionToRun">action to be updated to UI thread</param>
        /// <param name="operationName">dtm operation name</param>
        /// <param name="callback">The method to be called when the asynchronous action completes.</param>
        /// <param name="asyncState">A user-provided object that distinguishes this particular asynchronous update UI request from other requests.</param>
        public static void RunOnUiThread(this UiFunctionBase uiFunction, Action<DtmOperationContext> actionToRun, string operationName, AsyncCallback callback, object asyncState)
        {
            // Unlike SafeRunOnUiThread, this path drops the action entirely when the UI function
            // is closing or closed: it is neither dispatched nor run, and any callback is never
            // invoked.
            var uiFunctionState = uiFunction.CurrentState;
            bool uiFunctionClosingOrClosedState = (uiFunctionState == UiFunctionState.Closing ||
                                                    uiFunctionState == UiFunctionState.Closed);
            if (uiFunctionClosingOrClosedState)
            {
                // Returning here means a caller waiting on the callback gets no completion for
                // this request.
                return;
            }

            // The operation controller may be null; the private helper then does nothing, again
            // without invoking the callback.
            RunOnUiThread(uiFunction.UserInterfaceFunctionComponent.DtmOperation, actionToRun, operationName, callback, asyncState);
        }

        /// <summary>  Any dtm developer should call his/her updates to UI in this method.
        /// 
        /// <remarks>  If a new thread needs to be created (because of the current thread is not on UI Thread), 
        ///            and that thread is a DtmOperation thread this action will take time out count. 
        ///            So please don't call very time consuming methods on UI thread.
        /// 
        /// </remarks>
        /// </summary>
        /// <param name="dtmUiViewModel">current/working DtmUiViewModel instance</param>
        /// <param name="actionToRun">action to be updated to UI thread</param>
        public static void RunOnUiThread(this DtmUiViewModel dtmUiViewModel, Action<DtmOperationContext> actionToRun)
        {
            // Same per-call GUID naming as the UiFunctionBase overload, so each request is a
            // distinct operation.
            var operationName = Guid.NewGuid().ToString();
            dtmUiViewModel.RunOnUiThread(actionToRun, operationName, null, null);
        }

        /// <summary>
        /// Any dtm developer should call his/her updates to UI in this method.
        /// This method "SafeRunOnUiThread" means this method will first check if Dtm is closed. If Dtm is closed than in the SafeRunOnUiThread function we will directly invoke the actionToRun.
        /// The actionToRun can be executed as we know Dtm is closed and in this case actionToRun will be executed immediately irrespective of any other DtmOperation which may be in progress.
        /// Otherwise we will try to use  the 1st Dtm Operation controller to execute the actionToRun.
        /// </summary>
        /// <param name="dtmUiViewModel">current/working DtmUiViewModel instance</param>
        /// <param name = "actionToRun">
        /// action to be updated to UI thread
        /// </param>
        public static void SafeRunOnUiThread(this DtmUiViewModel dtmUiViewModel, Action actionToRun)
        {
            // The view-model state is read twice here rather than cached, so a state change
            // between the two reads is seen by the second comparison.
            if (dtmUiViewModel.UiFunctionCurrentState == UiFunctionState.Closing || dtmUiViewModel.UiFunctionCurrentState == UiFunctionState.Closed)
            {
                //Dispatcher.BeginInvoke is used to fix smoke regression.
                Application.Current?.Dispatcher?.BeginInvoke(DispatcherPriority.Normal, actionToRun);
            }
            else
            {
                // Same wrapping as the UiFunctionBase variant: the context is ignored and no
                // operation name, callback or state is passed.
                RunOnUiThread(dtmUiViewModel.UserInterfaceFunctionComponent.DtmOperation, _ => actionToRun(), null, null, null);
            }
        }

        /// <summary>  Any dtm developer should call his/her updates to UI in this method.
        /// 
        /// <remarks>  If a new thread needs to be created (because of the current thread is not on UI Thread), 
        ///            and that thread is a DtmOperation thread this action will take time out count. 
        ///            So please don't call very time consuming methods on UI thread.
        /// 
        /// </remarks>
        /// </summary>
        /// <param name="dtmUiViewModel">current/working DtmUiViewModel instance</param>
        /// <param name="actionToRun">action to be updated to UI thread</param>
        /// <param name="operationName">dtm operation name</param>
        public static void RunOnUiThread(this DtmUiViewModel dtmUiViewModel, Action<DtmOperationContext> actionToRun, string operationName)
        {
            dtmUiViewModel.RunOnUiThread(actionToRun, operationName, null, null);
        }

        /// <summary>  Any dtm developer should call his/her updates to UI in this method.
        /// 
        /// <remarks>  If a new thread needs to be created (because of the current thread is not on UI Thread), 
        ///            and that thread is a DtmOperation thread this action will take time out count. 
        ///            So please don't call very time consuming methods on UI thread.
        /// 
        /// </remarks>
        /// </summary>
        /// <param name="dtmUiViewModel">current/working DtmUiViewModel instance</param>
        /// <param name="actionToRun">action to be updated to UI thread</param>
        /// <param name="operationName">dtm operation name</param>
        /// <param name="callback">The method to be called when the asynchronous action completes.</param>
        public static void RunOnUiThread(this DtmUiViewModel dtmUiViewModel, Action<DtmOperationContext> actionToRun, string operationName, AsyncCallback callback)
        {
            dtmUiViewModel.RunOnUiThread(actionToRun, operationName, callback, null);
        }

        /// <summary>  Any dtm developer should call his/her updates to UI in this method.
        /// 
        /// <remarks>  If a new thread needs to be created (because of the current thread is not on UI Thread), 
        ///            and that thread is a DtmOperation thread this action will take time out count. 
        ///            So please don't call very time consuming methods on UI thread.
        /// 
        /// </remarks>
        /// </summary>
        /// <param name="dtmUiViewModel">current/working DtmUiViewModel instance</param>
        /// <param name="actionToRun">action to be updated to UI thread</param>
        /// <param name="operationName">dtm operation name</param>
        /// <param name="callback">The method to be called when the asynchronous action completes.</param>
        /// <param name="asyncState">A user-provided object that distinguishes this particular asynchronous update UI request from other requests.</param>
        public static void RunOnUiThread(this DtmUiViewModel dtmUiViewModel, Action<DtmOperationContext> actionToRun, string operationName, AsyncCallback callback, object asyncState)
        {
            // Closing and Closed both suppress the request; the action is silently skipped, not
            // queued for later.
            UiFunctionState currentState = dtmUiViewModel.UiFunctionCurrentState;
            var UiInstanceClosingOrClosedState = currentState == UiFunctionState.Closing || currentState == UiFunctionState.Closed;
            if (UiInstanceClosingOrClosedState)
            {
                return;
            }

            // Routes through the view model's own component, so the action joins the same
            // sequential UI group as UiFunctionBase requests.
            RunOnUiThread(dtmUiViewModel.UserInterfaceFunctionComponent.DtmOperation, actionToRun, operationName, callback, asyncState);
        }

        /// <summary>  Any dtm developer should call his/her updates to UI in this method.
        /// 
        /// <remarks>  If a new thread needs to be created (because of the current thread is not on UI Thread), 
        ///            and that thread is a DtmOperation thread this action will take time out count. 
        ///            So please don't call very time consuming methods on UI thread.
        /// 
        /// </remarks>
        /// </summary>
        /// <param name="pageViewModel">current/working PageViewModel instance</param>
        /// <param name="actionToRun">action to be updated to UI thread</param>
        public static void RunOnUiThread(this PageViewModel pageViewModel, Action<DtmOperationContext> actionToRun)
        {
            // A new GUID per call keeps operation names unique for requests made through a page.
            var operationName = Guid.NewGuid().ToString();
            pageViewModel.RunOnUiThread(actionToRun, operationName, null, null);
        }

        /// <summary>
        /// Any dtm developer should call his/her updates to UI in this method.
        /// This method "SafeRunOnUiThread" means this method will first check if Dtm is closed. If Dtm is closed than in the SafeRunOnUiThread function we will directly invoke the actionToRun.
        /// actionToRun can be executed as we know Dtm is closed and in this case actionToRun will be executed immediately irrespective of any other DtmOperation which may be in progress.
        /// Otherwise we will try to use  the 1st Dtm Operation controller to execute the actionToRun.
        /// </summary>
        /// <param name="pageViewModel">current/working PageViewModel instance</param>
        /// <param name = "actionToRun">
        /// action to be updated to UI thread
        /// </param>
        public static void SafeRunOnUiThread(this PageViewModel pageViewModel, Action actionToRun)
        {
            // The page has no state of its own; it is always judged by its owning DtmUiViewModel,
            // which therefore must be non-null.
            if (pageViewModel.DtmUiViewModel.UiFunctionCurrentState == UiFunctionState.Closing || pageViewModel.DtmUiViewModel.UiFunctionCurrentState == UiFunctionState.Closed)
            {
                //Dispatcher.BeginInvoke is used to fix smoke regression.
                Application.Current?.Dispatcher?.BeginInvoke(DispatcherPriority.Normal, actionToRun);
            }
            else
            {
                // Uses the owning view model's operation controller, so page-level and
                // view-model-level UI work share one queue.
                RunOnUiThread(pageViewModel.DtmUiViewModel.UserInterfaceFunctionComponent.DtmOperation, _ => actionToRun(), null, null, null);
            }

        }

        /// <summary>  Any dtm developer should call his/her updates to UI in this method.
        /// 
        /// <remarks>  If a new thread needs to be created (because of the current thread is not on UI Thread), 
        ///            and that thread is a DtmOperation thread this action will take time out count. 
        ///            So please don't call very time consuming methods on UI thread.
        /// 
        /// </remarks>
        /// </summary>
        /// <param name="pageViewModel">current/working PageViewModel instance</param>
        /// <param name="actionToRun">action to be updated to UI thread</param>
        /// <param name="operationName">dtm operation name</param>
        public static void RunOnUiThread(this PageViewModel pageViewModel, Action<DtmOperationContext> actionToRun, string operationName)
        {
            pageViewModel.RunOnUiThread(actionToRun, operationName, null, null);
        }

        /// <summary>  Any dtm developer should call his/her updates to UI in this method.
        /// 
        /// <remarks>  If a new thread needs to be created (because of the current thread is not on UI Thread), 
        ///            and that thread is a DtmOperation thread this action will take time out count. 
        ///            So please don't call very time consuming methods on UI thread.
        /// 
        /// </remarks>
        /// </summary>
        /// <param name="pageViewModel">current/working PageViewModel instance</param>
        /// <param name="actionToRun">action to be updated to UI thread</param>
        /// <param name="callback">The method to be called when the asynchronous action completes.</param>
        public static void RunOnUiThread(this PageViewModel pageViewModel, Action<DtmOperationContext> actionToRun, AsyncCallback callback)
        {
            // Passes a null operation name on to the string/callback overload; unlike the other
            // short overloads, no GUID is generated here.
            pageViewModel.RunOnUiThread(actionToRun, null, callback);
        }


        /// <summary>  Any dtm developer should call his/her updates to UI in this method.
        /// 
        /// <remarks>  If a new thread needs to be created (because of the current thread is not on UI Thread), 
        ///            and that thread is a DtmOperation thread this action will take time out count. 
        ///            So please don't call very time consuming methods on UI thread.
        /// 
        /// </remarks>
        /// </summary>
        /// <param name="pageViewModel">current/working PageViewModel instance</param>
        /// <param name="actionToRun">action to be updated to UI thread</param>
        /// <param name="operationName">dtm operation name</param>
        /// <param name="callback">The method to be called when the asynchronous action completes.</param>
        public static void RunOnUiThread(this PageViewModel pageViewModel, Action<DtmOperationContext> actionToRun, string operationName, AsyncCallback callback)
        {
            pageViewModel.RunOnUiThread(actionToRun, operationName, callback, null);
        }

        /// <summary>  Any dtm developer should call his/her updates to UI in this method.
        /// 
        /// <remarks>  If a new thread needs to be created (because of the current thread is not on UI Thread), 
        ///            and that thread is a DtmOperation thread this action will take time out count. 
        ///            So please don't call very time consuming methods on UI thread.
        /// 
        /// </remarks>
        /// </summary>
        /// <param name="pageViewModel">current/working PageViewModel instance</param>
        /// <param name="actionToRun">action to be updated to UI thread</param>
        /// <param name="asyncState">A user-provided object that distinguishes this particular asynchronous update UI request from other requests.</param>
        /// <param name="callback">The method to be called when the asynchronous action completes.</param>
        public static void RunOnUiThread(this PageViewModel pageViewModel, Action<DtmOperationContext> actionToRun, AsyncCallback callback, object asyncState)
        {
            // Generates a GUID name because this overload takes a callback and state but no name.
            var operationName = Guid.NewGuid().ToString();
            pageViewModel.RunOnUiThread(actionToRun, operationName, callback, asyncState);
        }

        /// <summary>  Any dtm developer should call his/her updates to UI in this method.
        /// 
        /// <remarks>  If a new thread needs to be created (because of the current thread is not on UI Thread), 
        ///            and that thread is a DtmOperation thread this action will take time out count. 
        ///            So please don't call very time consuming methods on UI thread.
        /// 
        /// </remarks>
        /// </summary>
        /// <param name="pageViewModel">current/working PageViewModel instance</param>
        /// <param name="actionToRun">action to be updated to UI thread</param>
        /// <param name="operationName">dtm operation name</param>
        /// <param name="callback">The method to be called when the asynchronous action completes.</param>
        /// <param name="asyncState">A user-provided object that distinguishes this particular asynchronous update UI request from other requests.</param>
        public static void RunOnUiThread(this PageViewModel pageViewModel, Action<DtmOperationContext> actionToRun, string operationName, AsyncCallback callback, object asyncState)
        {
            // Closed-state gate for all page overloads; everything that reaches the controller
            // goes through this check or the Safe variant.
            UiFunctionState currentState = pageViewModel.DtmUiViewModel.UiFunctionCurrentState;
            var UiInstanceClosingOrClosedState = currentState == UiFunctionState.Closing || currentState == UiFunctionState.Closed;
            if (UiInstanceClosingOrClosedState)
            {
                return;
            }

            RunOnUiThread(pageViewModel.DtmUiViewModel.UserInterfaceFunctionComponent.DtmOperation, actionToRun, operationName,
                callback, asyncState);
        }

        /// <summary>
        /// Single point where operations are actually scheduled. A null controller makes the call a
        /// silent no-op.
        /// </summary>
        private static void RunOnUiThread(IDtmOperationController dtmOperationController, Action<DtmOperationContext> actionToRun, string operationName,
            System.AsyncCallback callback, object asyncState)
        {
            if (dtmOperationController != null)
            {
                var operation = new DtmOperation(operationName, actionToRun, callback, asyncState);
                // Sequential execution on a reusable thread within one group means a long-running
                // action delays every later UI request, and while running on a DTM operation
                // thread it counts toward that operation's time-out.
                dtmOperationController.Start(UiThreadOperationGroup, operation, DtmOperationExecutionType.Sequentially, DtmOperationThreadType.Reusable);
            }
        }
    }
}
