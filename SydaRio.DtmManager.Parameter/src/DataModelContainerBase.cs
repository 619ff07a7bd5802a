using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Synchronization;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor;

namespace SydaRio.DtmManager.Parameter
{
  /// <summary>
  /// Container base.
  /// </summary>
  internal abstract class DataModelContainerBase
  {
    /// <summary>
    /// Gets the access to the data model.
    /// </summary>
    /// <returns>data model access.</returns>
    public abstract IDataModel GetAccess();

    /// <summary>
    /// Each call wraps a fresh synchronizer around the current access; callers should keep one if
    /// they want a single lock.
    /// </summary>
    public IDataModel CreateSynchronizedAccess()
    {
      return new DataModelSynchronizer(this.GetAccess());
    }

    /// <summary>
    /// Creates the workflow access.
    /// </summary>
    /// <param name="rules">The rules.</param>
    /// <returns>Data model workflow.</returns>
    public IDataModel CreateWorkflow(RulesCollection rules)
    {
      // A new workflow is built per call over the current access with the given rules.
      return new DataModelWorkflow(this.GetAccess(), rules);
    }


  }
}
