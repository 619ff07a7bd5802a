/*
 * Keeps group membership and per-group settings as a tree of nodes inside an IDataModel, under a
 * root node that is created on demand with static storage. Each group node holds numbered slots: 0
 * is a node of parameter entries, 1 the label, 2 the parent group id and 3 the is-loaded flag, and
 * each parameter entry can hold slot 0, a boolean primary flag. Every path is rebuilt from ids by
 * the private Build helpers through PathFactory on each call, so no state is kept here apart from
 * the data model. Methods that change several entries first collect paths while the groups are
 * walked, then write or remove them after the walk has finished.
 */
using System;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter.DataModel.Common;

namespace SydaRio.DtmManager.Parameter.Groups
{
    internal class GroupOperations
    {
        /// <summary>
        /// Every read and write in this class goes through this model's ReadAccess and WriteAccess.
        /// </summary>
        private readonly IDataModel _dataModel;
        /// <summary>
        /// Id of the partial path under which every group node is created.
        /// </summary>
        private readonly string _groupsElementId = @"$GroupsRoot";
        /// <summary>
        /// Slot under a parameter entry that holds its primary flag.
        /// </summary>
        private const ushort ParameterAttributePrimary = 0;

        /// <summary>
        /// Slot indices under a group node; for example, the label of group "A" sits at root/A/1.
        /// </summary>
        private const ushort GroupAttributeParameters = 0;
        private const ushort GroupAttributeLabel = 1;
        private const ushort GroupAttributeParent = 2;
        private const ushort GroupAttributeIsLoaded = 3;

        public GroupOperations(IDataModel dataModel)
        {
            if (dataModel == null)
            {
                throw new ArgumentNullException(@"dataModel");
            }

            _dataModel = dataModel;
        }

        /// <summary>
        /// Invoke the specified callback action for each group id
        /// </summary>
        public void ForEachGroupId(Action<string> action)
        {
            // Root() creates the groups root if it is missing, then each direct sub-node of it is
            // passed to the callback as its id string.
            _dataModel.ReadAccess.ForEachSubNodeAt(Root(),
                                                   path => action.Invoke(path.Id.ToString()));
        }

        /// <summary>
        /// Invoke the specified callback action for each parameter inside a given group
        /// </summary>
        /// <param name="id">group id which parameters to serve</param>
        /// <param name="action">callback action</param>
        public void ForEachParameterIdInGroup(string id, Action<string> action)
        {
            // The walk starts at root/id/0, the node that CreateGroup makes next to every group
            // node.
            var groupParametersPath = BuildGroupParametersPath(id);
            _dataModel.ReadAccess.ForEachSubNodeAt(groupParametersPath,
                                                   path => action.Invoke(path.Id.ToString()));
        }

        /// <summary>
        /// Mark the parameter as primary in the specified group only. 
        /// Note: Marks all other groups not primary which contain the parameter
        /// </summary>
        public void MarkParameterAsPrimary(string groupId, string parameterId)
        {
            // On first use the flag is created as a dynamic bool value, and then it is set.
            ElementPath attributePath = BuildParameterAttributePath(groupId, parameterId, ParameterAttributePrimary);
            if (!_dataModel.ReadAccess.IsValidPath(attributePath))
            {
                _dataModel.WriteAccess.CreateValue(attributePath, null, StorageClass.Dynamic, typeof(bool));
            }
            _dataModel.WriteAccess.SetValue(attributePath, true);

            // For example, if P is in groups A, B and C and is marked primary in A, then A's flag
            // becomes true and the flags of B and C become false. A group that has no flag value
            // for P is skipped and gets no flag here.
            var attributePaths = new System.Collections.Generic.List<ElementPath>();
            // iterate over the groups and collect the attribute paths
            ForEachGroupId(delegate(string groupIterator)
                               {
                                   if (groupIterator != groupId)
                                   {
                                       attributePath = BuildParameterAttributePath(groupIterator, parameterId, ParameterAttributePrimary);
                                       if (_dataModel.ReadAccess.IsValidPath(attributePath))
                                           attributePaths.Add(attributePath);
                                   }
                               });
            foreach (ElementPath path in attributePaths)
                _dataModel.WriteAccess.SetValue(path, false);
        }

        /// <summary>
        /// Get group id in which a parameter is primary
        /// </summary>
        /// <param name="parameterId"></param>
        /// <returns></returns>
        public string GetPrimaryGroupOfParameter(string parameterId)
        {
            // Returns null when no group flags the parameter as primary. If more than one group
            // flags it, the last group in the walk wins.
            string primaryGroup = null;
            ForEachGroupId(delegate(string groupIterator)
                               {
                                   var path = BuildParameterAttributePath(groupIterator, parameterId, ParameterAttributePrimary);
                                   if (_dataModel.ReadAccess.IsValidPath(path))
                                   {
                                       // The stored value is cast to bool, so the flag has to have
                                       // been written as a bool, as MarkParameterAsPrimary does.
                                       var isPrimary = (bool)_dataModel.ReadAccess.GetValue(path);
                                       if (isPrimary)
                                           primaryGroup = groupIterator;
                                   }
                               });
            return primaryGroup;
        }

