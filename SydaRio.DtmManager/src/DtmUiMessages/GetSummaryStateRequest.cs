using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SydaRio.DtmManager.ParameterExposure;

namespace SydaRio.DtmManager.DtmUiMessages
{
  /// <summary>
  /// Request for exposing DTMs summary state reflecting the state of the parameter states of the specified parameter data.
  /// </summary>
  [DataContract]
  public class GetSummaryStateRequest : RequestBase
  {
    /// <summary>
    /// Initializes a new instance of the GetSummaryStateRequest class.
    /// </summary>
    /// <param name="invokeId">The Id of this Request message.</param>
    public GetSummaryStateRequest(Guid invokeId)
      : base(invokeId)
    {
    }

    /// <summary>
    /// Gets or sets the id of the page, that contains the specified parameter data.
    /// </summary>
    [DataMember]
    public string PageId { get; set; }

    /// <summary>
    /// Gets or sets the data (of parameters) for which the summary state shall be exposed.
    /// If an Id of a parameter of an array with it Id.SubID notation is used to identify the array element and hence the value the parameter represents, 
    /// e.g. Cid1.74 to specify a value of an element of an array.
    /// </summary>
    [DataMember]
    public IList<string> ParameterIds { get; set; }
  }
}
