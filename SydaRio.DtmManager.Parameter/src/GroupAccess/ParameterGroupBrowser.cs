/*
 * Read-only view of the parameter-group tree, limited to one root level id: an empty root id means
 * the whole tree, otherwise only that group and the groups descending from it. Every public query
 * opens a fresh GroupOperations over the container's access object and verifies that a non-empty
 * root group still exists. It then gathers the matching group ids and turns each one into a group
 * object through the abstract CreateParameterGroupInstance that subclasses implement. The type
 * context, rules and value source are only stored here and exposed to subclasses, which pass them
 * on to the groups they create.
 */
using SydaRio.DtmManager.Globalization;
using System;
using System.Collections.Generic;
namespace SydaRio.DtmManager.Parameter.GroupAccess
{
    using Groups;
    using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor;
    using Types;
    using SydaRio.DtmManager.Parameter.Exceptions;
    using SydaRio.DtmManager.Utilities;
    using System.Collections.ObjectModel;

    internal abstract class ParameterGroupBrowser : IParameterGroupAccess
    {
        #region Fields(5)

        private readonly DataModelContainerBase _baseContainer;
        private readonly ITypeContext _typeContext;
        private readonly RulesCollection _rules;
        /// <summary>
        /// An empty string makes IsChildGroup accept every group and skips the root existence
        /// checks; otherwise it names the group whose direct children count as root groups.
        /// </summary>
        private readonly string _rootLevelId;
        private readonly Rules.ValueSource _valueSource;
        #endregion Fields

        /// <summary>
        /// The only point where group objects are made; subclasses pick the concrete group type and
        /// give it their own container and filter rules manager.
        /// </summary>
        protected abstract IParameterGroup CreateParameterGroupInstance(string groupId);
        protected ParameterGroupBrowser(DataModelContainerBase baseContainer, ITypeContext typeContext, RulesCollection rules, string rootLevelId, Rules.ValueSource valueSource)
 
        {
         
            _baseContainer = baseContainer;
            _typeContext = typeContext;
            _rules = rules;
            _rootLevelId = rootLevelId;
            _valueSource = valueSource;
        }

        #region Properties (6)



        protected ITypeContext TypeContext
        {
            get
            {
                return this._typeContext;
            }
        }

        protected RulesCollection Rules
        {
            get
            {
                return this._rules;
            }
        }

        protected Rules.ValueSource ValueSource
        {
            get
            {
                return this._valueSource;
            }
        }

        protected DataModelContainerBase DataModelContainerBase
        {
            get
            {
                return this._baseContainer;
            }
        }

        protected string RootLevelId
        {
            get
            {
                return this._rootLevelId;
            }
        }

        /// <summary>
        /// Computed on each read, so it re-reads the tree and returns either a new group object or
        /// null every time.
        /// </summary>
        public IParameterGroup ParentGroup
        {
            get
            {
                return this.GetParentGroup();
            }
        }
        #endregion Properties

        #region Methods (7)
        // Public Methods (3) 

        public IEnumerable<IParameterGroup> GetRootGroups()
        {
            GroupOperations groupOperations = new GroupOperations(_baseContainer.GetAccess());

            if (RootLevelId != string.Empty && !groupOperations.GroupExists(RootLevelId))
            {
                throw new GroupNotFoundException(RootLevelId, string.Format("The group {0} doesn't exist.", RootLevelId));
            }

            // Root groups here are the direct children of the root level id, not the root group
            // itself.
            List<string> ids = this.GetRootGroupIds(groupOperations);

            List<IParameterGroup> list = new List<IParameterGroup>();
            foreach (string id in ids)
            {
                list.Add(this.CreateParameterGroupInstance(id));
            }
            // Wrapped read-only so callers cannot change the returned list.
            return new ReadOnlyCollection<IParameterGroup>(list);
        }

        public IEnumerable<IParameterGroup> GetGroups(GetGroupOptions options)
        {
            GroupOperations groupOperations = new GroupOperations(_baseContainer.GetAccess());

            if (RootLevelId != string.Empty && !groupOperations.GroupExists(RootLevelId))
            {
                throw new GroupNotFoundException(RootLevelId, string.Format("The group {0} doesn't exist.", RootLevelId));
            }

            IEnumerable<string> ids = this.GetGroupIds(options, groupOperations);
            {
                List<IParameterGroup> list = new List<IParameterGroup>();
                foreach (string id in ids)
                {
                    list.Add(this.CreateParameterGroupInstance(id));
                }
                return new ReadOnlyCollection<IParameterGroup>(list);
            }
        }

