using System;
using System.Runtime.Serialization;

namespace SydaRio.DtmManager.DtmUiMessages
{

  /// <summary>
  /// A Dtm checks if it has initialized its dataset since connection.
  /// </summary>
  [DataContract]
  public class CheckDatasetInitializationRequest : RequestBase
  {
    /// <summary> Initializes a new instance of the CheckDatasetInitializationRequest class. </summary>
    public CheckDatasetInitializationRequest(Guid invokeId)
      : base(invokeId)
    {
    }
  }
}
