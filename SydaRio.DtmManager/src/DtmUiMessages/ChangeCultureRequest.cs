/*
 * Carries the culture name for a language change, tagged with an invoke id; the name can only be
 * set through the constructor.
 */
using System;
using System.Runtime.Serialization;
using Fdt.Dtm;

namespace SydaRio.DtmManager.DtmUiMessages
{
  /// <summary/>
  [DataContract]
  public class ChangeCultureRequest : RequestBase
  {
    /// <summary/>
    public ChangeCultureRequest(Guid invokeId, string cultureName)
      : base(invokeId)
    {
      // Stored as given; null or empty names are not rejected here.
      CultureName = cultureName;
    }

    /// <summary/>
    [DataMember]
    public string CultureName { get; private set; }
  }
}
