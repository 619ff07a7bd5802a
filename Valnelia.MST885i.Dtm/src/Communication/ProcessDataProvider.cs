using System;
using System.Collections.Generic;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.Communication.BusMapping;
using Fdt.Dtm.IO;
using SydaRio.DtmManager.Communication;

namespace Valnelia.MST885i.Dtm.Communication
{
    /// <summary>
    /// Process data of the DTM: over HART the transmitter delivers its primary variable and the
    /// loop current (the online parameters of the same ids).
    /// </summary>
    public class ProcessDataProvider : ProcessDataBase
    {
        public ProcessDataProvider(DeviceModel deviceModel)
            : base(deviceModel, DtmOperationExecutionType.Synchronous)
        {
        }

        protected override Dictionary<Guid, ProcessDataInfo> InitializeProcessDataInfo()
        {
            var processDataInfo = new ProcessDataInfo();
            processDataInfo.ProcessDataItems.Add(new IOSignalInfo("PrimaryVariable"));
            processDataInfo.ProcessDataItems.Add(new IOSignalInfo("PrimaryVariableLoopCurrent"));
            return new Dictionary<Guid, ProcessDataInfo> { { HartBasicInfo.ProtocolId, processDataInfo } };
        }
    }
}
