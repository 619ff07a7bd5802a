using System;
using System.Runtime.Serialization;

namespace SydaRio.DtmManager.DtmUiMessages
{
  /// <summary>
  /// Request to perform several operations with temporary data.
  /// </summary>
  [DataContract]
  public class OpenTransactionRequest : RequestBase
  {
    /// <summary>
    /// Initializes a new instance of the OpenTransactionRequest class.
    /// </summary>
    /// <param name="invokeId">The Id of this Request message.</param>
    /// <param name="pageId">The Id of the page, which owns parameters, that take part of this transaction.</param>
    /// <param name="transactionId">The Id, that identifies this transaction.</param>
    public OpenTransactionRequest(Guid invokeId, string pageId, string transactionId)
      : base(invokeId)
    {
      // Page id and transaction id must both be non-null and non-empty; null throws
      // ArgumentNullException, and an empty string throws ArgumentException.
      if (pageId == null)
      {
        throw new ArgumentNullException("pageId");
      }

      if (pageId == string.Empty)
      {
        throw new ArgumentException("The argument 'pageId' can't be empty.", "pageId");
      }

      if (transactionId == null)
      {
        throw new ArgumentNullException("transactionId");
      }

      if (transactionId == string.Empty)
      {
        throw new ArgumentException("The argument 'transactionId' can't be empty.", "transactionId");
      }

      this.PageId = pageId;
      this.TransactionId = transactionId;
    }

    /// <summary>
    /// Gets or sets the Id of the page, which owns parameters, that take part of this transaction.
    /// </summary>
    [DataMember]
    public string PageId { get; set; }

    /// <summary>
    /// Gets or sets the Id, that identifies this transaction.
    /// </summary>
    [DataMember]
    public string TransactionId { get; set; }
  }
}
