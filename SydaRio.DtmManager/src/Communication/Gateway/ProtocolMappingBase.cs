/*
 * Factory for protocol mapping jobs; the gateway channel creates one per transaction and per
 * parent abort.
 */
using SydaRio.DtmManager.FdtIntegration;

namespace SydaRio.DtmManager.Communication.Gateway;

public abstract class ProtocolMappingBase
{
    public abstract ProtocolMappingJobBase CreateProtocolMappingJob(string channelId, DeviceModelBase deviceModel);
}
