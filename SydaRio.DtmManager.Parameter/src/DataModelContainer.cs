using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Events;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.WorkingCopy;

namespace SydaRio.DtmManager.Parameter
{
  /// <summary>
  /// A container for both base data model and extension.
  /// </summary>
  internal class DataModelContainer : DataModelContainerBase
  {
    // Please note that this object needs to remain constant during its life time
    private readonly DataModelEvents _dataModel;

    /// <summary>
    /// Initializes a new instance of the <see cref="DataModelContainer"/> class.
    /// </summary>
    public DataModelContainer()
    {
      // The event layer wraps the base model once; every access and working copy goes through this
      // same instance.
      IDataModel baseDataModel = new BaseDataModel();
      _dataModel = new DataModelEvents(baseDataModel);
    }

    /// <summary>
    /// Gets the access to the data model.
    /// </summary>
    /// <returns>data model access.</returns>
    public override IDataModel GetAccess()
    {
      return _dataModel;
    }

    /// <summary>
    /// Creates the working copy.
    /// </summary>
    /// <param name="policy">The policy.</param>
    public WorkingCopyContainer CreateWorkingCopy(WorkingCopyPolicy policy)
    {
      // Working copies are layered over the event-raising model, so their changes pass through its
      // events.
      return new WorkingCopyContainer(_dataModel, policy);
    }

  }

}
