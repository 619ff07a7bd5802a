using System;
using System.Runtime.Serialization;

namespace SydaRio.DtmManager.DtmUiMessages
{

  /// <summary> Get dataset lock status request. </summary>
  [DataContract]
  public class GetDatasetLockStatusRequest : RequestBase
  {
    #region Constructors

    /// <summary> Initializes a new instance of the GetDatasetLockStatusRequest class. </summary>
    public GetDatasetLockStatusRequest(Guid invokeId)
      : base(invokeId)
    {
    }

    #endregion
  }
}