        /// <summary>
        /// Get the Primary flag of a parameter in the group. This flag is similar to IsLoaded flag for global page
        /// </summary>
        public bool GetPrimaryFlag(string groupId, string parameterId)
        {
            var path = BuildParameterAttributePath(groupId, parameterId, ParameterAttributePrimary);
            // A flag that was never created reads as false, because the && stops before the value
            // is read.
            var primaryFlag = _dataModel.ReadAccess.IsValidPath(path) && (bool)_dataModel.ReadAccess.GetValue(path);
            return primaryFlag;
        }

        public void CreateGroup(string id)
        {
            // Makes sure the root exists before a group node is created under it.
            Root();
            ElementPath elementPath = BuildGroupPath(id);
            // A duplicate group id throws instead of overwriting the existing group.
            if (_dataModel.ReadAccess.IsValidPath(elementPath))
            {
                throw new ArgumentException("A group with the specified id already exists.", "gropuId");
            }

            // The parameters node is created together with the group, so parameter entries and the
            // walk in ForEachParameterIdInGroup always have a parent node.
            _dataModel.WriteAccess.CreateNode(elementPath, null, StorageClass.Dynamic);
            ElementPath parametersPath = BuildGroupParametersPath(id);
            _dataModel.WriteAccess.CreateNode(parametersPath, null, StorageClass.Dynamic);
        }

        public void CreateParameter(string groupId, string parameterId)
        {
            // A missing group is created on demand. An existing parameter entry is left as it is,
            // so calling this again makes no change.
            ElementPath elementPath = BuildGroupPath(groupId);
            if (!_dataModel.ReadAccess.IsValidPath(elementPath))
            {
                CreateGroup(groupId);
            }
            ElementPath parameterPath = BuildParameterPath(groupId, parameterId);
            if (!_dataModel.ReadAccess.IsValidPath(parameterPath))
                _dataModel.WriteAccess.CreateNode(parameterPath, null, StorageClass.Dynamic);
        }

        public void RemoveGroup(string id)
        {
            ElementPath elementPath = BuildGroupPath(id);
            // No existence check is made before the removal.
            _dataModel.WriteAccess.Remove(elementPath);
        }

        public bool GroupExists(string id)
        {
            ElementPath elementPath = BuildGroupPath(id);
            return _dataModel.ReadAccess.IsValidPath(elementPath);
        }

        public bool ParameterExists(string groupId, string parameterId)
        {
            ElementPath elementPath = BuildParameterPath(groupId, parameterId);
            return _dataModel.ReadAccess.IsValidPath(elementPath);
        }

        public bool IsPathInGroupsSection(ElementPath path)
        {
            // Walks up from the given path one parent at a time. For example, root/A/0/P matches
            // on its third step, at root, and returns true. An empty path returns false.
            var groupsRootPath = BuildGroupsRootPath();
            while (!path.IsEmptyPath)
            {
                if (path == groupsRootPath)
                    return true;
                path = path.Parent;
            }
            return false;
        }

        public void RemoveParameterFromAllGroups(string parameterId)
        {
            // Paths are collected first and removed only after the walk over groups has finished.
            var elementPaths = new System.Collections.Generic.List<ElementPath>();
            ForEachGroupId(delegate(string groupIterator)
                               {
                                   var path = BuildParameterPath(groupIterator, parameterId);
                                   if (_dataModel.ReadAccess.IsValidPath(path))
                                           elementPaths.Add(path);
                               });
            foreach (ElementPath path in elementPaths)
                _dataModel.WriteAccess.Remove(path);
        }

        public void RemoveParameterFromGroup(string groupId, string parameterId)
        {
            // Does nothing when the parameter is not in the group.
            var path = BuildParameterPath(groupId, parameterId);
            if (_dataModel.ReadAccess.IsValidPath(path))
                _dataModel.WriteAccess.Remove(path);
        }

        public ResourceToken GetGroupLabel(string id)
        {
            // Stays null if the group or its label is missing, or if the stored value is not a
            // ResourceToken.
            ResourceToken result = null;
            if (GroupExists(id))
            {
                var path = BuildGroupLabelPath(id);
                if (_dataModel.ReadAccess.IsValidPath(path))
                {
                    result = _dataModel.ReadAccess.GetValue(path) as ResourceToken;
                }
            }
            return result;
        }

        /// <summary>
        /// Set the group label. Create a new value is label is not persistent
        /// </summary>
        public void SetGroupLabel(string id, ResourceToken value)
        {
            // Does nothing for an unknown group. The label value is created on first use and then
            // overwritten.
            if (GroupExists(id))
            {
                var labelPath = BuildGroupLabelPath(id);
                if (!_dataModel.ReadAccess.IsValidPath(labelPath))
                {
                    _dataModel.WriteAccess.CreateValue(labelPath, null, StorageClass.Dynamic, typeof(ResourceToken));
                }
                _dataModel.WriteAccess.SetValue(labelPath, value);
            }
        }

