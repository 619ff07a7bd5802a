/*
 * Serializable response holding, for each page id, a map from every requested parameter to its UI
 * information.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fdt.Dtm;

namespace SydaRio.DtmManager.DtmUiMessages
{
  /// <summary/>
  [DataContract]
  public class InitializeUploadResponse : DtmResponseMessage
  {
    /// <summary/>
    public InitializeUploadResponse()
    {
      // Created empty so the responder can fill in entries page by page.
      this.ParameterInfos = new Dictionary<string, Dictionary<ParameterLookingInfo, ParameterUiInfo>>();
    }

    /// <summary/>
    [DataMember]
    public Dictionary<string, Dictionary<ParameterLookingInfo, ParameterUiInfo>> ParameterInfos { get; set; }
  }
}
