using System;
using System.Collections.Generic;
using System.Threading;

using Fdt;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Frame;

namespace SydaRio.DtmManager.FdtIntegration
{
  /// <summary>
  ///   Manages proxies for other DTMs. This class is thread safe, with one exception: the BeginGetProxy calls must not be done
  ///   by more than one thread at once.
  /// </summary>
  public class DtmProxyManager : IDisposable
  {
    /// <summary>
    /// Group name under which every operation scheduled by this manager is started.
    /// </summary>
    private const string DtmProxyManagerGroup = "DtmProxyManagerGroup";

    /// <summary>
    /// Shared limit for both wait loops: GetProxy polls every 10 ms (up to 1000 polls), the
    /// BeginGetProxy waiter polls every 100 ms (about 100 polls).
    /// </summary>
    private const int WaitForGettingDtmProxyTimeout = 10000; // ms.

    private readonly DeviceModelBase _deviceModel;

    /// <summary>
    /// Holds one container per DTM id, added only after the FrameApplication has returned the
    /// proxy.
    /// </summary>
    private readonly Dictionary<Guid, DtmProxyContainer> _proxies;

    /// <summary>
    /// True while a fetch through the FrameApplication is in progress for that id. This keeps two
    /// callers from fetching the same DTM at once. A missing entry and false both mean no fetch is
    /// running.
    /// </summary>
    private readonly Dictionary<Guid, bool> _gettingProxyThroughFrame;

    private readonly object _lockObj = new object();

    private bool _disposed;

    /// <summary>
    ///   Constructor.
    /// </summary>
    /// <param name="deviceModel">Data model of the device.</param>
    public DtmProxyManager(DeviceModelBase deviceModel)
    {
      if (deviceModel == null)
      {
        throw new ArgumentNullException("deviceModel");
      }

      _deviceModel = deviceModel;
      _proxies = new Dictionary<Guid, DtmProxyContainer>();
      _gettingProxyThroughFrame = new Dictionary<Guid, bool>();
    }

    /// <summary>
    ///   Gets a DTM proxy. ONLY SYNCHRONOUSLY. Blocks the calling thread while the proxy is gotten through the FrameApplication.
    /// </summary>
    /// <param name="dtmId">Id of the DTM to get the proxy for.</param>
    /// <returns>Proxy of the desired DTM.</returns>
    public IDtmProxy GetProxy(Guid dtmId)
    {
      if (_disposed)
      {
        throw new ObjectDisposedException("The object has been disposed.");
      }

      // Either returns a cached proxy, claims the fetch for this thread, or waits for another
      // thread's fetch to finish and fill the cache.
      var waitingTime = 0;
      var mustGetProxy = false;

      do
      {
        lock (_lockObj)
        {
          if (_proxies.ContainsKey(dtmId))
          {
            var proxyInfo = _proxies[dtmId];

            // A cached proxy gets one more reference, which the caller must give back with
            // ReleaseProxy.
            proxyInfo.IncreaseReferenceCount();

            return proxyInfo.DtmProxy;
          }

          if (!_gettingProxyThroughFrame.ContainsKey(dtmId) || !_gettingProxyThroughFrame[dtmId])
          {
            // Claims the fetch under the lock, so exactly one thread goes on to ask the
            // FrameApplication.
            _gettingProxyThroughFrame[dtmId] = true;
            mustGetProxy = true;
          }
        }

        // The proxy is gotten outside of the lock, so other threads are not blocked meanwhile:
        if (mustGetProxy)
        {
          break;
        }

        // Another thread holds the fetch; sleeps briefly and looks again for its cached result.
        Thread.Sleep(10);
        waitingTime += 10;
      } while (waitingTime < WaitForGettingDtmProxyTimeout);

      // The loop ended without a cached proxy or a claimed fetch, so the other thread took longer
      // than the limit.
      if (!mustGetProxy)
      {
        throw new FdtOperationFailedException("Timeout while waiting for another thread to get DTM proxy from FrameApplication.");
      }

      var topology = _deviceModel.DtmComponent.FrameApplication.Topology;
      // This blocking call runs outside the lock, so other callers are not held up.
      IDtmProxy proxy;
      try
      {
        proxy = topology.EndGetDtm(topology.BeginGetDtm(dtmId, null, null));
      }
      catch
      {
        lock (_lockObj)
        {
          _gettingProxyThroughFrame.Remove(dtmId);
        }

        throw;
      }

      lock (_lockObj)
      {
        // Clears the flag and caches the proxy under one lock, so waiters never see an empty cache
        // with the flag cleared.
        _gettingProxyThroughFrame.Remove(dtmId);

        // The new container starts at a count of 1, which covers this caller, so no increment is
        // needed.
        var newProxyContainer = new DtmProxyContainer(proxy);

        _proxies.Add(dtmId, newProxyContainer);

        return proxy;
      }
    }

