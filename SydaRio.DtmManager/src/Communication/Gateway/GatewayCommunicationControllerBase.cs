/*
 * Communication provider for a gateway device that links parent connection events to the child
 * side. Parent aborts are forwarded to the gateway child communication. The user is told of an
 * abort unless the child side still uses every related dummy parent reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fdt.Communication;
using Fdt.Dtm.CommonComponent.Contract.Topology;
using SydaRio.DtmManager.FdtIntegration;

namespace SydaRio.DtmManager.Communication.Gateway;

public abstract class GatewayCommunicationControllerBase : CommunicationProviderBase, ICommunicationChannelConfiguration
{
    protected GatewayCommunicationControllerBase(DeviceModelBase deviceModel)
        : base(deviceModel)
    {
    }

    public abstract IEnumerable<CommunicationChannelConfiguration> GetChannelConfigurations();

    protected override void ConnectAbortCallback(AbortMessage abortmessage)
    {
        // Base handling runs first; the abort then reaches the child channels only if the child
        // communication is a gateway one.
        base.ConnectAbortCallback(abortmessage);

        var childGatewayComm = DeviceModel.ChildCommunicationChannel.Communication as GatewayChildCommunication;
        if (childGatewayComm != null)
        {
            childGatewayComm.ParentConnectionAbort(abortmessage);
        }
    }

    protected override bool NeedInformUserConnectionAborted(Guid communicationReference)
    {
        var childGatewayComm = DeviceModel.ChildCommunicationChannel.Communication as GatewayChildCommunication;
        if (childGatewayComm == null)
        {
            return true;
        }

        var dummyParentCommReferences = GetDummyCommunicationReferences(communicationReference);
        if (!dummyParentCommReferences.Any())
        {
            return true;
        }

        // Returns false only when every dummy parent reference is still associated with a child
        // connection; a single unassociated reference is enough to inform the user.
        foreach (var parentCommReference in dummyParentCommReferences)
        {
            if (!childGatewayComm.AssociatedWithAnyChildConnection(parentCommReference))
            {
                return true;
            }
        }

        return false;
    }
}
