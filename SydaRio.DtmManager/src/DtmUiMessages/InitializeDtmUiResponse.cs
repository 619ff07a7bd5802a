using System.Runtime.Serialization;
using Fdt.Dtm;

namespace SydaRio.DtmManager.DtmUiMessages
{
  /// <summary/>
  [DataContract]
  public class InitializeDtmUiResponse : DtmResponseMessage
  {
    /// <summary/>
    [DataMember]
    public string DeviceName { get; set; }

    /// <summary/>
    [DataMember]
    public string DtmSpecificLine1 { get; set; }

    /// <summary/>
    [DataMember]
    public string DtmSpecificLine2 { get; set; }
  }
}
