using System;
using System.Collections.Generic;
using System.Linq;

using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using SydaRio.DtmManager.DtmUiMessages;
using SydaRio.DtmManager.FdtIntegration;
using SydaRio.DtmManager.Parameter;
using SydaRio.DtmManager.Parameter.Parameter.DataModel.Extensions.WorkingCopy;
using SydaRio.DtmManager.Parameter.ParameterAccess;
using SydaRio.DtmManager.Parameter.Types;

namespace SydaRio.DtmManager.ParameterExposure
  {
  //--------------------------------------------------------
  // Public classes of library

  /// <summary>
  /// Base class for ParameterExposure UI communication, where
  /// all communication is done with the aid of working copies.
  /// </summary>
  public abstract class UiMessageHandlerWithWorkingCopy : UiMessageHandlerBase
    {
    //--------------------------------------------------------------------------
    // Constructors

    /// <param name="deviceModel">Device model instance.</param>
    /// <param name="operationExecutionType">Controls where to execute incoming messages.</param>
    protected UiMessageHandlerWithWorkingCopy(
      DeviceModelBase               deviceModel,
      DtmOperationExecutionType     operationExecutionType)
    : base(deviceModel, operationExecutionType)
      {
      }

    //--------------------------------------------------------------------------
    // Protected methods

    /// <summary>
    /// Registrates the event when a working copy has changed .
    /// </summary>
    /// <param name="workingCopyName">Working copy for which to register the event for.</param>
    /// <param name="eventHandler">The event delegate.</param>
    protected void RegisterWorkingCopyChangedEvent(
      String                        workingCopyName,
      WorkingCopyStateChangedEventHandler
      eventHandler)
      {
      if (eventHandler == null)
        {
        throw new ArgumentNullException("eventHandler");
        }
      lock (_workingCopiesLock)
        {
        // The store is created on first use, so handlers can be registered on the default copy
        // before anything else has been added.
        if (_workingCopies == null)
          {
          _workingCopies = GetWorkingCopiesStore();
          }
        // Unlike unregistering, registering for an unknown name is an error.
        if (!_workingCopies.ContainsKey(workingCopyName))
          {
          throw new ArgumentException("Can't find specific working copy.", "workingCopyName");
          }
        _workingCopies[workingCopyName].RegisterWorkingStateChangedEvent(eventHandler);
        }
      }

    /// <summary>
    /// Unregisters the working copy changed event.
    /// </summary>
    /// <param name="eventHandler">The event handler.</param>
    protected void UnregisterWorkingCopyChangedEvent(
      WorkingCopyStateChangedEventHandler
      eventHandler)
      {
      if (eventHandler == null)
        {
        return;
        }
      foreach (IWorkingCopy workingCopy in GetAllWorkingCopies())
        {
        workingCopy.UnregisterWorkingStateChangedEvent(eventHandler);
        }
      }

    /// <summary>
    /// Unregisters the working copy changed event.
    /// </summary>
    /// <param name="workingCopyName">Working copy for which to unregister the event for.</param>
    /// <param name="eventHandler">The event handler.</param>
    protected void UnregisterWorkingCopyChangedEvent(
      String                        workingCopyName,
      WorkingCopyStateChangedEventHandler
      eventHandler)
      {
      if (eventHandler == null)
        {
        return;
        }
      lock (_workingCopiesLock)
        {
        // Unregistering never creates the store, and an unknown name is silently ignored.
        if (_workingCopies == null || !_workingCopies.ContainsKey(workingCopyName))
          {
          return;
          }
        _workingCopies[workingCopyName].UnregisterWorkingStateChangedEvent(eventHandler);
        }
      }

    /// <summary>
    /// Gets all working copies.
    /// </summary>
    protected IEnumerable<IWorkingCopy> GetAllWorkingCopies()
      {
      lock (_workingCopiesLock)
        {
        if (_workingCopies == null)
          {
          _workingCopies = GetWorkingCopiesStore();
          }
        // This is the dictionary's live value collection. It is enumerated after the lock is
        // released.
        return _workingCopies.Values;
        }
      }

    /// <summary>
    /// Gets a working copy by name.
    /// </summary>
    /// <param name="workingCopyName">Name of the working copy to find.</param>
    protected virtual IWorkingCopy GetWorkingCopy(
      String                        workingCopyName)
      {
      if (workingCopyName == null)
        {
        throw new ArgumentNullException("workingCopyName");
        }
      lock (_openTrasnactionsLock)
        {
        // Open transactions are keyed by transaction id, so a name that matches an open
        // transaction id returns that transaction's copy before the main store is consulted.
        if (_openTransactions != null && _openTransactions.ContainsKey(workingCopyName))
          {
          return _openTransactions[workingCopyName].WorkingCopy;
          }
        }
      // Without a match, this falls back to the named main copy, then to the default. It may still
      // return null.
      return GetMainWorkingCopy(workingCopyName);
      }

    /// <summary>
    /// Creates a new working copy from an existing one.
    /// </summary>
    /// <param name="workingCopy">An instance of a working copy.</param>
    protected IWorkingCopy CreateWorkingCopyFrom(
      IWorkingCopy                  workingCopy)
      {
      if (workingCopy == null)
        {
        throw new ArgumentNullException("workingCopy");
        }
      var workingCopyCreator = workingCopy as IWorkingCopyCreator;
      if (workingCopyCreator != null)
        {
        return workingCopyCreator.CreateWorkingCopy();
        }
      var parameterGroupWorkingCopyCreator = workingCopy as IParameterGroupWorkingCopyCreator;
      if (parameterGroupWorkingCopyCreator != null)
        {
        return parameterGroupWorkingCopyCreator.CreateGroupWorkingCopy();
        }
      throw new ArgumentException("Can't create working copy from the specific working copy.", "workingCopy");
      }

    /// <summary>
    /// Gets the working copy and whether it is a open transation working copy.
    /// </summary>
    /// <param name="workingCopyName">Name or identifier of working copy.</param>
    /// <param name="isOpenTransactionWorkingCopy">Specifies whether it is an open transaction working copy.</param>
    protected IWorkingCopy GetWorkingCopy(
      string workingCopyName, out bool isOpenTransactionWorkingCopy)
      {
      // The copy lookup and the transaction check take the lock separately. A transaction opened
      // or closed between them can make the flag disagree with the returned copy.
      IWorkingCopy result = GetWorkingCopy(workingCopyName);
      isOpenTransactionWorkingCopy = IsOpenTransactionWorkingCopy(workingCopyName);
      return result;
      }

    /// <summary>
    /// Checks whether a specific working copy exists.
    /// </summary>
    /// <param name="workingCopyName">Name of the working copy.</param>
    protected virtual bool ExistsWorkingCopy(
      String                        workingCopyName)
      {
      if (workingCopyName == null)
        {
        throw new ArgumentNullException("workingCopyName");
        }
      lock (_workingCopiesLock)
        {
        // This check does not create the store. Before first use it returns false, even for the
        // default name.
        if (_workingCopies == null)
          {
          return false;
          }
        return _workingCopies.ContainsKey(workingCopyName);
        }
      }

    /// <summary>
    /// ** Thread safe ** Adds a working copy to the internal data structure.
    /// </summary>
    /// <param name="workingCopyName">Identifier or name of working copy.</param>
    /// <param name="workingCopy">Working copy instance.</param>
    protected void AddWorkingCopy(
      string         workingCopyName,
      IWorkingCopy   workingCopy)
      {
      if (workingCopyName == null)
        {
        throw new ArgumentNullException("workingCopyName");
        }
      if (workingCopyName == string.Empty)
        {
        throw new ArgumentException("The 'workingCopyName' argument can't be empty.", "workingCopyName");
        }
      if (workingCopy == null)
        {
        throw new ArgumentNullException("workingCopy");
        }
      lock (_workingCopiesLock)
        {
        if (_workingCopies == null)
          {
          _workingCopies = GetWorkingCopiesStore();
          }
        // Dictionary.Add throws ArgumentException for a name that is already present, and the
        // callback is then not raised.
        _workingCopies.Add(workingCopyName, workingCopy);
        }
      // This is raised outside the lock, so a handler can call back into this class without
      // holding _workingCopiesLock.
      OnWorkingCopyAdded(workingCopyName);
      }

    /// <summary>
    /// Callback method called when a working copy is added to the internal instance. 
    /// </summary>
    /// <param name="workingCopyName">Identifier or name of working copy.</param>
    protected virtual void OnWorkingCopyAdded(
      string    workingCopyName)
      {
      }

    /// <summary>
    /// ** Thread safe ** Removes a working copy from the internal data structure.
    /// If error occurs, nothing is removed.
    /// </summary>
    /// <param name="workingCopyName">The name of the working copy to remove.</param>
    protected bool RemoveWorkingCopy(string workingCopyName)
      {
      if (workingCopyName == null)
        {
        throw new ArgumentNullException("workingCopyName");
        }
      lock (_workingCopiesLock)
        {
        if (_workingCopies == null)
          {
          return false;
          }
        if (_workingCopies.ContainsKey(workingCopyName))
          {
          // Pending changes are undone before the copy leaves the store, so an uncommitted edit
          // does not outlive its copy.
          _workingCopies[workingCopyName].UndoChanges();
          _workingCopies.Remove(workingCopyName);
          // The callback runs while _workingCopiesLock is held.
          OnWorkingCopyRemoved(workingCopyName);
          return true;
          }
        }
      return false;
      }

    /// <summary>
    /// Callback method called when a working copy is removed to the internal instance. 
    /// </summary>
    /// <param name="workingCopyName">Identifier or name of working copy.</param>
    protected virtual void OnWorkingCopyRemoved(
        string  workingCopyName)
      {
      }

    /// <summary>
    /// ** Thread safe ** Removes all existing working copies.
    /// </summary>
    protected void ClearWorkingCopies()
      {
      // The two locks are taken one after the other and never nested. Clearing also drops the
      // default copy, and because the dictionary stays non-null it is not recreated.
      lock (_workingCopiesLock)
        {
        if (_workingCopies != null)
          {
          foreach (IWorkingCopy workingCopy in _workingCopies.Values)
            {
            workingCopy.UndoChanges();
            }
          _workingCopies.Clear();
          }
        }
      lock (_openTrasnactionsLock)
        {
        if (_openTransactions != null)
          {
          // Each transaction copy is undone once, no matter how many references it holds.
          foreach (OpenTransactionContainer workingCopy in _openTransactions.Values)
            {
            workingCopy.WorkingCopy.UndoChanges();
            }
          _openTransactions.Clear();
          }
        }
      }

    /// <summary>
    /// Gets whether the working copy belongs to an open transaction.
    /// </summary>
    /// <param name="workingCopyName">Identifier or name of working copy.</param>
    protected bool IsOpenTransactionWorkingCopy(string workingCopyName)
      {
      if (workingCopyName == null)
        {
        throw new ArgumentNullException("workingCopyName");
        }
      lock (_openTrasnactionsLock)
        {
        if (_openTransactions == null)
          {
          return false;
          }
        return _openTransactions.ContainsKey(workingCopyName);
        }
      }

    /// <summary>
    /// Gets the working copies store.
    /// </summary>
    private Dictionary<string, IWorkingCopy> GetWorkingCopiesStore()
      {
      // Taking the lock again is allowed because Monitor locks are reentrant, and the callers
      // already hold it. The dictionary is assigned before CreateDefaultWorkingCopy runs, so an
      // override that reaches back into the store finds an empty dictionary instead of building a
      // second one.
      lock (_workingCopiesLock)
        {
        if (_workingCopies == null)
          {
          _workingCopies = new Dictionary<string, IWorkingCopy>();
          string defaultWorkingCopyName;
          IWorkingCopy defaultWorkingCopy = CreateDefaultWorkingCopy(out defaultWorkingCopyName);
          // A null default is allowed. In that case no default name is recorded, and an unknown
          // name later resolves to null.
          if (defaultWorkingCopy != null)
            {
            _defaultWorkingCopyName = defaultWorkingCopyName;
            _workingCopies.Add(defaultWorkingCopyName, defaultWorkingCopy);
            // This callback runs while _workingCopiesLock is held. AddWorkingCopy raises the same
            // callback only after releasing the lock, so overrides must cope with both.
            OnWorkingCopyAdded(defaultWorkingCopyName);
            }
          }
        return _workingCopies;
        }
      }

    /// <summary>
    /// Gets the main working copy of the device model.
    /// </summary>
    private IWorkingCopy GetMainWorkingCopy(string workingCopyName)
      {
      IWorkingCopy result = null;
      lock (_workingCopiesLock)
        {
        if (_workingCopies == null)
          {
          _workingCopies = GetWorkingCopiesStore();
          }
        if (_workingCopies.ContainsKey(workingCopyName))
          {
          result = _workingCopies[workingCopyName];
          }
        // Any name not in the store falls back to the default working copy. For example, with only
        // "Default" stored, asking for "PageX" returns the "Default" copy. The ContainsKey check
        // covers the case where ClearWorkingCopies removed the default but _defaultWorkingCopyName
        // is still set.
        if (result == null && _defaultWorkingCopyName != null && _workingCopies.ContainsKey(_defaultWorkingCopyName))
          {
          result = _workingCopies[_defaultWorkingCopyName];
          }
        return result;
        }
      }

    /// <summary>
    /// Handles the request for opening a transaction.
    /// </summary>
    protected virtual DtmResponseMessage HandleOpenTransactionRequest(OpenTransactionRequest openTransactionRequest)
      {
      // The page copy is looked up before the transaction lock is taken. It is only used when the
      // transaction id is new. If it resolves to null, CreateWorkingCopyFrom throws
      // ArgumentNullException.
      var workingCopy = GetMainWorkingCopy(openTransactionRequest.PageId);
      lock (_openTrasnactionsLock)
        {
        if (_openTransactions == null)
          {
          _openTransactions = new Dictionary<string, OpenTransactionContainer>();
          }
        // A repeated open with the same id shares the existing copy and only raises the count. For
        // example, two opens followed by one close leave the transaction registered with a count
        // of 1.
        if (_openTransactions.ContainsKey(openTransactionRequest.TransactionId))
          {
          _openTransactions[openTransactionRequest.TransactionId].ReferenceCount++;
          }
        else
          {
          // This throws ArgumentException when the page copy implements neither creator interface.
          // Nothing is added in that case.
          var otwc = CreateWorkingCopyFrom(workingCopy);
          _openTransactions.Add(openTransactionRequest.TransactionId, new OpenTransactionContainer(otwc));
          }
        }
      return new OpenTransactionResponse { TransactionId = openTransactionRequest.TransactionId };
      }

    /// <summary>
    /// Handles the request for closening a transaction.
    /// </summary>
    protected virtual DtmResponseMessage HandleCloseTransactionRequest(CloseTransactionRequest closeTransactionRequest)
      {
      lock (_openTrasnactionsLock)
        {
        if (_openTransactions != null)
          {
          // A close for an unknown or already removed id is ignored, and a response is still
          // returned.
          if (_openTransactions.ContainsKey(closeTransactionRequest.TransactionId))
            {
            var container = _openTransactions[closeTransactionRequest.TransactionId];
            if (closeTransactionRequest.Apply)
              {
              // The dirty parameters are gathered before CommitChanges, so the list holds what
              // this transaction edited.
              var influencedParameters = GetModifiedParameters(container.WorkingCopy);
              container.WorkingCopy.CommitChanges();
              var excludePages = new List<String>();
              // The page that sent the close already shows its own values, so it is excluded from
              // the refresh when it is named.
              if (closeTransactionRequest.PageId != null)
                {
                excludePages.Add(closeTransactionRequest.PageId);
                }
              // The notification runs as a separate async operation, so this call does not wait
              // for it.
              InformUiToRefreshControlDataAsync(influencedParameters, excludePages);
              }
            else
              {
              // Every close either commits or undoes the shared copy, even when other openers
              // still hold a reference. Only the removal from the dictionary waits for the count
              // to reach zero.
              container.WorkingCopy.UndoChanges();
              }
            container.ReferenceCount--;
            if (container.ReferenceCount == 0)
              {
              _openTransactions.Remove(closeTransactionRequest.TransactionId);
              }
            }
          }
        }
      return new CloseTransactionResponse();
      }

    /// <summary>
    /// Method to retrieve all influenced parameters by a source parmaeter.
    /// </summary>
    /// <param name="sourceParameter">Source parameter id.</param>
    /// <param name="workingCopy">The working copy instance.</param>
    protected static IEnumerable<string> GetInfluencedParameters(string sourceParameter, IWorkingCopy workingCopy)
      {
      var result = new List<string>();
      // Only dirty parameters count, minus the source itself. For example, with A as the source
      // and A, B, C dirty, the result is B and C.
      foreach (var parameter in workingCopy.ParameterAccess.AllParameters)
        {
        if (parameter.IsDirty && parameter.Id != sourceParameter)
          {
          result.Add(parameter.Id);
          }
        }
      return result;
      }

    /// <summary>
    /// Method to handle the message to inform the UI that some data handled via
    /// the working copy have changed, asynchronously.
    /// </summary>
    /// <param name="influencedParameters">Influenced parameter ids.</param>
    /// <param name="excludePages">The unique identifiable names of hte pages to exclude.</param>
    protected void InformUiToRefreshControlDataAsync(
      IEnumerable<string> influencedParameters,
      IEnumerable<string> excludePages)
      {
      if (influencedParameters == null)
        {
        throw new ArgumentNullException("influencedParameters");
        }
      if (excludePages == null)
        {
        throw new ArgumentNullException("excludePages");
        }
      // With nothing to refresh, no operation is started at all.
      if (!influencedParameters.Any())
        {
        return;
        }
      // The enumerables are captured, not copied. A lazy sequence is evaluated when the operation
      // runs, not at this point.
      var operation = new DtmOperation("RefreshControlData", context =>
        {
        InformUiToRefreshControlData(influencedParameters, excludePages);
        });
      DeviceModel.DtmComponent.DtmOperation.Start(operation, DtmOperationExecutionType.AsyncNonBlocking);
      }

    /// <summary>
    /// Method to handle the message to inform the UI that some data handled via
    /// the working copy have changed.
    /// </summary>
    /// <param name="influencedParameters">Influenced parameter ids.</param>
    /// <param name="excludePages">The unique identifiable names of hte pages to exclude.</param>
    protected void InformUiToRefreshControlData(
      IEnumerable<String> influencedParameters,
      IEnumerable<String> excludePages)
      {
      if (influencedParameters == null)
        {
        throw new ArgumentNullException("influencedParameters");
        }
      if (excludePages == null)
        {
        throw new ArgumentNullException("excludePages");
        }
      if (!influencedParameters.Any())
        {
        return;
        }
      var refreshControlDataMessage = new RefreshControlDataEventData();
      refreshControlDataMessage.ControlsToUpdate = influencedParameters;
      refreshControlDataMessage.ExcludePages = excludePages;
      // The event goes to all UI pages except those named in ExcludePages.
      DeviceModel.DtmComponent.Functions.SendUiFunctionEvent(refreshControlDataMessage);
      }

    /// <summary>
    /// Method to retrieve all modified parameters.
    /// </summary>
    /// <param name="workingCopy">The working copy instance.</param>
    protected static IEnumerable<string> GetModifiedParameters(IWorkingCopy workingCopy)
      {
      var result = new List<string>();
      // This differs from GetInfluencedParameters only in that no source parameter is left out.
      foreach (var parameter in workingCopy.ParameterAccess.AllParameters)
        {
        if (parameter.IsDirty)
          {
          result.Add(parameter.Id);
          }
        }
      return result;
      }

    /// <summary>
    /// Creates the default working copy.
    /// </summary>
    /// <param name="defaultWorkingCopyName">The name of the default working copy.</param>
    protected abstract IWorkingCopy CreateDefaultWorkingCopy(out string defaultWorkingCopyName);

    //--------------------------------------------------------------------------
    // Nested types

    /// <summary>
    /// Our internal container for open transactions.
    /// </summary>
    protected class OpenTransactionContainer
      {
      #region Properties

      /// <summary>
      /// The working copy.
      /// </summary>
      public IWorkingCopy WorkingCopy { get; set; }

      /// <summary>
      /// The reference count.
      /// </summary>
      public int ReferenceCount { get; set; }

      #endregion

      #region Constructors 

      /// <param name="workingCopy">The working copy.</param>
      public OpenTransactionContainer(IWorkingCopy workingCopy)
        {
        if (workingCopy == null)
          {
          throw new ArgumentNullException("workingCopy");
          }
        WorkingCopy = workingCopy;
        // A new container counts its first opener. The count is decremented on each close, and the
        // container is removed when it reaches zero.
        ReferenceCount = 1;
        }

      #endregion
      }

    //--------------------------------------------------------------------------
    // Private fields

    /// <summary>
    /// Dictionary with working copies.
    /// </summary>
    private Dictionary<String, IWorkingCopy> _workingCopies;

    /// <summary>
    /// Lock object for working copies dictionary.
    /// </summary>
    private readonly object _workingCopiesLock = new object();

    /// <summary>
    /// Dictionary with open transactions.
    /// </summary>
    private Dictionary<String, OpenTransactionContainer> _openTransactions;

    /// <summary>
    /// Lock object for open transactions dictionary.
    /// </summary>
    private readonly object _openTrasnactionsLock = new object();

    /// <summary>
    /// The name the creator uses for a default working copy.
    /// </summary>
    private string _defaultWorkingCopyName;
    }
  }
