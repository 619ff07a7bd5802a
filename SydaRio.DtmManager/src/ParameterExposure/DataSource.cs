/*
 * Data contract enum; EnumMember values fix the serialized names as FromDataSet and FromDevice.
 */
using System.Runtime.Serialization;

namespace SydaRio.DtmManager.ParameterExposure
{
  [DataContract]
  public enum DataSource
  {
    [EnumMember(Value = "FromDataSet")] FromDataSet,
    [EnumMember(Value = "FromDevice")] FromDevice
  }
}
