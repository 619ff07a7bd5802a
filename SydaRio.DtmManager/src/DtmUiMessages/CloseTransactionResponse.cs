using System.Runtime.Serialization;
using Fdt.Dtm;

namespace SydaRio.DtmManager.DtmUiMessages
{
  /// <summary>
  /// Response to a CloseTransactionRequest.
  /// </summary>
  [DataContract]
  public class CloseTransactionResponse : DtmResponseMessage
  {
  }
}
