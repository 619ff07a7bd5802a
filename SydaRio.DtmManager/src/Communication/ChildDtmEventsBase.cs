/*
 * Adapts IChildDtmEvents to protected abstract methods: each explicit interface implementation
 * forwards its arguments unchanged to the abstract method of the same name, so subclasses handle
 * child DTM notifications without exposing the handlers publicly.
 */
using System;
using Fdt;
using Fdt.Dtm;

namespace SydaRio.DtmManager.Communication
{
    /// <summary>
    /// The interface members are implemented explicitly, so outside code reaches them only through
    /// an IChildDtmEvents reference, and each call ends in a protected abstract handler.
    /// </summary>
    public abstract class ChildDtmEventsBase : IChildDtmEvents
    {
        void IChildDtmEvents.AddressInfoChanged(Guid childDtmSystemTag, Guid protocolId)
        {
            AddressInfoChanged(childDtmSystemTag, protocolId);
        }

        /// <summary>
        /// Forwarding adds no checks, so a null list or any Guid reaches the subclass exactly as
        /// given.
        /// </summary>
        void IChildDtmEvents.NetworkDataInfoChanged(Guid childDtmSystemTag, Guid protocolId, FdtList<IdReference> changedNetworkDataItems)
        {
            NetworkDataInfoChanged(childDtmSystemTag, protocolId, changedNetworkDataItems);
        }

        void IChildDtmEvents.ProcessDataInfoChanged(Guid childDtmSystemTag, Guid protocolId, FdtList<IdReference> changedIOSignalInfos)
        {
            ProcessDataInfoChanged(childDtmSystemTag, protocolId, changedIOSignalInfos);
        }

        void IChildDtmEvents.InstanceDataInfoChanged(Guid childDtmSystemTag, FdtList<IdReference> changedAccessibleData)
        {
            InstanceDataInfoChanged(childDtmSystemTag, changedAccessibleData);
        }

        void IChildDtmEvents.InstanceDataValueChanged(Guid childDtmSystemTag, FdtList<IdReference> changedAccessibleData)
        {
            InstanceDataValueChanged(childDtmSystemTag, changedAccessibleData);
        }

        void IChildDtmEvents.DeviceDataInfoChanged(Guid childDtmSystemTag, FdtList<IdReference> changedAccessibleData)
        {
            DeviceDataInfoChanged(childDtmSystemTag, changedAccessibleData);
        }

        void IChildDtmEvents.GeneralChildDataChanged(Guid childDtmSystemTag)
        {
            GeneralChildDataChanged(childDtmSystemTag);
        }


        /// <summary>
        /// The protocol-scoped handlers take a protocolId in addition to the child's system tag;
        /// the others take only the tag and, where present, the changed items.
        /// </summary>
        protected abstract void AddressInfoChanged(Guid childDtmSystemTag, Guid protocolId);

        protected abstract void NetworkDataInfoChanged(Guid childDtmSystemTag, Guid protocolId, FdtList<IdReference> changedNetworkDataItems);

        protected abstract void ProcessDataInfoChanged(Guid childDtmSystemTag, Guid protocolId, FdtList<IdReference> changedIOSignalInfos);

        protected abstract void InstanceDataInfoChanged(Guid childDtmSystemTag, FdtList<IdReference> changedAccessibleData);

        protected abstract void InstanceDataValueChanged(Guid childDtmSystemTag, FdtList<IdReference> changedAccessibleData);

        protected abstract void DeviceDataInfoChanged(Guid childDtmSystemTag, FdtList<IdReference> changedAccessibleData);

        /// <summary>
        /// Receives only the child's system tag, with no list of changed items.
        /// </summary>
        protected abstract void GeneralChildDataChanged(Guid childDtmSystemTag);

    }
}
