using System;
using System.Runtime.Serialization;

namespace SydaRio.DtmManager.DtmUiMessages
{
  /// <summary> Apply changes request. </summary>
  [DataContract]
  public class ApplyChangesRequest : RequestBase
  {
    #region Constructors

    /// <summary> Initializes a new instance of the ApplyChangesRequest class. </summary>
    public ApplyChangesRequest(Guid invokeId)
      : base(invokeId)
    {
      // Apply defaults to true, so a request applies changes unless the caller sets it to false.
      this.Apply = true;
    }

    #endregion

    #region Public Data Types and Public Fields

    /// <summary> Gets or sets the page id. </summary>
    [DataMember]
    public string PageId { get; set; }

    /// <summary> Gets or sets a value indicating whether or not to apply. </summary>
    [DataMember]
    public bool Apply { get; set; }

    #endregion
  }
}
