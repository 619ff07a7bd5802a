/*
 * Adds creation and removal of groups to the read-only browsing in ParameterGroupBrowser, scoped
 * to the accessor's root level id. Each public method opens a fresh GroupOperations over the
 * container's access object and checks that the root group still exists, a check skipped when the
 * root id is empty. It then validates the ids and edits the group tree; on creation it hands the
 * id to the subclass's CreateParameterGroupInstance for wrapping. RemoveGroup deletes a whole
 * subtree, first moving any primary parameters of the removed groups into a fixed-id group.
 */
using SydaRio.DtmManager.Globalization;
using System;
using System.Collections.Generic;
namespace SydaRio.DtmManager.Parameter.GroupAccess
{
    using Exceptions;
    using Groups;
    using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor;
    using Types;
    using SydaRio.DtmManager.Parameter.Rules;

    internal abstract class ParameterGroupAccessorBase : ParameterGroupBrowser, IParameterGroupWriteAccess
    {
        protected ParameterGroupAccessorBase(
            DataModelContainerBase baseContainer, 
            ITypeContext typeContext, 
            RulesCollection rules, 
            string rootLevelId,
            ValueSource valueSource)
            : base(baseContainer, typeContext, rules, rootLevelId, valueSource)
        {
        }

        // Public Methods (3) 

        public IParameterGroup CreateGroup(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("The group id cannot be null or empty.", "id");
            }

            GroupOperations groupOperations = new GroupOperations(DataModelContainerBase.GetAccess());

            if (RootLevelId != string.Empty && !groupOperations.GroupExists(RootLevelId))
            {
                throw new GroupNotFoundException(RootLevelId, string.Format("The group {0} doesn't exist.", RootLevelId));
            }

            if (groupOperations.GroupExists(id))
            {
                throw new ArgumentException("A parameter group with this id already exists.", "id");
            }

            // A new group starts with an empty-text label, the root level id as parent and the
            // not-loaded flag. With an empty root id the parent is empty, so the group is listed
            // by GetRootGroups of any accessor whose root is also empty.
            groupOperations.CreateGroup(id);
            groupOperations.SetGroupLabel(id, new ResourceToken(string.Empty));
            groupOperations.SetGroupParent(id, RootLevelId);
            groupOperations.SetGroupIsLoaded(id, false);

            return CreateParameterGroupInstance(id);
        }

        public IParameterGroup CreateGroup(string parentId, string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("The group id cannot be null or empty.", "id");
            }

            // Only an empty parent id that differs from the root id is rejected; when the root id
            // itself is empty, an empty parentId is accepted and places the group at the top of
            // the tree.
            if (parentId != RootLevelId && string.IsNullOrEmpty(parentId))
            {
                throw new ArgumentException("The parent group id cannot be null or empty.", "id");
            }

            GroupOperations groupOperations = new GroupOperations(DataModelContainerBase.GetAccess());

            if (RootLevelId != string.Empty && !groupOperations.GroupExists(RootLevelId))
            {
                throw new GroupNotFoundException(RootLevelId, string.Format("The group {0} doesn't exist.", RootLevelId));
            }

            // Passing the accessor's own root id as parent skips both the existence check and the
            // descendant check below. For example, with root "A", parentId "A" is accepted
            // directly, while "B" must exist and descend from "A".
            if (!IsSelf(parentId) && !groupOperations.GroupExists(parentId))
            {
                throw new ArgumentException("A group with the specified id does not exist.", "parentId");
            }

            if (groupOperations.GroupExists(id))
            {
                throw new ArgumentException("A parameter group with this id already exists.", "id");
            }

            if (!IsSelf(parentId) && !IsChildGroup(parentId, groupOperations))
            {
                throw new ArgumentException("The specified parent group is not child group of current group.", "parentId");
            }

            groupOperations.CreateGroup(id);
            groupOperations.SetGroupLabel(id, new ResourceToken(string.Empty));
            groupOperations.SetGroupParent(id, parentId);
            groupOperations.SetGroupIsLoaded(id, false);

            return CreateParameterGroupInstance(id);
        }

        public void RemoveGroup(string id)
        {
            GroupOperations groupOperations = new GroupOperations(DataModelContainerBase.GetAccess());

            if (RootLevelId != string.Empty && !groupOperations.GroupExists(RootLevelId))
            {
                throw new GroupNotFoundException(RootLevelId, string.Format("The group {0} doesn't exist.", RootLevelId));
            }

            if (!groupOperations.GroupExists(id))
            {
                throw new ArgumentException("A group with the specified id does not exist.", "id");
            }

            if (!IsChildGroup(id, groupOperations))
            {
                throw new ArgumentException(string.Format("Group \"{0}\" is not the child group of group \"{1}\"", id, RootLevelId), "id");
            }

            // Ids of the group and all its descendants are collected before anything is deleted,
            // so every IsDescendantOf check runs against the unchanged tree; the Contains test
            // keeps an id from being listed twice.
            List<string> groupIds = new List<string>();
            groupIds.Add(id);

            groupOperations.ForEachGroupId(delegate (string groupId)
            {
                if (groupOperations.IsDescendantOf(groupId, id) && !groupIds.Contains(groupId))
                {
                    groupIds.Add(groupId);
                }
            });

            foreach (string groupId in groupIds)
            {
                // Before a group is removed, each parameter flagged primary in it is created in
                // the fixed-id group if it is absent there, and is then marked primary in that
                // group.
                groupOperations.ForEachParameterIdInGroup(groupId, delegate (string parameterId)
                {
                    if (groupOperations.GetPrimaryFlag(groupId, parameterId))
                    {
                        if (!groupOperations.ParameterExists("{6609A565-5279-4B66-94B6-181FAEA8E56B}", parameterId))
                        {
                            groupOperations.CreateParameter("{6609A565-5279-4B66-94B6-181FAEA8E56B}", parameterId);
                        }
                        groupOperations.MarkParameterAsPrimary("{6609A565-5279-4B66-94B6-181FAEA8E56B}", parameterId);
                    }
                });
                // Groups are removed in list order: the requested group first, then its
                // descendants in the order ForEachGroupId yielded them.
                groupOperations.RemoveGroup(groupId);
            }
        }
    }
}
