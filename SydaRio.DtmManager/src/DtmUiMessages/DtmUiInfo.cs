using System.Runtime.Serialization;

namespace SydaRio.DtmManager.DtmUiMessages
{
  /// <summary/>
  [DataContract]
  public class DtmUiInfo
  {
    /// <summary/>
    [DataMember]
    public string DataSetState { get; set; }

    /// <summary/>
    [DataMember]
    public string DtmName { get; set; }

    /// <summary/>
    [DataMember]
    public bool? IsCommunicating { get; set; }

    /// <summary/>
    [DataMember]
    public bool? IsPrivateDialogEnabled { get; set; }

    /// <summary/>
    [DataMember]
    public string ModifiedInDevice { get; set; }

    /// <summary/>
    [DataMember]
    public string State { get; set; }

    /// <summary/>
    [DataMember]
    public string UserLevel { get; set; }
  }
}