        public IParameterGroup GetGroup(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("The group id cannot be null or empty.", "id");
            }

            GroupOperations groupOperations = new GroupOperations(_baseContainer.GetAccess());

            if (RootLevelId != string.Empty && !groupOperations.GroupExists(RootLevelId))
            {
                throw new GroupNotFoundException(RootLevelId, string.Format("The group {0} doesn't exist.", RootLevelId));
            }

            // A missing id, or one outside the root's subtree, gives null rather than an
            // exception; only a null or empty id or a vanished root group throws.
            if (!groupOperations.GroupExists(id))
            {
                return null;
            }

            // The root group itself is reachable by its own id, even though it is not its own
            // descendant.
            if (!this.IsSelf(id) && !this.IsChildGroup(id, groupOperations))
            {
                return null;
            }

            return this.CreateParameterGroupInstance(id);
        }
        // Protected Methods (3) 

        protected bool IsChildGroup(string id, GroupOperations groupOperations)
        {
            return this.IsChildGroup(this._rootLevelId, id, groupOperations);
        }

        protected bool IsChildGroup(string parentGroupId, string id, GroupOperations groupOperations)
        {
            // With no root restriction every group counts as a child, and the tree is not
            // consulted.
            if (parentGroupId == String.Empty)
            {
                return true;
            }

            return groupOperations.IsDescendantOf(id, parentGroupId);
        }

        protected bool IsSelf(string id)
        {
            return (id == this._rootLevelId);
        }


        #endregion Methods

        #region Helper Methods


        // Private Methods (3) 

        private List<string> GetRootGroupIds(GroupOperations groupOperations)
        {
            List<string> rootGroupIds = new List<string>();

            // Compares each group's parent with the root id, so with an empty root id the groups
            // whose parent is empty are returned.
            groupOperations.ForEachGroupId(delegate (string groupId)
            {
                if (groupOperations.GetGroupParent(groupId) == _rootLevelId)
                {
                    rootGroupIds.Add(groupId);
                }
            });

            return rootGroupIds;
        }

        private IEnumerable<string> GetGroupIds(GetGroupOptions options, GroupOperations groupOperations)
        {
            List<string> idList = new List<string>();

            List<string> rootGroupIds = GetRootGroupIds(groupOperations);

            // The fixed id is only offered at the top of the tree, when the root id is empty.
            if (options.CheckForFlags(GetGroupOptions.UnnamedGroup) && _rootLevelId == String.Empty)
            {
                idList.Add("{6609A565-5279-4B66-94B6-181FAEA8E56B}");
            }

            // After the root groups are appended, the first entry equal to the fixed id is
            // dropped, which may be the one the UnnamedGroup flag added just above.
            if (options.CheckForFlags(GetGroupOptions.OneLevelInside))
            {
                idList.AddRange(rootGroupIds);
                idList.Remove("{6609A565-5279-4B66-94B6-181FAEA8E56B}");
            }

            if (options.CheckForFlags(GetGroupOptions.Galaxy))
            {
                idList.AddRange(rootGroupIds);
            }

            // Adds descendants of every root group at all depths, skipping ids already present;
            // the root groups themselves come only from the flags above. For example, with roots X
            // and Y and X1 under X, the options OneLevelInside and AllLevels give X, Y, X1.
            if (options.CheckForFlags(GetGroupOptions.AllLevels))
            {
                foreach (string rootGroupId in rootGroupIds)
                {
                    groupOperations.ForEachGroupId(delegate (string groupId)
                    {
                        if (groupOperations.IsDescendantOf(groupId, rootGroupId) && !idList.Contains(groupId))
                        {
                            idList.Add(groupId);
                        }
                    });
                }
            }

            return idList;
        }

        private IParameterGroup GetParentGroup()
        {
            GroupOperations groupOperations = new GroupOperations(_baseContainer.GetAccess());

            if (RootLevelId != string.Empty && !groupOperations.GroupExists(RootLevelId))
            {
                throw new GroupNotFoundException(RootLevelId, string.Format("The group {0} doesn't exist.", RootLevelId));
            }

            // Asks for the parent of the root level id itself, so the result lies one level above
            // this browser's scope; an empty parent id gives null.
            string parentId = groupOperations.GetGroupParent(this._rootLevelId);

            if (parentId == string.Empty)
            {
                return null;
            }

            return this.CreateParameterGroupInstance(parentId);
        }

        #endregion Helpers (7)
    }
}
