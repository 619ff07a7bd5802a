using System.Runtime.Serialization;

namespace SydaRio.DtmManager.Communication.BusMapping.Logging;

/// <summary>
/// Configuration of the BusMapping logging
/// </summary>
[DataContract]
public class BusMappingLogConfiguration : IExtensibleDataObject
{
    /// <summary>
    /// Gets or sets the logging level.
    /// </summary>
    [DataMember(IsRequired = true)]
    public LogLevel LoggingLevel
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the maximum log file count in a folder.
    /// </summary>
    [DataMember(IsRequired = false, Order = 1)]
    public int MaximumFileQuantity { get; set; }

    /// <summary>
    /// Gets or sets the maximum log file size in byte.
    /// </summary>
    [DataMember(IsRequired = false, Order = 1)]
    public long MaximumFileSize { get; set; }

    /// <summary>
    /// Holds members this version does not know, so they are written back unchanged.
    /// </summary>
    public ExtensionDataObject ExtensionData
    {
        get;
        set;
    }
}
