// Stands in for the FDT 2 interfaces and common components (not the real component): the DTM operations
// (Fdt.Dtm.CommonComponent.Contract.DtmOperations and Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations).
// An operation is an IAsyncResult that runs its work under an IDtmOperationController and carries the result,
// the exception and the cancellation token; End waits for it and returns the result or rethrows the exception.
using System;
using System.Collections.Generic;
using System.Threading;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;

namespace Fdt.Dtm.CommonComponent.Contract.DtmOperations
{
    /// <summary>How the controller runs an operation.</summary>
    public enum DtmOperationExecutionType
    {
        /// <summary>At once on the caller's thread.</summary>
        Synchronous,
        /// <summary>At once on the caller's thread (the caller blocks until the work returns).</summary>
        Blocking,
        /// <summary>On the caller's thread; the operation itself decides when it completes.</summary>
        Manual,
        /// <summary>On a thread of its own.</summary>
        Asynchronous,
        Background,
        AsyncNonBlocking,
        DtmUiSpecific,
        /// <summary>On a new dedicated thread.</summary>
        DedicatedThread,
        /// <summary>One after another within the operation's group, on the group's own thread.</summary>
        Sequentially,
        /// <summary>Synchronized with the host (see DtmOperationController.HostContext).</summary>
        SychronizedWithHost,
    }

    /// <summary>Runs DTM operations. The frame supplies it; DtmOperationController is a plain implementation.</summary>
    public interface IDtmOperationController
    {
        void Start(DtmOperation operation);
        void Start(DtmOperation operation, DtmOperationExecutionType executionType);
        void Start(DtmOperation operation, DtmOperationExecutionType executionType, DtmOperationThreadType threadType);
        void Start(string groupName, DtmOperation operation, DtmOperationExecutionType executionType);
        void Start(string groupName, DtmOperation operation, DtmOperationExecutionType executionType, DtmOperationThreadType threadType);
    }
}

namespace Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations
{
    using Fdt.Dtm.CommonComponent.Contract.DtmOperations;

    /// <summary>Which kind of thread runs an asynchronous operation.</summary>
    public enum DtmOperationThreadType
    {
        /// <summary>A pooled thread.</summary>
        Task,
        Reusable,
        MainService,
        NonUiThread,
        /// <summary>A background thread of its own.</summary>
        Background,
        BackgroundThread,
    }

    public enum DtmOperationStatus { NotStarted, Running, Succeeded, Failed, Cancelled }

    public class DtmOperationCancellationToken
    {
        private volatile bool _cancellationRequested;

        public bool IsCancellationRequested { get { return _cancellationRequested; } }

        public void ThrowIfCancellationRequested()
        {
            if (_cancellationRequested)
            {
                throw new FdtOperationCancelledException();
            }
        }

        internal void Cancel() { _cancellationRequested = true; }
    }

    /// <summary>What the work of a DtmOperation receives.</summary>
    public class DtmOperationContext
    {
        internal DtmOperationContext(DtmOperation operation) { Operation = operation; }

        internal DtmOperation Operation { get; private set; }
        public object AsyncState { get { return Operation.AsyncState; } }
    }

    public class ProgressInfo
    {
        public ProgressInfo(int percentComplete) { PercentComplete = percentComplete; }

        public int PercentComplete { get; set; }
        public string Message { get; set; }
    }

    public class ProgressInfo<T> : ProgressInfo
    {
        public ProgressInfo(int percentComplete) : base(percentComplete) { }
        public ProgressInfo(int percentComplete, T intermediateResult) : base(percentComplete) { IntermediateResult = intermediateResult; }

        public T IntermediateResult { get; set; }
    }

    /// <summary>
    /// An operation whose work completes it when the work returns (or throws). The operation is the
    /// IAsyncResult of the Begin call that created it.
    /// </summary>
    public class DtmOperation : IAsyncResult, IDisposable
    {
        private readonly object _sync = new object();
        private readonly ManualResetEvent _completedEvent = new ManualResetEvent(false);
        private readonly AsyncCallback _callback;
        private object _result;
        private bool _started;

