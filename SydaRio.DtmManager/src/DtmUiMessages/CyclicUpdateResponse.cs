using System.Runtime.Serialization;
using Fdt.Dtm;

namespace SydaRio.DtmManager.DtmUiMessages
{
  /// <summary/>
  [DataContract]
  public class CyclicUpdateResponse : DtmResponseMessage
  {
  }
}
