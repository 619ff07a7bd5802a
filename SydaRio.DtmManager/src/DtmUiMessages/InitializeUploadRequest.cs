/*
 * Serializable request that maps each page id to the list of parameters to look up on that page.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SydaRio.DtmManager.DtmUiMessages
{

  /// <summary/>
  [DataContract]
  public class InitializeUploadRequest : RequestBase
  {
    /// <summary/>
    public InitializeUploadRequest(Guid invokeId)
      : base(invokeId)
    {
      // Starts empty so callers can add page entries without a null check.
      this.PageParametersMappings = new Dictionary<string, IList<ParameterLookingInfo>>();
    }

    /// <summary/>
    [DataMember]
    public IDictionary<string, IList<ParameterLookingInfo>> PageParametersMappings { get; set; }
  }
}