        private readonly Action<DtmOperationContext, DtmOperationCancellationToken> _work;

        public DtmOperation(string name, Action<DtmOperationContext> work)
            : this(name, work, null, null) { }
        public DtmOperation(string name, Action<DtmOperationContext> work, AsyncCallback callback)
            : this(name, work, callback, null) { }
        public DtmOperation(string name, Action<DtmOperationContext> work, AsyncCallback callback, object asyncState)
            : this(name, callback, asyncState)
        {
            if (work == null) throw new ArgumentNullException("work");
            _work = (context, token) => work(context);
        }

        public DtmOperation(string name, Action<DtmOperationContext, DtmOperationCancellationToken> work, AsyncCallback callback)
            : this(name, work, callback, null) { }
        public DtmOperation(string name, Action<DtmOperationContext, DtmOperationCancellationToken> work, AsyncCallback callback, object asyncState)
            : this(name, callback, asyncState)
        {
            if (work == null) throw new ArgumentNullException("work");
            _work = work;
        }

        protected DtmOperation(string name, AsyncCallback callback, object asyncState)
        {
            Name = name;
            _callback = callback;
            AsyncState = asyncState;
            CancellationToken = new DtmOperationCancellationToken();
            Status = DtmOperationStatus.NotStarted;
        }

        public string Name { get; private set; }
        public string ExecutionGroupName { get; set; }
        public object AsyncState { get; private set; }
        public DtmOperationCancellationToken CancellationToken { get; private set; }
        public DtmOperationStatus Status { get; private set; }
        public Exception Exception { get; private set; }
        public bool IsCompleted { get; private set; }
        public bool CompletedSynchronously { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return _completedEvent; } }

        /// <summary>Requests cancellation; an operation that has not started yet completes as cancelled.</summary>
        public void Cancel()
        {
            CancellationToken.Cancel();
            bool notStarted;
            lock (_sync)
            {
                notStarted = !_started && !IsCompleted;
            }
            if (notStarted)
            {
                Complete(DtmOperationStatus.Cancelled, null, new FdtOperationCancelledException());
            }
        }

        /// <summary>Runs the work on the current thread (called by the controller).</summary>
        public void Execute()
        {
            lock (_sync)
            {
                if (_started || IsCompleted)
                {
                    return;
                }
                _started = true;
                Status = DtmOperationStatus.Running;
            }
            if (CancellationToken.IsCancellationRequested)
            {
                Complete(DtmOperationStatus.Cancelled, null, new FdtOperationCancelledException());
                return;
            }
            try
            {
                RunWork();
            }
            catch (FdtOperationCancelledException ex)
            {
                Complete(DtmOperationStatus.Cancelled, null, ex);
            }
            catch (Exception ex)
            {
                Complete(DtmOperationStatus.Failed, null, ex);
            }
        }

        /// <summary>Runs the work; a plain operation completes when its work returns.</summary>
        protected virtual void RunWork()
        {
            _work(new DtmOperationContext(this), CancellationToken);
            Complete(DtmOperationStatus.Succeeded, null, null);
        }

        /// <summary>Completes the operation once: stores the outcome, signals waiters and calls the callback.</summary>
        protected bool Complete(DtmOperationStatus status, object result, Exception exception)
        {
            lock (_sync)
            {
                if (IsCompleted)
                {
                    return false;
                }
                _result = result;
                Exception = exception;
                Status = status;
                CompletedSynchronously = !_started;
                IsCompleted = true;
                _completedEvent.Set();
            }
            try
            {
                _callback?.Invoke(this);
            }
            catch (Exception ex)
            {
                // The callback runs on whichever thread completed the operation; its failure must not
                // tear that thread down, so it is reported instead.
                System.Diagnostics.Trace.TraceError("Callback of DTM operation '{0}' failed: {1}", Name, ex);
            }
            return true;
        }

        /// <summary>Waits for the operation, then returns its result or rethrows its exception.</summary>
        internal object WaitForResult()
        {
            if (!IsCompleted)
            {
                _completedEvent.WaitOne();
            }
            if (Status == DtmOperationStatus.Cancelled)
            {
                throw Exception as FdtOperationCancelledException ?? new FdtOperationCancelledException();
            }
            if (Exception != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(Exception).Throw();
            }
            return _result;
        }

