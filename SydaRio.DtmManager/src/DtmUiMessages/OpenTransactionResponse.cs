using System.Runtime.Serialization;
using Fdt.Dtm;

namespace SydaRio.DtmManager.DtmUiMessages
{
  /// <summary>
  /// Response to a OpenTransactionRequest.
  /// </summary>
  [DataContract]
  public class OpenTransactionResponse : DtmResponseMessage
  {
    /// <summary>
    /// Gets or sets the Id, that identifies a transaction.
    /// </summary>
    [DataMember]
    public string TransactionId { get; set; }
  }
}
