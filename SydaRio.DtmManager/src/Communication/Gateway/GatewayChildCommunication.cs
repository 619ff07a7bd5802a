/*
 * Child-side gateway communication that forwards parent connection queries and parent aborts to
 * every gateway channel communication it finds; channels of other types are skipped.
 */
using System;
using Fdt.Communication;
using SydaRio.DtmManager.FdtIntegration;

namespace SydaRio.DtmManager.Communication.Gateway;

public abstract class GatewayChildCommunication : ChildCommunicationBase
{
    private readonly DeviceModelBase _deviceModel;

    /// <summary>
    /// deviceModel is dereferenced in the base call, so a null model throws NullReferenceException
    /// before the body runs.
    /// </summary>
    protected GatewayChildCommunication(DeviceModelBase deviceModel)
        : base(deviceModel.DtmComponent.DtmOperation)
    {
        _deviceModel = deviceModel;
    }

    protected DeviceModelBase DeviceModel
    {
        get
        {
            return _deviceModel;
        }
    }

    /// <summary>
    /// Returns true as soon as any gateway channel reports the parent reference in use; false when
    /// none does or there is no gateway channel.
    /// </summary>
    protected internal bool AssociatedWithAnyChildConnection(Guid parentCommunicationReference)
    {
        foreach (var communication in FindAllChannelCommunications())
        {
            var gatewayComm = communication as GatewayChannelCommunication;
            if (gatewayComm != null && gatewayComm.AssociatedWithAnyChildConnection(parentCommunicationReference))
            {
                return true;
            }
        }

        return false;
    }

    protected internal void ParentConnectionAbort(AbortMessage parentAbortMessage)
    {
        foreach (var communication in FindAllChannelCommunications())
        {
            var gatewayComm = communication as GatewayChannelCommunication;
            if (gatewayComm != null)
            {
                gatewayComm.ParentConnectionAbort(parentAbortMessage);
            }
        }
    }
}