    /// <summary>
    ///   Releases a DTM proxy so it may perhaps be released.
    /// </summary>
    /// <param name="dtmId">Id of the DTM, the proxy is for.</param>
    public void ReleaseProxy(Guid dtmId)
    {
      if (_disposed)
      {
        throw new ObjectDisposedException("The object has been disposed.");
      }

      lock (_lockObj)
      {
        if (_proxies.ContainsKey(dtmId))
        {
          var proxyContainer = _proxies[dtmId];

          proxyContainer.DecreaseReferenceCount();

          // At zero the proxy is disposed and dropped, and the next request fetches a new one from
          // the FrameApplication.
          if (proxyContainer.ReferenceCount == 0)
          {
            proxyContainer.DtmProxy.Dispose();

            _proxies.Remove(dtmId);

            if (_gettingProxyThroughFrame.ContainsKey(dtmId))
            {
              _gettingProxyThroughFrame.Remove(dtmId);
            }
          }
        }
      }
    }

    /// <summary>
    ///   Begins to get a Dtm proxy.
    /// </summary>
    /// <param name="dtmId">Id of the DTM to get the proxy for.</param>
    /// <param name="callback">Callback invoked when operation is completed.</param>
    /// <returns>Async result to be used for EndGetProxy.</returns>
    /// <exception cref="ObjectDisposedException">Thrown, if the object has been disposed.</exception>
    public IAsyncResult BeginGetProxy(Guid dtmId, AsyncCallback callback)
    {
      if (_disposed)
      {
        throw new ObjectDisposedException("The object has been disposed.");
      }

      lock (_lockObj)
      {
        // Cached case: the scheduled operation only raises the count, and EndGetProxy then reads
        // the proxy from the cache.
        if (_proxies.ContainsKey(dtmId))
        {
          // There is already a proxy and there for not everything to do for this task.

          var returningProxyFromCache = new DtmOperation(
            "ReturningCachedProxy",
            context =>
              {
                IncreaseRefereceCount(dtmId);
              },
            callback,
            dtmId);

          _deviceModel.DtmComponent.DtmOperation.Start(
            DtmProxyManagerGroup,
            returningProxyFromCache,
            DtmOperationExecutionType.Blocking);

          return returningProxyFromCache;
        }

        // Another fetch is in progress, so this operation waits for it instead of starting a
        // second one.
        if (_gettingProxyThroughFrame.ContainsKey(dtmId) && _gettingProxyThroughFrame[dtmId])
        {
          var waitingForProxy = new ManualDtmOperation(
            "WaitingForDtmProxy",
            operation =>
              {
                var waitingTime = 0;

                // Polls every 100 ms until the other fetch clears its flag.
                while (IsGettingProxyThroughFrame(dtmId))
                {
                  Thread.Sleep(100);
                  waitingTime += 100;

                  if (waitingTime > WaitForGettingDtmProxyTimeout)
                  {
                    operation.SetException(
                      new FdtOperationFailedException(
                        "Timeout while waiting for another thread to get DTM proxy from FrameApplication."));
                    return;
                  }
                }

                // Raises the count only if the proxy is cached by now.
                IncreaseRefereceCount(dtmId);

                operation.SetCompleted();
              },
            callback,
            dtmId);

          _deviceModel.DtmComponent.DtmOperation.Start(
            DtmProxyManagerGroup,
            waitingForProxy,
            DtmOperationExecutionType.Blocking);

          return waitingForProxy;
        }

        // The DTM id is passed as asyncState, because EndGetProxy reads it back from AsyncState.
        var asyncResult = _deviceModel.DtmComponent.FrameApplication.Topology.BeginGetDtm(dtmId, callback, dtmId);

        _gettingProxyThroughFrame[dtmId] = true;

        return asyncResult;
      }
    }

