/*
 * Internal contract that supplies a sequence of communication channel configurations.
 */
using System.Collections.Generic;
using Fdt.Dtm.CommonComponent.Contract.Topology;

namespace SydaRio.DtmManager.Communication
{
    interface ICommunicationChannelConfiguration
    {
        IEnumerable<CommunicationChannelConfiguration> GetChannelConfigurations();
    }
}
