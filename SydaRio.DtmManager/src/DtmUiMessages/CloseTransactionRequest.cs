using System;
using System.Runtime.Serialization;

namespace SydaRio.DtmManager.DtmUiMessages
{
  /// <summary>
  /// Request to close a transaction.
  /// </summary>
  [DataContract]
  public class CloseTransactionRequest : RequestBase
  {
    /// <summary>
    /// Initializes a new instance of the CloseTransactionRequest class.
    /// </summary>
    /// <param name="invokeId">The Id of this Request message.</param>
    public CloseTransactionRequest(Guid invokeId)
      : base(invokeId)
    {
      // Apply defaults to true, so closing keeps the settings made unless the caller sets it to
      // false. False means they are reverted.
      this.Apply = true;
    }

    /// <summary>
    /// Gets or sets the id of the transaction to close.
    /// </summary>
    [DataMember]
    public string TransactionId { get; set; }

    /// <summary>
    /// Gets or sets the id of the page, which owns transaction to close.
    /// </summary>
    [DataMember]
    public string PageId { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the settings made on the DTM user interface since the opening of the transcation should be applied.
    /// If false, the settings made have to be reverted.
    /// </summary>
    [DataMember]
    public bool Apply { get; set; }
  }
}
