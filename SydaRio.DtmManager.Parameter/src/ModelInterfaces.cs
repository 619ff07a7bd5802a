using System;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.WorkingCopy;
using SydaRio.DtmManager.Parameter.Groups;
using SydaRio.DtmManager.Parameter.Parameter.DataModel.Extensions.WorkingCopy;
using SydaRio.DtmManager.Parameter.Parameter.Groups;
using SydaRio.DtmManager.Parameter.ParameterAccess;
using SydaRio.DtmManager.Parameter.Rules;

namespace SydaRio.DtmManager.Parameter
{
    public interface IParameterModel
    {
        IParameterAccess ParameterAccess { get; }
        IParameterGroupAccess GroupAccess { get; }
    }

    /// <summary>
    /// A model whose changes stay in the copy until CommitChanges writes them to the model it was
    /// made from, or UndoChanges drops them.
    /// </summary>
    public interface IWorkingCopy : IParameterModel, IWorkingCopyOperations
    {
        bool AllParametersValid();
        void RegisterWorkingStateChangedEvent(WorkingCopyStateChangedEventHandler eventHandler);
        void UnregisterWorkingStateChangedEvent(WorkingCopyStateChangedEventHandler eventHandler);
    }

    public interface IWorkingCopyCreator
    {
        IWorkingCopy CreateWorkingCopy();
        IWorkingCopy CreateWorkingCopy(ValueSource valueSource);
        IWorkingCopy CreateWorkingCopy(WorkingCopyPolicy policy, ValueSource valueSource);
    }

    public interface IParameterGroupWorkingCopy : IParameterGroup, IWorkingCopy
    {
    }

    public interface IParameterGroupWorkingCopyCreator
    {
        IParameterGroupWorkingCopy CreateGroupWorkingCopy();
        IParameterGroupWorkingCopy CreateGroupWorkingCopy(ValueSource valueSource);
        IParameterGroupWorkingCopy CreateGroupWorkingCopy(WorkingCopyPolicy policy, ValueSource valueSource);
    }

    /// <summary>
    /// A dataset that can bring data stored in an older format up to date.
    /// </summary>
    public interface IVersionedDataset
    {
        void MigrateDataset(Guid datasetFormatId);
    }
}
