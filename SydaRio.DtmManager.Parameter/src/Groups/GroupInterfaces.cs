using System;
using System.Collections.Generic;
using System.IO;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter.Rules;
using SydaRio.DtmManager.Parameter.Types;

namespace SydaRio.DtmManager.Parameter.Groups
{
    /// <summary>
    /// A named set of parameters; each parameter is primary in exactly one group.
    /// </summary>
    public interface IParameterGroup : IParameterModel
    {
        string Id { get; }
        ResourceToken Label { get; set; }
        IEnumerable<string> ParameterIds { get; }
        void AddParameter(IParameter parameter, bool isPrimaryGroup);
        void AddParameter(string parameterId, bool isPrimaryGroup);
        void RemoveParameter(IParameter parameter);
        void RemoveParameter(string parameterId);
        /// <summary>
        /// The primary groups of the parameters of this group that are primary elsewhere.
        /// </summary>
        IEnumerable<string> GetOverlappedPrimaryParameterGroups();
    }

    /// <summary>
    /// Finds the groups below a root level (the whole model when the root level id is empty).
    /// </summary>
    public interface IParameterGroupAccess
    {
        IParameterGroup ParentGroup { get; }
        IEnumerable<IParameterGroup> GetRootGroups();
        IEnumerable<IParameterGroup> GetGroups(GetGroupOptions options);
        IParameterGroup GetGroup(string id);
    }

    public interface IParameterGroupWriteAccess : IParameterGroupAccess
    {
        IParameterGroup CreateGroup(string id);
        IParameterGroup CreateGroup(string parentId, string id);
        void RemoveGroup(string id);
    }

    /// <summary>
    /// Filters on the values read from the group's parameters.
    /// </summary>
    public interface IParameterGroupRules
    {
        void AddPropertyAccessFilter(string parameterId, ushort propertyId, FilterAction filterAction, object state);
        void AddPropertyAccessFilter(ushort propertyId, FilterAction filterAction, object state);
    }

    /// <summary>
    /// Saves the group's primary parameters to a stream and loads them back.
    /// </summary>
    public interface IParameterGroupPersistent
    {
        void Load(Stream stream);
        void Save(Stream stream);
        bool IsLoaded();
    }

    /// <summary>
    /// Which groups GetGroups returns: UnnamedGroup the default group, OneLevelInside the direct
    /// children of the root level, Galaxy those with the default group, AllLevels all descendants.
    /// </summary>
    [Flags]
    public enum GetGroupOptions
    {
        UnnamedGroup = 0x01,
        OneLevelInside = 0x02,
        Galaxy = 0x04,
        AllLevels = 0x08,
        InitialPrimary = UnnamedGroup,
        Primary = OneLevelInside | AllLevels,
        RecurseChildGroups = Galaxy
    }
}
