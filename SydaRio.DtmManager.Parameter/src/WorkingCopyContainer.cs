/*
 * Wraps a data model working copy as a container, so code that reads or writes through GetAccess
 * works on the copy instead of the source model. The constructor connects a policy mediator to the
 * source model's events with the given policy. CreateWorkingCopy nests containers: the child's
 * source is this copy wrapped in DataModelEvents, so copies can stack layer on layer.
 */
using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Events;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.WorkingCopy;
using SydaRio.DtmManager.Parameter.Parameter.DataModel.Extensions.WorkingCopy;

namespace SydaRio.DtmManager.Parameter
{
    internal class WorkingCopyContainer : DataModelContainerBase
    {
        private readonly DataModelWorkingCopy _workingCopy;

        public WorkingCopyContainer(IDataModelEvents dataModel, WorkingCopyPolicy policy)
        {
            // The events argument must also implement IDataModel, or this cast throws
            // InvalidCastException.
            _workingCopy = new DataModelWorkingCopy((IDataModel)dataModel);
            var policyMediator = new WorkingCopyPolicyMediator(_workingCopy, dataModel.Events);
            policyMediator.Initialize(policy);
        }

        public override IDataModel GetAccess()
        {
            return _workingCopy;
        }

        /// <summary>
        /// Get the datamodel working copy object.
        /// </summary>
        /// <returns>The datamodel working copy</returns>
        public IDataModelWorkingCopy GetDataModelWorkingCopy()
        {
            return _workingCopy;
        }

        /// <summary>
        /// Create a child container working copy
        /// </summary>
        /// <param name="policy">Working copy policy</param>
        public WorkingCopyContainer CreateWorkingCopy(WorkingCopyPolicy policy)
        {
            return new WorkingCopyContainer(new DataModelEvents(_workingCopy), policy);
        }

        /// <summary>
        /// Handlers attach to this container's own copy, not to the copy or model underneath it.
        /// </summary>
        internal void RegisterWorkingStateChangedEvent(WorkingCopyStateChangedEventHandler eventHandler)
        {
            _workingCopy.RegisterWorkingStateChangedEvent(eventHandler);
        }

        internal void UnregisterWorkingStateChangedEvent(WorkingCopyStateChangedEventHandler eventHandler)
        {
            _workingCopy.UnregisterWorkingStateChangedEvent(eventHandler);
        }
    }
}
