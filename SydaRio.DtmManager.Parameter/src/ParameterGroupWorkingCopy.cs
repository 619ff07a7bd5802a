/*
 * Parameter group bound to a WorkingCopyContainer. It runs all base group behaviour against that
 * container and adds dirty state, commit and undo, which act on the container's data model working
 * copy. It also creates nested working copies and checks whether the group's parameters are valid.
 * Each state operation first confirms that the group exists. Group access is a
 * WorkingCopyParameterGroupBrowser over the same container.
 */
using SydaRio.DtmManager.Parameter.DataModel.Extensions.WorkingCopy;using System;using SydaRio.DtmManager.Parameter.Exceptions;using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow;using SydaRio.DtmManager.Parameter.ParameterAccess;using SydaRio.DtmManager.Parameter.Rules;using SydaRio.DtmManager.Parameter.Types;using SydaRio.DtmManager.Parameter.GroupAccess;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor;
using SydaRio.DtmManager.Parameter.Groups;
using SydaRio.DtmManager.Parameter.Parameter.Groups;

namespace SydaRio.DtmManager.Parameter
{
  internal class ParameterGroupWorkingCopy : ParameterGroupBase, IParameterGroupWorkingCopy, IWorkingCopy, IWorkingCopyOperations, IParameterGroupWorkingCopyCreator
  {
    private readonly WorkingCopyContainer _workingCopyContainer;

    /// <summary>
    /// Base construction runs first, so an invalid id, type context, rules or filter manager is
    /// reported before the container is stored.
    /// </summary>
    public ParameterGroupWorkingCopy(string id,
                                     WorkingCopyContainer workingCopyContainer,
                                     ITypeContext typeContext,
                                     RulesCollection rules,
                                     ValueSource valueSource,
                                     IParameterGroupFilterRulesManager groupFilterRulesManager) :
      base(id, workingCopyContainer, typeContext, rules, valueSource, groupFilterRulesManager)
    {
      if (workingCopyContainer == null)
        throw new ArgumentNullException("workingCopyContainer");

      _workingCopyContainer = workingCopyContainer;
    }



    #region IWorkingCopyOperations Members

    /// <summary>
    /// Comes from the container's data model working copy, which is fetched without a group id.
    /// </summary>
    public bool IsDirty
    {
      get
      {
        if (!GroupExists())
          throw new GroupNotFoundException(Id, String.Format("The group {0} doesn't exist.", Id));
        return _workingCopyContainer.GetDataModelWorkingCopy().IsDirty;
      }
    }

    /// <summary>
    /// Commit and undo are virtual; both throw GroupNotFoundException before touching the working
    /// copy if the group is missing.
    /// </summary>
    public virtual void CommitChanges()
    {
      if (!GroupExists())
        throw new GroupNotFoundException(Id, String.Format("The group {0} doesn't exist.", Id));
      _workingCopyContainer.GetDataModelWorkingCopy().CommitChanges();
    }

    public virtual void UndoChanges()
    {
      if (!GroupExists())
        throw new GroupNotFoundException(Id, String.Format("The group {0} doesn't exist.", Id));
      _workingCopyContainer.GetDataModelWorkingCopy().UndoChanges();
    }
    #endregion



    /// <summary>
    /// Walks the filtered parameters and returns false at the first one whose value under key 29 is
    /// true while its value under key 5 is false. A missing key counts as true, and an empty group
    /// gives true.
    /// </summary>
    public bool AllParametersValid()
    {
      foreach (IParameter iParameter in ParameterAccess.AllParameters)
      {
        IPropertyAccessor parameter = iParameter as IPropertyAccessor;
        bool result = parameter.TryGetValue<Boolean>(5, true);
        bool isVisible = parameter.TryGetValue<Boolean>(29, true);
        if (isVisible && !result)
          return false;
      }

      return true;
    }

    /// <summary>
    /// Uses the DoNothing policy and this group's own ValueSource.
    /// </summary>
    public virtual SydaRio.DtmManager.Parameter.IParameterGroupWorkingCopy CreateGroupWorkingCopy()
    {
      return CreateGroupWorkingCopy(WorkingCopyPolicy.DoNothing, ValueSource);
    }

    public virtual SydaRio.DtmManager.Parameter.IParameterGroupWorkingCopy CreateGroupWorkingCopy(ValueSource valueSource)
    {
      return CreateGroupWorkingCopy(WorkingCopyPolicy.DoNothing, valueSource);
    }

    /// <summary>
    /// The existence check runs before the child container is made. The new group keeps the same
    /// Id, type context, rules and filter manager, but wraps a working copy created from this
    /// container with the given policy.
    /// </summary>
    public virtual SydaRio.DtmManager.Parameter.IParameterGroupWorkingCopy CreateGroupWorkingCopy(
      DataModel.Extensions.WorkingCopy.WorkingCopyPolicy policy, ValueSource valueSource)
    {
      if (!GroupExists())
        throw new GroupNotFoundException(Id, String.Format("The group {0} doesn't exists.", Id));

      return new ParameterGroupWorkingCopy(Id,
                                           _workingCopyContainer.CreateWorkingCopy(policy),
                                           TypeContext, this.Rules, valueSource,
                                           ParameterGroupFilterRulesManager);
    }

    /// <summary>
    /// Handlers are forwarded to the container and are registered there, not on this group object.
    /// </summary>
    public void RegisterWorkingStateChangedEvent(Parameter.DataModel.Extensions.WorkingCopy.WorkingCopyStateChangedEventHandler eventHandler)
    {
      _workingCopyContainer.RegisterWorkingStateChangedEvent(eventHandler);
    }

    public void UnregisterWorkingStateChangedEvent(Parameter.DataModel.Extensions.WorkingCopy.WorkingCopyStateChangedEventHandler eventHandler)
    {
      _workingCopyContainer.UnregisterWorkingStateChangedEvent(eventHandler);
    }

    protected WorkingCopyContainer WorkingCopyContainer
    {
      get
      {
        return _workingCopyContainer;
      }
    }

    protected override IParameterGroupAccess CreateParameterGroupAccess()
    {
      return new WorkingCopyParameterGroupBrowser(
            _workingCopyContainer,
            TypeContext,
            Rules, Id,
            ValueSource, ParameterGroupFilterRulesManager);
    }

  }
}
