using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using SydaRio.DtmManager.Communication;

namespace Valnelia.MST885i.Dtm.Communication
{
    /// <summary>
    /// Hardware scan of the DTM: the HART base sends command 0 and reports the device's identity.
    /// </summary>
    public class HardwareInformation : HartHardwareInformation
    {
        public HardwareInformation(DeviceModel deviceModel)
            : base(deviceModel, DtmOperationExecutionType.Asynchronous)
        {
        }
    }
}