        /// <summary>Waits for the operation that a Begin call returned, then rethrows its exception if it failed.</summary>
        public static void End(IAsyncResult asyncResult)
        {
            Get(asyncResult).WaitForResult();
        }

        internal static DtmOperation Get(IAsyncResult asyncResult)
        {
            if (asyncResult == null) throw new ArgumentNullException("asyncResult");
            var operation = asyncResult as DtmOperation;
            if (operation == null)
            {
                throw new FdtInvalidReferenceException("The IAsyncResult was not returned by a DTM operation.");
            }
            return operation;
        }

        public void Dispose()
        {
            // The wait handle stays usable: End may still be called after the using block of a caller.
        }
    }

    /// <summary>An operation that completes when its work returns and carries the work's result.</summary>
    public class DtmOperation<T> : DtmOperation
    {
        private readonly Func<DtmOperationContext, DtmOperationCancellationToken, T> _work;

        public DtmOperation(string name, Func<DtmOperationContext, DtmOperationCancellationToken, T> work, AsyncCallback callback, object asyncState)
            : base(name, callback, asyncState)
        {
            if (work == null) throw new ArgumentNullException("work");
            _work = work;
        }

        protected override void RunWork()
        {
            T result = _work(new DtmOperationContext(this), CancellationToken);
            Complete(DtmOperationStatus.Succeeded, result, null);
        }

        /// <summary>Waits for the operation, then returns its result or rethrows its exception.</summary>
        public static new T End(IAsyncResult asyncResult)
        {
            return (T)Get(asyncResult).WaitForResult();
        }
    }

    /// <summary>
    /// An operation that the code running it completes: SetCompleted, SetException or SetCancelled (also when
    /// its asynchronous work finishes later). If the work throws before that, the operation fails with it.
    /// </summary>
    public class ManualDtmOperation : DtmOperation
    {
        private readonly Action<ManualDtmOperation, DtmOperationCancellationToken> _work;

        public ManualDtmOperation(string name, Action<ManualDtmOperation> work, AsyncCallback callback, object asyncState)
            : this(name, (operation, token) => work(operation), callback, asyncState) { }

        public ManualDtmOperation(string name, Action<ManualDtmOperation, DtmOperationCancellationToken> work, AsyncCallback callback, object asyncState)
            : base(name, callback, asyncState)
        {
            if (work == null) throw new ArgumentNullException("work");
            _work = work;
        }

        protected ManualDtmOperation(string name, AsyncCallback callback, object asyncState)
            : base(name, callback, asyncState) { }

        protected override void RunWork()
        {
            _work(this, CancellationToken);
        }

        public void SetCompleted() { Complete(DtmOperationStatus.Succeeded, null, null); }

        public void SetException(Exception exception)
        {
            if (exception is FdtOperationCancelledException)
            {
                Complete(DtmOperationStatus.Cancelled, null, exception);
            }
            else
            {
                Complete(DtmOperationStatus.Failed, null, exception);
            }
        }

        public void SetCancelled() { Complete(DtmOperationStatus.Cancelled, null, new FdtOperationCancelledException()); }

        protected void SetResultCore(object result) { Complete(DtmOperationStatus.Succeeded, result, null); }
    }

    /// <summary>A manual operation that carries a result: SetResult completes it.</summary>
    public class ManualDtmOperation<T> : ManualDtmOperation
    {
        private readonly Action<ManualDtmOperation<T>, DtmOperationCancellationToken> _work;

        public ManualDtmOperation(string name, Action<ManualDtmOperation<T>> work, AsyncCallback callback, object asyncState)
            : this(name, (operation, token) => work(operation), callback, asyncState) { }

        public ManualDtmOperation(string name, Action<ManualDtmOperation<T>, DtmOperationCancellationToken> work, AsyncCallback callback, object asyncState)
            : base(name, callback, asyncState)
        {
            if (work == null) throw new ArgumentNullException("work");
            _work = work;
        }

        protected override void RunWork()
        {
            _work(this, CancellationToken);
        }

        public void SetResult(T result) { SetResultCore(result); }

        public T GetResult() { return (T)WaitForResult(); }

        /// <summary>Waits for the operation, then returns its result or rethrows its exception.</summary>
        public static new T End(IAsyncResult asyncResult)
        {
            return DtmOperation<T>.End(asyncResult);
        }
    }

    /// <summary>
    /// A plain operation controller: synchronous kinds run at once on the caller's thread, asynchronous kinds
    /// on a pooled thread or a thread of their own, Sequentially one after another per group, and
    /// SychronizedWithHost through HostContext (on the caller's thread when none is set).
    /// </summary>
    public class DtmOperationController : IDtmOperationController
    {
        private readonly Dictionary<string, Queue<DtmOperation>> _groups = new Dictionary<string, Queue<DtmOperation>>();

        /// <summary>The host's synchronization context for SychronizedWithHost operations, if any.</summary>
        public SynchronizationContext HostContext { get; set; }

        public void Start(DtmOperation operation)
        {
            Start(null, operation, DtmOperationExecutionType.Asynchronous, DtmOperationThreadType.Task);
        }

        public void Start(DtmOperation operation, DtmOperationExecutionType executionType)
        {
            Start(null, operation, executionType, DtmOperationThreadType.Task);
        }

        public void Start(DtmOperation operation, DtmOperationExecutionType executionType, DtmOperationThreadType threadType)
        {
            Start(null, operation, executionType, threadType);
        }

        public void Start(string groupName, DtmOperation operation, DtmOperationExecutionType executionType)
        {
            Start(groupName, operation, executionType, DtmOperationThreadType.Task);
        }

        public virtual void Start(string groupName, DtmOperation operation, DtmOperationExecutionType executionType, DtmOperationThreadType threadType)
        {
            if (operation == null) throw new ArgumentNullException("operation");
            if (operation.ExecutionGroupName == null)
            {
                operation.ExecutionGroupName = groupName;
            }
            switch (executionType)
            {
                case DtmOperationExecutionType.Synchronous:
                case DtmOperationExecutionType.Blocking:
                case DtmOperationExecutionType.Manual:
                    operation.Execute();
                    break;
                case DtmOperationExecutionType.SychronizedWithHost:
                    var context = HostContext;
                    if (context == null || context == SynchronizationContext.Current)
                    {
                        operation.Execute();
                    }
                    else
                    {
                        context.Post(state => operation.Execute(), null);
                    }
                    break;
                case DtmOperationExecutionType.Sequentially:
                    Enqueue(operation.ExecutionGroupName ?? string.Empty, operation);
                    break;
                case DtmOperationExecutionType.DedicatedThread:
                    StartThread(operation);
                    break;
                default:
                    if (threadType == DtmOperationThreadType.Background || threadType == DtmOperationThreadType.BackgroundThread)
                    {
                        StartThread(operation);
                    }
                    else
                    {
                        ThreadPool.QueueUserWorkItem(state => operation.Execute());
                    }
                    break;
            }
        }

        private static void StartThread(DtmOperation operation)
        {
            var thread = new Thread(operation.Execute) { IsBackground = true, Name = operation.Name };
            thread.Start();
        }

        private void Enqueue(string groupName, DtmOperation operation)
        {
            lock (_groups)
            {
                Queue<DtmOperation> queue;
                if (_groups.TryGetValue(groupName, out queue))
                {
                    queue.Enqueue(operation);
                    return;
                }
                queue = new Queue<DtmOperation>();
                queue.Enqueue(operation);
                _groups.Add(groupName, queue);
            }
            ThreadPool.QueueUserWorkItem(state => RunGroup(groupName));
        }

        private void RunGroup(string groupName)
        {
            while (true)
            {
                DtmOperation next;
                lock (_groups)
                {
                    var queue = _groups[groupName];
                    if (queue.Count == 0)
                    {
                        _groups.Remove(groupName);
                        return;
                    }
                    next = queue.Dequeue();
                }
                next.Execute();
            }
        }
    }
}
