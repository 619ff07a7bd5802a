using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SydaRio.DtmManager.ParameterExposure;

namespace SydaRio.DtmManager.DtmUiMessages
{
  /// <summary>
  /// Request for exposing a gui specific temporary buffer for a displayed control
  /// </summary>
  [DataContract]
  public class GetControlDataRequest : RequestBase
  {
    /// <summary>
    /// Initializes a new instance of the GetControlDataRequest class.
    /// </summary>
    public GetControlDataRequest(Guid invokeId)
      : base(invokeId)
    {
      // Starts with an empty list, so lookups can be added directly.
      this.ParameterLookings = new List<ParameterLookingInfo>();
    }

    /// <summary/>
    [DataMember]
    public string PageId { get; set; }

    /// <summary/>
    [DataMember]
    public IList<ParameterLookingInfo> ParameterLookings { get; set; }

    /// <summary/>
    [DataMember]
    public DataSource DataSource { get; set; }
  }
}
