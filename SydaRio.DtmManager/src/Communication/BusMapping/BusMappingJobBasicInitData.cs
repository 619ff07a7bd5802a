using System.Collections.ObjectModel;
using System.Globalization;
using SydaRio.DtmManager.Communication.BusMapping.Logging;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter;

namespace SydaRio.DtmManager.Communication.BusMapping;

/// <summary>
/// Basic initiation data.
/// </summary>
public class BusMappingJobBasicInitData
{
    /// <summary>
    /// Initializes a new instance of the <see cref="BusMappingJobBasicInitData"/> class.
    /// </summary>
    /// <param name="parameterReadRequests">All parameters to read through bus mapping.</param>
    /// <param name="parameterWriteRequests">All parameters to write through bus mapping.</param>
    /// <param name="parameterModelWorkingCopy">The <see cref="IParameterModel"/> working copy.</param>
    /// <param name="busMappingLogger">The object which encapsulates logging mechanism for bus mapping jobs.</param>
    /// <param name="resourceProvider">The resource provider.</param>
    /// <param name="cultureInfo">The culture information.</param>
    public BusMappingJobBasicInitData(ReadOnlyCollection<ParameterReadRequest> parameterReadRequests, ReadOnlyCollection<ParameterWriteRequest> parameterWriteRequests, IWorkingCopy parameterModelWorkingCopy, IBusMappingLogger busMappingLogger, IResourceProvider resourceProvider, CultureInfo cultureInfo)
    {
        // Null is stored as given, and the job constructor rejects null request lists, a null
        // working copy or a null logger.
        ParameterReadRequests = parameterReadRequests;
        ParameterWriteRequests = parameterWriteRequests;
        ParameterModelWorkingCopy = parameterModelWorkingCopy;
        ResourceProvider = resourceProvider;
        BusMappingLogger = busMappingLogger;
        CultureInfo = cultureInfo;
    }

    /// <summary>
    /// Gets or sets the parameters.
    /// </summary>
    /// <value>The parameters.</value>
    public ReadOnlyCollection<ParameterReadRequest> ParameterReadRequests { get; set; }

    /// <summary>
    /// Gets or sets the parameters.
    /// </summary>
    /// <value>The parameters.</value>
    public ReadOnlyCollection<ParameterWriteRequest> ParameterWriteRequests { get; set; }

    /// <summary>
    /// Gets or sets the <see cref="IParameterModel"/> working copy.
    /// </summary>
    public IWorkingCopy ParameterModelWorkingCopy { get; set; }

    /// <summary>
    /// Gets or sets the resource provider.
    /// </summary>
    /// <value>The resource provider.</value>
    public IResourceProvider ResourceProvider { get; set; }

    /// <summary>
    /// Gets or sets the object which encapsulates logging mechanism for BusMapping jobs.
    /// </summary>
    public IBusMappingLogger BusMappingLogger { get; set; }

    /// <summary>
    /// Gets or sets the <see cref="CultureInfo"/>.
    /// </summary>
    public CultureInfo CultureInfo { get; set; }
}
