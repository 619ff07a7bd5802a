using System.Runtime.Serialization;
using Fdt.Dtm;
using SydaRio.DtmManager.ParameterExposure;

namespace SydaRio.DtmManager.DtmUiMessages
{

  /// <summary> Response with the exposed summary state of the requested parameter data. 
  /// 
  /// </summary>
  [DataContract]
  public class GetSummaryStateResponse : DtmResponseMessage
  {
    /// <summary/>
    [DataMember]
    public ParameterState SummaryState { get; set; }
  }
}
