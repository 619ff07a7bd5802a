using System.Collections.Generic;
using System.Runtime.Serialization;
using Fdt.Dtm;

namespace SydaRio.DtmManager.DtmUiMessages
{
  /// <summary/>
  [DataContract]
  public class GetControlDataResponse : DtmResponseMessage
  {
    /// <summary/>
    [DataMember]
    public Dictionary<ParameterLookingInfo, ParameterUiInfo> ParameterInfos { get; set; }
  }
}