    /// <summary>
    ///   Ends getting a DTM proxy.
    /// </summary>
    /// <param name="asyncResult">Async result to end this operation.</param>
    /// <returns>Proxy of the CDTM.</returns>
    public IDtmProxy EndGetProxy(IAsyncResult asyncResult)
    {
      // AsyncState must be the Guid set by BeginGetProxy.
      var dtmId = (Guid)asyncResult.AsyncState;

      using (var internalResult = asyncResult as DtmOperation)
      {
        if (internalResult == null)
        {
          throw new FdtOperationFailedException("The expected begin function was not started.");
        }

        // These operation names mark the cached and waiting results, as opposed to a result from
        // the FrameApplication.
        if (internalResult.Name == "ReturningCachedProxy" || internalResult.Name == "WaitingForDtmProxy")
        {
          DtmOperation.End(asyncResult);

          lock (_lockObj)
          {
            return _proxies[dtmId].DtmProxy;
          }
        }

        // The container created below starts at a count of 1 for this caller.
        IDtmProxy proxy;
        try
        {
          proxy = _deviceModel.DtmComponent.FrameApplication.Topology.EndGetDtm(asyncResult);
        }
        catch
        {
          lock (_lockObj)
          {
            _gettingProxyThroughFrame[dtmId] = false;
          }

          throw;
        }

        lock (_lockObj)
        {
          var newProxyContainer = new DtmProxyContainer(proxy);

          _proxies.Add(dtmId, newProxyContainer);
          // Sets the flag to false instead of removing it; both mean no fetch is running.
          _gettingProxyThroughFrame[dtmId] = false;
        }

        return proxy;
      }
    }

    /// <summary>
    /// Performs something with a DTM proxy in a using scope.
    /// </summary>
    /// <param name="dtmId">Id of the DTM to get the proxy for.</param>
    /// <param name="function">Function, that is executed with the proxy in a using scope.</param>
    public void DtmProxyUsingScope(Guid dtmId, Action<IDtmProxy> function)
    {
      if (_disposed)
      {
        throw new ObjectDisposedException("The object has been disposed.");
      }

      // Every GetProxy is paired with a ReleaseProxy in finally, so the count stays balanced even
      // if the function throws.
      var dtmProxy = GetProxy(dtmId);
      try
      {
        function(dtmProxy);
      }
      finally
      {
        ReleaseProxy(dtmId);
      }
    }

    private void IncreaseRefereceCount(Guid dtmId)
    {
      lock (_lockObj)
      {
        // If the proxy was released to zero in the meantime, there is nothing to count.
        if (!_proxies.ContainsKey(dtmId))
        {
          return;
        }

        _proxies[dtmId].IncreaseReferenceCount();
      }
    }

    private bool IsGettingProxyThroughFrame(Guid dtmId)
    {
      lock (_lockObj)
      {
        bool getting;
        return _gettingProxyThroughFrame.TryGetValue(dtmId, out getting) && getting;
      }
    }

    /// <summary>
    /// Releases the resources of this object.
    /// </summary>
    public void Dispose()
    {
      Dispose(disposing: true);
    }

    /// <summary>
    /// Disposes managed resources and unmanaged resources.
    /// </summary>
    /// <param name="disposing">Indicates, if the resources should be disposed.</param>
    protected virtual void Dispose(bool disposing)
    {
      // Repeated calls do nothing after the first.
      if (_disposed)
      {
        return;
      }

      if (disposing)
      {
        // Cleaning managed resources
        foreach (var proxy in _proxies.Values)
        {
          proxy.DtmProxy.Dispose();
        }

        _proxies.Clear();
      }

      _disposed = true;
    }

    /// <summary>
    /// Contains a DTM proxy and a reference counting.
    /// </summary>
    private class DtmProxyContainer
    {
      /// <summary>
      /// Contructor.
      /// </summary>
      /// <param name="dtmProxy">DTM proxy to contain.</param>
      public DtmProxyContainer(IDtmProxy dtmProxy)
      {
        if (dtmProxy == null)
        {
          throw new ArgumentNullException("dtmProxy");
        }

        DtmProxy = dtmProxy;
        // The count starts at 1 for the caller that fetched the proxy.
        ReferenceCount = 1;
      }

      /// <summary>
      /// The contained DTM proxy.
      /// </summary>
      public IDtmProxy DtmProxy { get; private set; }

      /// <summary>
      /// Reference count.
      /// </summary>
      public int ReferenceCount { get; private set; }

      /// <summary>
      /// Increases the reference count by one.
      /// </summary>
      public void IncreaseReferenceCount()
      {
        ++ReferenceCount;
      }

      /// <summary>
      /// Decreases the reference count by one.
      /// </summary>
      public void DecreaseReferenceCount()
      {
        // Never goes below zero, so an extra release does not drive the count negative.
        if (ReferenceCount == 0)
        {
          return;
        }

        --ReferenceCount;
      }
    }
  }
}
