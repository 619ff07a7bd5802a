using System;
using System.Runtime.Serialization;

namespace SydaRio.DtmManager.DtmUiMessages
{

  /// <summary>
  /// Request for exposing DTMs current state of parameters.
  /// </summary>
  [DataContract]
  public class InformUiInitializedRequest : RequestBase
  {
    /// <summary>
    /// Initializes a new instance of the InformUiInitializedRequest class.
    /// </summary>
    public InformUiInitializedRequest(Guid invokeId)
      : base(invokeId)
    {
    }
  }
}
