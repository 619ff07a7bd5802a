/*
 * Single setter through which a DeviceModelBase instance is handed to an implementer.
 */
using SydaRio.DtmManager.FdtIntegration;

namespace SydaRio.DtmManager.ParameterExposure
{
  public interface IDeviceModelSetter
  {
    void SetDeviceModel(DeviceModelBase deviceModel);
  }
}
