using System;
using System.Runtime.Serialization;

namespace SydaRio.DtmManager.DtmUiMessages
{
  /// <summary/>
  [DataContract]
  public class CyclicUpdateRequest : RequestBase
  {
    /// <summary/>
    public CyclicUpdateRequest(Guid invokeId)
      : base(invokeId)
    {
    }

    /// <summary/>
    [DataMember]
    public Guid Id { get; set; }

    /// <summary>
    /// Gets or sets the parameter Ids.
    /// </summary>
    [DataMember]
    public string[] ParameterIds { get; set; }

    /// <summary>
    /// Gets or sets the interval.
    /// </summary>
    [DataMember]
    public int Interval { get; set; }
  }
}
