using System;
using SydaRio.DtmManager.Communication.BusMapping.Logging;

namespace SydaRio.DtmManager.Communication.BusMapping;

/// <summary>
/// Base class for the model class of bus mapping.
/// </summary>
public abstract class BusMappingModelBase : IDisposable
{
    /// <summary>
    /// Set only when disposing explicitly, so a call with disposing false leaves the object able to
    /// dispose later.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Sets up the bus mapping.
    /// </summary>
    public abstract void SetupBusMapping();

    /// <summary>
    /// Creates the bus mapping job.
    /// </summary>
    /// <param name="basicInitData">The basic init data.</param>
    /// <returns>The <see cref="BusMappingJobBase"/> object.</returns>
    public abstract BusMappingJobBase CreateBusMappingJob(BusMappingJobBasicInitData basicInitData);

    /// <summary>
    /// Gets or sets the object which encapsulates logging mechanism for bus mapping jobs.
    /// </summary>
    protected BusMappingLogger BusMappingLogger { get; set; }

    /// <summary>
    /// Creates the bus mapping logger.
    /// </summary>
    /// <param name="dtmRootPath">The DTM root path.</param>
    /// <param name="dtmSystemTag">The DTM system tag.</param>
    /// <returns>An instance of type <see cref="IBusMappingLogger"/>.</returns>
    public virtual IBusMappingLogger CreateBusMappingLogger(string dtmRootPath, Guid dtmSystemTag)
    {
        // The logger is created once and reused on later calls, and the arguments of those later
        // calls are ignored.
        return BusMappingLogger ?? (BusMappingLogger = new BusMappingLogger(dtmRootPath, dtmSystemTag));
    }

    /// <summary>
    /// Disposes the cached logger only when disposing is true. Repeated calls after that do
    /// nothing.
    /// </summary>
    protected void Dispose(bool disposing)
    {
        if (_disposed)
        {
            return;
        }

        if (disposing)
        {
            if (BusMappingLogger != null)
            {
                BusMappingLogger.Dispose();
            }
            _disposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
    }
}
