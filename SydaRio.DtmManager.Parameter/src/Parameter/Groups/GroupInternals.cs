using System;
using SydaRio.DtmManager.Parameter.Rules;

namespace SydaRio.DtmManager.Parameter.Parameter.Groups
{
    /// <summary>
    /// Keeps the filter rules of the groups of one model, by group id.
    /// </summary>
    internal interface IParameterGroupFilterRulesManager
    {
        void AddParameterGroupFilterRuleInfo(string parameterGroupId, FilterRuleInfo filterRuleInfo);
        FilterRule GetParameterGroupFilterRule(string parameterGroupId);
    }

    public interface IWorkingCopyOperations
    {
        bool IsDirty { get; }
        void CommitChanges();
        void UndoChanges();
    }

    /// <summary>
    /// Which parameters of a group: Primary those primary in it, Secondary the others; Descendants
    /// adds those of its child groups.
    /// </summary>
    [Flags]
    public enum GetGroupParameterOptions
    {
        Primary = 0x01,
        Secondary = 0x02,
        RootLevel = Primary | Secondary,
        Descendants = 0x04 | RootLevel
    }
}
