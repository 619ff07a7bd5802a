/*
 * Base classes for rule-processor operations: each captures its kind and the creating thread,
 * tracks through IsRun whether Run has completed, and compares by value so that a pending
 * operation can be recognised when an equal one is started again. Subclasses call RequireCompleted
 * in property setters either to lock inputs once run or to lock outputs until run, and they set
 * IsRun themselves in Run. OperationWithPathBase adds a target path that takes part in equality
 * and can only be changed before the operation runs.
 */
#region Using clause

using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Common;
using System;
using System.Text;
using System.Threading;

#endregion Using clause

namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Common
{
    internal abstract class OperationBase : IOperation
    {
        protected OperationBase(OperationType operationType)
        {
            OperationType = operationType;
            // Recorded once at construction, so equality tells apart otherwise identical
            // operations that were created on different threads.
            ManagedThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        public int ManagedThreadId { get; private set; }
        public OperationType OperationType { get; private set; }
        public bool IsRun { get; protected set; }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // The runtime types must match exactly, not just be assignable: two different
            // subclasses with the same OperationType never compare equal.
            if (GetType() != obj.GetType())
            {
                return false;
            }

            var operation = obj as OperationBase;
            if (operation == null)
            {
                return false;
            }

            if (OperationType != operation.OperationType)
            {
                return false;
            }

            if (IsRun != operation.IsRun)
            {
                return false;
            }

            return ManagedThreadId == operation.ManagedThreadId;
        }

        public override int GetHashCode()
        {
            return (base.GetHashCode() ^ OperationType.GetHashCode() ^ IsRun.GetHashCode() ^ ManagedThreadId);
        }

        /// <summary>
        /// Throws unless IsRun equals completed. Pass false to allow a change only before Run
        /// (inputs) and true to allow it only after Run (results); e.g. RequireCompleted("Path",
        /// false) on a run operation throws "Cannot modify Path after the operation has run."
        /// </summary>
        protected void RequireCompleted(string propertyName, bool completed)
        {
            if (IsRun != completed)
            {
                var message = new StringBuilder();
                message.Append("Cannot modify ").Append(propertyName);
                message.Append(completed ? " before" : " after").Append(" the operation has run.");
                throw new InvalidOperationException(message.ToString());
            }
        }

        public abstract void Run(IDataModel dataModel);
    }
}

// ReSharper disable once CheckNamespace
namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor.Common
{
    internal abstract class OperationWithPathBase : OperationBase, IOperationWithPath
    {
        private ElementPath _path;

        protected OperationWithPathBase(OperationType operationType, ElementPath path, bool requiresValidPath)
            : base(operationType)
        {
            _path = path;
            RequiresValidPath = requiresValidPath;
        }

        public ElementPath Path
        {
            get { return _path; }
            set
            {
                RequireCompleted("Path", false);
                _path = value;
            }
        }

        public bool RequiresValidPath { get; private set; }

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }

            var operation = obj as OperationWithPathBase;
            if (operation == null)
            {
                return false;
            }

            // Two null paths count as equal, and a null path never equals a non-null one.
            if (Path == null)
            {
                return (operation.Path == null);
            }
            return Path.Equals(operation.Path);
        }

        public override int GetHashCode()
        {
            return (base.GetHashCode() ^ Path.GetHashCode());
        }
    }
}
