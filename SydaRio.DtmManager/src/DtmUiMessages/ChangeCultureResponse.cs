/*
 * Answers a culture change with the culture name, which can only be set when the response is
 * constructed.
 */
using System.Runtime.Serialization;
using Fdt.Dtm;

namespace SydaRio.DtmManager.DtmUiMessages
{
  /// <summary/>
  [DataContract]
  public class ChangeCultureResponse : DtmResponseMessage
  {
    /// <summary/>
    public ChangeCultureResponse(string cultureName)
    {
      CultureName = cultureName;
    }

    /// <summary/>
    [DataMember]
    public string CultureName { get; private set; }
  }
}
