using System;
using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.RuleProcessor;
using SydaRio.DtmManager.Parameter.Rules;

namespace SydaRio.DtmManager.Parameter.Types
{
	/// <summary>
	/// Class that is responsible to clone parameters from memory to memory.
	/// </summary>
    public class ParameterOperations
    {
        /// <summary>
        /// All reads and writes go to this model. The copy methods take the other model only as a
        /// source.
        /// </summary>
        private readonly IDataModel _dataModel;
        /// <summary>
        /// Every parameter node is a direct child of this root and is named by the parameter id.
        /// </summary>
        private readonly string _parametersElementId = "$ParametersRoot";

        /// <summary>
        /// Create an instance of a ParameterOperations.
        /// </summary>
        /// <param name="dataModel">Data model where the parameters are stored.</param>
        public ParameterOperations(IDataModel dataModel)
        {
            _dataModel = dataModel;
        }

        /// <summary>
        /// Get/Build the element path for a specific parameter.
        /// </summary>
        /// <param name="id">Id of the requested parameter</param>
        /// <returns>The element path to the specific parameter.</returns>
        public ElementPath GetParameterElement(string id)
        {
            // Creates the root as a side effect. The path is returned whether or not the parameter
            // exists.
            CreateRoot();
            return BuildParameterPath(id);
        }

        /// <summary>
        /// Copy all parameter nodes from one datamodel to this datamodel.
        /// </summary>
        /// <param name="parameterPath">Path to the parameter node.</param>
        /// <param name="original">Data model where the parameter also is represented.</param>
        protected virtual void CopyInternalData(ElementPath parameterPath, IDataModel original)
        {
            // The root must exist before the parameter node is copied beneath it.
            CreateRoot();
            CopyParameterDataNode(parameterPath, original);
        }

        /// <summary>
        /// Function that creates a data model containig only the specific parameter sent in.
        /// Including all metadata etc. for that parameter. The data model will be cloned and put in read only state.
        /// </summary>
        /// <param name="parameterPath">Path to the parameter</param>
        /// <param name="originalDataModel">The original where the parameter is taken from (Also can be a parameter group).</param>
        /// <returns>A read only cloned data model by value with all data contained for that parameter.</returns>
        public IDataModel CreateParameterSnapShotDataModel(ElementPath parameterPath, IDataModel originalDataModel)
        {
            if (parameterPath == null)
                throw new ArgumentNullException("parameterPath");
            if (originalDataModel == null)
                throw new ArgumentNullException("originalDataModel");

            // Copies into this instance's model, and nodes already there are kept. On a fresh
            // model the result holds only this parameter.
            CopyInternalData(parameterPath, originalDataModel);

            var rules = new RulesCollection();
            // The copy is returned behind a RuleProcessor with a RestrictedAccessRule, not as the
            // raw model.
            rules.Add(new RestrictedAccessRule());
            return new RuleProcessor(_dataModel, rules);
        }

        /// <summary>
        /// A paremeter path is considered valid if it has the root directory (parameters root) as parent and
        /// the path exists.
        /// </summary>
        /// <param name="path">Path to the parameter</param>
        /// <returns>True if the path is an existing parameter path otherwise false.</returns>
        public bool IsValidParameterPath(ElementPath path)
        {
            // Missing paths fail first. Nodes nested below a parameter fail too, because their
            // parent is not the root.
            if (!_dataModel.ReadAccess.IsValidPath(path))
                return false;

            var rootPath = BuildParametersRootPath();

            return path.Parent == rootPath;
        }

        public void ForEachParameterIdInModel(Action<string> action)
        {
            var rootPath = BuildParametersRootPath();

            // No root means no parameters, so the action is never called.
            if (!_dataModel.ReadAccess.IsValidPath(rootPath))
                return;

            _dataModel.ReadAccess.ForEachSubNodeAt(rootPath, path => action(path.Id.ToString()));
        }
		
		public void CreateRoot()
		{
			var rootPath = BuildParametersRootPath();
			// The root is created only once, and later calls find it and return.
			if (!_dataModel.ReadAccess.IsValidPath(rootPath))
				_dataModel.WriteAccess.CreateNode(rootPath, null, StorageClass.Static);
		}

        protected IDataModel UnderlyingDataModel
        {
            get { return _dataModel; }
        }

        /// <summary>
        /// Copy a complete parameter node to this data model.
        /// </summary>
        /// <param name="path">Path to the parameter node</param>
        /// <param name="original">Data model where the parameter also is represented.</param>
        protected void CopyParameterDataNode(ElementPath path, IDataModel original)
        {
            // The node is copied before its children so that each child has a parent to be created
            // under. Recursion depth equals the depth of the tree.
            CopyDataNode(path, original);
			
        	// Sub-node paths are gathered first and copied afterwards, so no copying runs inside
        	// the enumeration callback.
        	var subNodes = new System.Collections.Generic.List<ElementPath>();
            original.ReadAccess.ForEachSubNodeAt(path, subNode => subNodes.Add(subNode));

			foreach (var node in subNodes)
            {
                CopyParameterDataNode(node, original);
            }
        }

        /// <summary>
        /// Copy a node from one source to the current data model
        /// </summary>
        /// <param name="path">Path where the parameter is located</param>
        /// <param name="original">Data model where the parameter also is represented.</param>
        protected void CopyDataNode(ElementPath path, IDataModel original)
        {
            // An existing node keeps its tag and storage class, but its values are still copied
            // over it.
            if (!_dataModel.ReadAccess.IsValidPath(path))
            {
                StorageClass storageClass = original.ReadAccess.GetStorageClass(path);
                object tag = original.ReadAccess.GetTag(path);
                
                _dataModel.WriteAccess.CreateNode(path, tag, storageClass);
            }

            original.ReadAccess.ForEachValueAt(path, valuePath =>
            {
                var tag = original.ReadAccess.GetTag(valuePath);
                var storageClass = original.ReadAccess.GetStorageClass(valuePath);
                var typeInfo = original.ReadAccess.GetTypeInfo(valuePath);
                var value = original.ReadAccess.GetValue(valuePath);
                var metadataList = original.ReadAccess.GetMetadataRange(valuePath);

                // Each value is created with the source's tag, storage class and type info before
                // it is set, and its metadata is added after the value.
                _dataModel.WriteAccess.CreateValue(valuePath, tag, storageClass, typeInfo);
                _dataModel.WriteAccess.SetValue(valuePath, value);
                _dataModel.WriteAccess.AddMetadataRange(valuePath, metadataList);
            });
        }

        /// <summary>
        /// Root of the element data of an array parameter, keyed by element id; created on first
        /// use, like the parameters root.
        /// </summary>
        public ElementPath BuildArrayElementsRootPath(ElementPath basePath)
        {
            return CreateNodeIfMissing(PathFactory.Create(basePath, "$ArrayElements"));
        }

        /// <summary>
        /// Root of the index table of an array parameter: position (int) to element id.
        /// </summary>
        public ElementPath BuildArrayIndicesRootPath(ElementPath basePath)
        {
            return CreateNodeIfMissing(PathFactory.Create(basePath, "$ArrayIndices"));
        }

        private ElementPath CreateNodeIfMissing(ElementPath path)
        {
            if (!_dataModel.ReadAccess.IsValidPath(path))
                _dataModel.WriteAccess.CreateNode(path, null, StorageClass.Dynamic);
            return path;
        }

        private ElementPath BuildParametersRootPath()
        {
            return PathFactory.CreatePartial(_parametersElementId);
        }

        private ElementPath BuildParameterPath(string id)
        {
            return PathFactory.Create(BuildParametersRootPath(), id);
        }
    }
}
