using System;
using System.Runtime.Serialization;
using SydaRio.DtmManager.Gui;

namespace SydaRio.DtmManager.DtmUiMessages
{
  /// <summary>
  /// This message is required to initialize a DTM.
  /// </summary>
  [DataContract]
  public class InitializeDtmUiRequest : RequestBase
  {
    /// <summary/>
    public InitializeDtmUiRequest(Guid invokeId)
      : base(invokeId)
    {
    }

    /// <summary>
    /// Gets the Operation Mode in which the DtmUi-application is running. This value indicates also if this is a new instance.
    /// </summary>
    /// <value>Operation mode.</value>
    [DataMember]
    public OperationMode OperationMode { get; set; }

    /// <summary>
    /// Gets the Culture in which the DtmUi-application should be started. Ex. "en-US" is US English, "de-DE" is German/ Germany,
    /// "zh-CN" Chinese, "ja-JP" Japanese, "ko-KR" Korean, "de-CH" German (Swiss).
    /// This name should match the Locale settings of the Window operating system.
    /// </summary>
    /// <value>Culture name.</value>
    [DataMember]
    public string CultureName { get; set; }
  }
}