        /// <summary>
        /// The parent id is stored as given and is not checked against the existing groups.
        /// </summary>
        public void SetGroupParent(string id, string parentGoupId)
        {
            if (GroupExists(id))
            {
                var path = BuildGroupParentPath(id);
                if (!_dataModel.ReadAccess.IsValidPath(path))
                {
                    // The parent value is created as a dynamic string slot the first time it is
                    // needed.
                    _dataModel.WriteAccess.CreateValue(path, null, StorageClass.Dynamic, typeof(string));
                }
                _dataModel.WriteAccess.SetValue(path, parentGoupId);
            }
        }

        public string GetGroupParent(string id)
        {
            // Stays null when the group is missing, when no parent was set, or when the stored
            // value is not a string.
            string result = null;
            if (GroupExists(id))
            {
                var path = BuildGroupParentPath(id);
                if (_dataModel.ReadAccess.IsValidPath(path))
                {
                    result = _dataModel.ReadAccess.GetValue(path) as string;
                }
            }
            return result;
        }

        /// <summary>
        /// Does nothing for an unknown group. The flag value is created on first use as a dynamic
        /// bool.
        /// </summary>
        public void SetGroupIsLoaded(string id, bool isLoaded)
        {
            if (GroupExists(id))
            {
                var path = BuildGroupIsLoadedPath(id);
                if (!_dataModel.ReadAccess.IsValidPath(path))
                {
                    _dataModel.WriteAccess.CreateValue(path, null, StorageClass.Dynamic, typeof(bool));
                }
                _dataModel.WriteAccess.SetValue(path, isLoaded);
            }
        }

        /// <summary>
        /// Return the 'IsLoaded' flag associated to a group.
        /// </summary>
        /// <returns>
        /// The same type of 'IsLoaded' stored in a visitor session.
        /// </returns>
        public bool GetGroupIsLoaded(string id)
        {
            // A missing group or an unset flag reads as false.
            var result = false;

            if (GroupExists(id))
            {
                var path = BuildGroupIsLoadedPath(id);
                if (_dataModel.ReadAccess.IsValidPath(path))
                {
                    result = (bool)_dataModel.ReadAccess.GetValue(path);
                }
            }

            return result;
        }

        /// <summary>
        /// Determines if 'this' group is a descendant (parent, grand-parent, etc...) of 'parentGroupId'
        /// </summary>
        /// <param name="groupId">The examined group.</param>
        /// <param name="parentGroupId">The parent of the examined group.</param>
        /// <returns>
        /// True if 'groupId' is the descendant of 'parentGroupId', False otherwise.
        /// </returns>
        public bool IsDescendantOf(string groupId, string parentGroupId)
        {
            // Follows parent links upward from the parent of groupId. For example, if C has parent
            // B and B has parent A, IsDescendantOf("C", "A") checks B and then A and returns true.
            // The walk ends when it reaches a null or empty parent. groupId itself is never
            // compared, so IsDescendantOf("A", "A") is false unless A shows up in its own chain of
            // parents.
            for (string currentParentGroupId = GetGroupParent(groupId)
                 ; !string.IsNullOrEmpty(currentParentGroupId)
                 ; currentParentGroupId = GetGroupParent(currentParentGroupId))
            {
                if (currentParentGroupId == parentGroupId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Creates the root with static storage, while groups and their entries are created with
        /// dynamic storage. Returns the root path either way.
        /// </summary>
        private ElementPath Root()
        {
            ElementPath rootPath = BuildGroupsRootPath();
            if (!_dataModel.ReadAccess.IsValidPath(rootPath))
            {
                _dataModel.WriteAccess.CreateNode(rootPath, null, StorageClass.Static);
            }

            return rootPath;
        }

        private ElementPath BuildGroupsRootPath()
        {
            return PathFactory.CreatePartial(_groupsElementId);
        }

        private ElementPath BuildGroupPath(string id)
        {
            return PathFactory.Create(BuildGroupsRootPath(), id);
        }

        private ElementPath BuildGroupParametersPath(string id)
        {
            // Builds root/id/0, the node that holds the group's parameter entries.
            return PathFactory.Create(PathFactory.Create(BuildGroupsRootPath(), id), GroupAttributeParameters);
        }

        private ElementPath BuildGroupLabelPath(string id)
        {
            return PathFactory.Create(PathFactory.Create(BuildGroupsRootPath(), id), GroupAttributeLabel);
        }

        private ElementPath BuildGroupParentPath(string id)
        {
            return PathFactory.Create(PathFactory.Create(BuildGroupsRootPath(), id), GroupAttributeParent);
        }

        private ElementPath BuildGroupIsLoadedPath(string id)
        {
            return PathFactory.Create(PathFactory.Create(BuildGroupsRootPath(), id), GroupAttributeIsLoaded);
        }

        private ElementPath BuildParameterPath(string groupId, string parameterId)
        {
            // Builds root/groupId/0/parameterId.
            return PathFactory.Create(BuildGroupParametersPath(groupId), parameterId);
        }

        private ElementPath BuildParameterAttributePath(string groupId, string parameterId, ushort attributeId)
        {
            // For example, the primary flag of P in group A is at root/A/0/P/0.
            return PathFactory.Create(BuildParameterPath(groupId, parameterId), attributeId);
        }
    }
}
