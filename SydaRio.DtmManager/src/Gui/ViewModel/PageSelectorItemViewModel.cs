/*
 * Models a selectable tree of pages: each PageSelectorItemViewModel holds a label, an optional
 * page view model and child nodes, and folds its page's and its visible children's
 * ParameterSummaryState into its own. PageSelectorViewModel owns the root collection, adds, finds
 * and removes nodes under a lock, and hooks every node, page and child collection recursively as
 * nodes enter the tree. It keeps one SelectedNode and lets the base class veto selection changes
 * in PageOrientedBlockMode. It re-aggregates the summary state, modified and invalid-value flags
 * from page notifications and raises plain events when they change, while removed subtrees are
 * unhooked, unregistered and disposed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Data;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.ParameterExposure;

namespace SydaRio.DtmManager.Gui.ViewModel
{
    /// <summary>
    /// ViewModel for a UI control which controls Selecting another Control.
    /// </summary>
    [DebuggerDisplay("{_label.TranslatedValue} [IsSelected={_isSelected}]")]
    public class PageSelectorItemViewModel : ViewModelElement, IPageSelectorNode,IDisposable
    {
        #region Fields

        /// <summary>
        /// Guards Dispose(bool) so its work runs once, however often Dispose is called.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Created on the first read of NodesView, not in the constructor.
        /// </summary>
        private ICollectionView _nodesView;
        private readonly IDtmUiViewModel _dtmUiViewModel;
        /// <summary>
        /// The token whose culture-change registration this node holds; the Label setter moves the
        /// registration and Dispose releases it.
        /// </summary>
        GuiResourceToken _label;
        private bool _isExpanded;
        private bool _isSelected;
        private bool _visible;
        /// <summary>
        /// The largest ParameterState of this node's own page and its visible direct children,
        /// written only through UpdateParameterSummaryState or the public setter.
        /// </summary>
        private ParameterState _parameterSummaryState;

        #endregion

        #region constructor

        /// <summary>
        /// Constructor for a nodes which has children or no need to have a page.
        /// </summary>
        /// <param name="label"></param>
        /// <param name="pageControlType"></param>
        /// <param name="pageViewModel"></param>
        /// <param name="dtmUiViewModel"></param>
        public PageSelectorItemViewModel(GuiResourceToken label, string id, Type pageControlType, PageViewModel pageViewModel, IDtmUiViewModel dtmUiViewModel)
        {
            // Checked first, so no handler is attached and no page is initialized when the
            // argument is missing.
            if (dtmUiViewModel == null)
                throw new ArgumentNullException("dtmUiViewModel");

            Id = id;
            // Nodes start visible, so the parent's NodesView filter shows them and summary
            // aggregation counts them until Visible is set to false.
            _visible = true;
            // Assigns the property using the ViewModel conventions i.e. 
            // rasing the PropertyChanged event
            Label = label;

            // The Label assignment above does not use this field, so assigning it after the label
            // is harmless.
            _dtmUiViewModel = dtmUiViewModel;

            PageControlType = pageControlType;
            PageViewModel = pageViewModel;
            // The collection and its handler exist before anyone can add children, so every child
            // added later is hooked by HandleNodeCollectionChanged.
            Nodes = new ObservableCollection<PageSelectorItemViewModel>();
            Nodes.CollectionChanged += HandleNodeCollectionChanged;

            // Nodes built with the three-argument constructor have no page; their summary state
            // then comes only from their children.
            if (PageViewModel != null)
            {
                // The handler is attached before Initialize, so a ParameterSummaryState change
                // raised during initialization already reaches this node. Nothing here computes an
                // initial summary; it stays at the field default until the page or a child
                // notifies.
                PageViewModel.PropertyChanged += HandlePageViewModelPropertyChanged;
                PageViewModel.Initialize(dtmUiViewModel);
            }
        }

        /// <summary>
        /// Constructor for a nodes which has some children
        /// </summary>
        /// <param name="label"></param>
        /// <param name="dtmUiViewModel"></param>
        public PageSelectorItemViewModel(GuiResourceToken label, string id, IDtmUiViewModel dtmUiViewModel)
            : this(label, id, null, null, dtmUiViewModel)
        {
        }
        #endregion

        #region properties

        /// <summary>
        /// Read by PageSelectorViewModel to check the OperationMode when it decides whether a
        /// selection change may be vetoed.
        /// </summary>
        internal IDtmUiViewModel DtmUiViewModel
        {
            get { return _dtmUiViewModel; }
        }
        /// <summary>
        /// UID of the Selector Tre Item
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// The Text which should be displayed for the Page
        /// </summary>
        public GuiResourceToken Label
        {
            get
            {

                return _label;
            }
            set
            {
                // The previous token is captured before SetProperty overwrites the field, so it
                // can be unregistered afterwards.
                GuiResourceToken oldLabel = _label;
                SetProperty(ref _label, value, PropertyNames.Label);

                // Registration moves only when the new label is non-null and differs from the old
                // one. The new token is registered before the old one is released. Assigning null
                // changes the field but leaves the previous token's registration as it was.
                if (_label != null && _label != oldLabel)
                {
                    _label.RegisterCurrentCultureChanged();

                    if (oldLabel != null)
                    {
                        oldLabel.UnRegisterCurrentCultureChanged();
                    }
                }
            }
        }

        /// <summary>
        /// is the node expanded
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                SetProperty(ref _isExpanded, value, PropertyNames.IsExpanded);
            }
        }

        /// <summary>
        /// Is the Page selected
        /// </summary>
        public bool IsSelected
        {
            get
            {

                return _isSelected;
            }
            set
            {
                // PageSelectorViewModel listens to the PropertyChanging raised for this name and
                // may set ChangingAccepted to false; UpdateIsSelectedDirectly is the route that
                // raises no PropertyChanging.
                SetProperty(ref _isSelected, value, PropertyNames.IsSelected);
            }
        }

        public bool Visible
        {
            get
            {
                return _visible;
            }
            set
            {
                // The literal matches PageSelectorViewModel.PropertyNames.Visible. Nothing in this
                // class re-runs the NodesView filter or UpdateParameterSummaryState when this
                // value changes; both read it only when they run next.
                SetProperty(ref _visible, value, "Visible");
            }
        }

        /// <summary>
        /// the summary state of all parameter controlls on all Sub-Nodes
        /// </summary>
        public ParameterState ParameterSummaryState
        {
            get
            {
                return _parameterSummaryState;

            }
            set
            {
                SetProperty(ref _parameterSummaryState, value, PropertyNames.ParameterSummaryState);
            }
        }

        /// <summary>
        /// the SubNodes of this tree node.
        /// </summary>
        internal ObservableCollection<PageSelectorItemViewModel> Nodes { get; private set; }
        /// <summary>
        /// The Type of the control which displays the parameters 
        /// for the nodes.
        /// </summary>
        public Type PageControlType { get; private set; }

        /// <summary>
        /// The ViewModel for the parameters of the nodes.
        /// </summary>
        public PageViewModel PageViewModel { get; private set; }

        /// <summary>
        /// Settable from inside the assembly.
        /// </summary>
        internal bool ProcessingIsSelected { get; set; }

        /// <summary>
        /// Get the view for the list of child nodes
        /// </summary>
        public ICollectionView NodesView
        {
            get
            {
                // CollectionViewSource.GetDefaultView returns the shared default view of Nodes, so
                // the filter set here applies to every binding that uses that default view.
                if (_nodesView == null)
                {
                    _nodesView = CollectionViewSource.GetDefaultView(Nodes);
                    // FilterSubItemViewModel hides children whose Visible is false; items that are
                    // not PageSelectorItemViewModel pass.
                    _nodesView.Filter = FilterSubItemViewModel;
                }

                return _nodesView;
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Method to unregister all event handlers
        /// </summary>
        public void Dispose()
        {
            // No finalizer is declared, so only the managed branch of Dispose(bool) ever does
            // work.
            Dispose(true);
        }

        /// <summary>
        /// Update the IsSelected property directly (no propertychanging)
        /// This should only be done by the commander.
        /// </summary>
        /// <param name="value"></param>
        public void UpdateIsSelectedDirectly(bool value)
        {
            // Writes the field without SetProperty, so no PropertyChanging is raised and the veto
            // in PageSelectorViewModel.HandleNodePropertyChanging is skipped. PropertyChanged is
            // still raised, even when the value is unchanged, so
            // PageSelectorViewModel.HandleNodePropertyChanged runs and, for true, makes this node
            // the SelectedNode.
            _isSelected = value;
            InvokePropertyChanged(PropertyNames.IsSelected);
        }

        /// <summary>
        /// Releases only this node's label registration and page view model; child nodes are
        /// disposed by PageSelectorViewModel, which walks the subtree itself. Event subscriptions
        /// on Nodes and on the page are left attached.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                if (_label != null)
                {
                    _label.UnRegisterCurrentCultureChanged();
                }

                if (PageViewModel != null)
                {
                    PageViewModel.Dispose();
                }
            }

            // Set on both branches, so a second call returns at once even if the first passed
            // false.
            _disposed = true;
        }

        /// <summary>
        /// Filter for the Hirachy List of the Page Selector
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        protected virtual bool FilterSubItemViewModel(object obj)
        {
            // Non-node items are kept; a node is kept only while Visible is true.
            PageSelectorItemViewModel spvm = obj as PageSelectorItemViewModel;
            return (spvm == null || spvm.Visible);
        }
        #endregion

        #region private

        /// <summary>
        /// Handler for Connecting items to Events when adding. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void HandleNodeCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Only Add and Remove are handled. Replace, Move and Reset notifications neither
            // attach nor detach the child handler and do not recompute the summary.
            if (args.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (object item in args.NewItems)
                {
                    PageSelectorItemViewModel spvm = item as PageSelectorItemViewModel;
                    if (spvm != null)
                    {
                        // Each added child reports its own ParameterSummaryState changes to this
                        // node through HandlePageSelectorItemViewModelPropertyChanged.
                        spvm.PropertyChanged += HandlePageSelectorItemViewModelPropertyChanged;
                        // remove not required here - when the ViewModel gets movedout of the list it either gets marked as deleted 
                        // or is getting removed doing so no logout of the PropertyChanged event is  required.

                    }
                }

                // Recomputed once after all added items are hooked, so a batch add causes a single
                // update.
                UpdateParameterSummaryState();
            }


            if (args.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (object item in args.OldItems)
                {
                    PageSelectorItemViewModel spvm = item as PageSelectorItemViewModel;

                    if (spvm != null)
                    {
                        // for logout purpose
                        spvm.PropertyChanged -= HandlePageSelectorItemViewModelPropertyChanged;
                        // Runs once per removed child inside the loop; the result after the last
                        // pass reflects the collection without any of the removed children.
                        UpdateParameterSummaryState();
                    }
                }
            }

        }

        /// <summary>
        /// logs out from the SummaryStateChanged of the page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void HandlePageViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only the page's ParameterSummaryState name triggers a recomputation; other page
            // property changes are ignored here.
            if (args.PropertyName == PageViewModel.PropertyNames.ParameterSummaryState)
            {
                UpdateParameterSummaryState();
            }
        }

        /// <summary>
        /// logs out from the SummaryStateChanged of the page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void HandlePageSelectorItemViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // The name is compared with the PageViewModel type's constant, the same one used for
            // the page's own notification. When it matches, this node recomputes, so a change can
            // climb the tree one parent per notification.
            if (args.PropertyName == PageViewModel.PropertyNames.ParameterSummaryState)
            {
                UpdateParameterSummaryState();
            }
        }

        /// <summary>
        /// Starts from Normal and takes the largest ParameterState by the enum's order. Example:
        /// own page Normal, visible children at states A &lt; B, a hidden child at C &gt; B gives
        /// B. A hidden child is skipped together with everything beneath it, since its own state
        /// already includes its descendants.
        /// </summary>
        private void UpdateParameterSummaryState()
        {
            ParameterState newState = ParameterState.Normal;
            // Without a page the node's own contribution is Normal, so a pure grouping node
            // reflects only its children.
            if (PageViewModel != null)
            {
                newState = PageViewModel.ParameterSummaryState;
            }

            foreach (var node in Nodes)
            {
                if (node.Visible)
                {
                    if (node.ParameterSummaryState > newState)
                    {
                        newState = node.ParameterSummaryState;
                    }
                }
            }

            // Assigning through the property notifies this node's parent, whose handler then
            // recomputes in turn.
            ParameterSummaryState = newState;
        }
        #endregion

        #region helpertyps
        /// <summary>
        /// Names used in this node's change notifications and matched by PageSelectorViewModel's
        /// handlers; renaming one changes which handlers react.
        /// </summary>
        internal static class PropertyNames
        {
            public const string Label = "Label";
            public const string PageControlType = "PageControlType";
            public const string PageViewModel = "PageViewModel";
            public const string IsSelected = "IsSelected";
            public const string IsExpanded = "IsExpanded";
            public const string ParameterSummaryState = "ParameterSummaryState";
        }
        #endregion

        
    }

    /// <summary>
    /// Provides the view and view model logic for a page selector control 
    /// </summary>
    public class PageSelectorViewModel : SelectorViewModelBase, IPageSelector, INodesParent<PageSelectorItemViewModel>, IDisposable
    {
        #region Fields

        /// <summary>
        /// Guards Dispose(bool) so the tree is disposed once.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Created on the first read of NodesView over the root collection.
        /// </summary>
        private ICollectionView _nodesView;

        private bool _visible;

        /// <summary>
        /// The one node treated as current. It is normally maintained through SetSelectedNode and
        /// RefreshSelectedNode, but ShowInitialUploadPage can point it at a node outside the tree.
        /// </summary>
        private IPageSelectorNode _selectedNode;
        /// <summary>
        /// Serializes GetNode, AddNode, RemoveNode and ClearAllNodes. The event handlers and
        /// Iterate do not take it.
        /// </summary>
        private readonly object _nodesLock = new object();

        /// <summary>
        /// Only the root nodes; deeper nodes live in each node's Nodes collection.
        /// </summary>
        private ObservableCollection<PageSelectorItemViewModel> _nodes;


        #endregion

        #region constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dtmUiViewModel"></param>
        public PageSelectorViewModel(IDtmUiViewModel dtmUiViewModel, OperationMode operationMode)
            : base(dtmUiViewModel, operationMode)
        {
            // The root collection gets the same handler that ConnectEventHandlers later attaches
            // to every node's Nodes, so changes at any depth go through
            // HandleNodesCollectionChanged.
            _nodes = new ObservableCollection<PageSelectorItemViewModel>();

            _nodes.CollectionChanged += HandleNodesCollectionChanged;


            // Aggregate flags start at their neutral values; they are recomputed only when a page
            // reports a change.
            ParameterSummaryState = ParameterState.Normal;
            IsModified = false;
            _visible = true;

        }
        #endregion

        #region events
        /// <summary>
        /// Event to notify outside that a new item has been selected
        /// </summary>
        public event EventHandler SelectedNodeChanged;

        /// <summary>
        /// Event to notify outside that the parameter summary state has changed
        /// </summary>
        public event EventHandler ParameterSummaryStateChanged;

        /// <summary>
        /// Event to notify outside that the modified state has changed
        /// </summary>
        public event EventHandler IsModifiedChanged;

        /// <summary>
        /// Event to notify outside that the invalid value state has changed
        /// </summary>
        public event EventHandler HasInvalidValueChanged;

        #endregion

        #region properties

        /// <summary>
        /// Get the view for the Hierachical List
        /// </summary>
        public ICollectionView NodesView
        {
            get
            {
                if (_nodesView == null)
                {
                    _nodesView = CollectionViewSource.GetDefaultView(_nodes);
                    // Hides roots whose Visible is false, using the same rule as the item-level
                    // filter.
                    _nodesView.Filter = FilterSubItemViewModel;
                }

                return _nodesView;
            }
        }

        /// <summary>
        /// The selected node for example item or parameter. 
        /// </summary>
        public IPageSelectorNode SelectedNode
        {
            get { return _selectedNode; }
            // Setting the property directly neither changes any node's IsSelected nor raises
            // SelectedNodeChanged; SetSelectedNode does both.
            set { SetProperty(ref _selectedNode, value, PropertyNames.SelectedNode); }
        }

        public IPageSelectorNode GetActiveNode()
        {
            return _selectedNode;
        }

        /// <summary>
        /// Points SelectedNode at the given node without touching IsSelected flags in the tree, so
        /// the tree's selection is kept for DestroyInitialUploadPage.
        /// </summary>
        public void ShowInitialUploadPage(IPageSelectorNode initialUploadPage)
        {
            SelectedNode = initialUploadPage;
        }

        public void DestroyInitialUploadPage()
        {
            // Re-derives SelectedNode from the IsSelected flags in the tree. Because SelectedNode
            // still holds the upload page, the value found differs and SelectedNodeChanged is
            // raised, with null if no node in the tree is selected.
            RefreshSelectedNode();
        }

        /// <summary>
        /// the summary state of all parameter controlls on all Sub-Nodes
        /// </summary>
        public ParameterState ParameterSummaryState { get; private set; }

        /// <summary>
        /// Indicates whether at least one page in the selector tree is modified. 
        /// </summary>
        public bool IsModified { get; private set; }

        /// <summary>
        /// True only when the current SelectedNode has a page that reports IsModified; recomputed
        /// together with IsModified.
        /// </summary>
        public bool SelectedPageIsModified { get; private set; }

        /// <summary>
        /// Indicates whether at least one page in the selector tree had been provided with invalid Data (like invalid Numbers or Short structure violation)
        /// The Flag can be reset by the next try of download parameters (not by a next upload or calculation)
        /// </summary>
        public bool HasInvalidValue { get; private set; }

        /// <summary>
        /// Indicates whether the current page (SelectedNode) has ivalid data. 
        /// This is handy, for that the guy does not need to navigate to the other pages 
        /// in order to rectify wiht problems.
        /// </summary>
        public bool SelectedPageHasInvalidValue { get; private set; }

        /// <summary>
        /// Indicates whether the PageSelector List should be visible or hidden
        /// </summary>
        public bool Visible
        {
            get
            {

                return _visible;
            }
            set
            {
                SetProperty(ref _visible, value, PropertyNames.Visible);
            }
        }


        #endregion

        #region methods

        /// <summary>
        /// Iterate a function across all Selectortreenodes
        /// </summary>
        /// <param name="func"></param>
        public void Iterate(Action<IPageSelectorNode, object> func, object state)
        {
            // Walks every node depth first, parent before children, including hidden nodes. The
            // caller's action is accepted where an action over PageSelectorItemViewModel is
            // expected, through delegate contravariance. No lock is taken.
            Iterate(_nodes, func, state);
        }

        /// <summary>
        /// Exposes the root collection itself, not a copy.
        /// </summary>
        IEnumerable<PageSelectorItemViewModel> INodesParent<PageSelectorItemViewModel>.Nodes
        {
            get { return _nodes; }
        }
        /// <summary>
        /// searchScope is tested as bit flags. With only the Root bit, the roots alone are
        /// searched. With the Descendent bit, each root's subtree below the root is searched depth
        /// first. When both bits are set, the roots are checked before any descendant.
        /// </summary>
        public PageSelectorItemViewModel GetNode(string targetNodeId, NodeScope searchScope = NodeScope.Root)
        {
            if (String.IsNullOrEmpty(targetNodeId))
            {
                throw new ArgumentException("The argument 'targetNodeId' can't be null or empty.", "targetNodeId");
            }

            PageSelectorItemViewModel targetNode = null;
            int scopeValue = Convert.ToInt32(searchScope);

            lock (_nodesLock)
            {
                if ((scopeValue & (int)NodeScope.Root) == (int)NodeScope.Root)
                {
                    // Ids are not checked for uniqueness, so the first root with a matching Id
                    // wins.
                    targetNode = _nodes.FirstOrDefault(node => node.Id == targetNodeId);
                    if (targetNode != null)
                    {
                        return targetNode;
                    }
                }

                if ((scopeValue & (int)NodeScope.Descendent) == (int)NodeScope.Descendent)
                {
                    foreach (PageSelectorItemViewModel node in _nodes)
                    {
                        // The search starts at the root's children, so a root itself is found only
                        // through the Root bit.
                        targetNode = GetNode(node.Nodes, targetNodeId);
                        if (targetNode != null)
                        {
                            break;
                        }
                    }
                }
            }

            return targetNode;
        }

        /// <summary>
        /// A null or empty parentId adds the node as a root. Otherwise the parent is looked up
        /// anywhere in the tree, roots included, and an unknown parentId throws.
        /// </summary>
        public void AddNode(PageSelectorItemViewModel node, string parentId = null)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            lock (_nodesLock)
            {
                // Only the new node's own IsSelected flag is compared with the existing tree;
                // selected descendants it already carries are left to RefreshSelectedNode after
                // insertion.
                if (CheckDoubleSelected(node))
                {
                    throw new ArgumentException("The added node should not be selected, because a node has already been selected.");
                }

                if (String.IsNullOrEmpty(parentId))
                {
                    // Adding raises CollectionChanged, whose handler hooks the node and its
                    // subtree and then re-resolves the selection.
                    _nodes.Add(node);
                }
                else
                {
                    PageSelectorItemViewModel rootNode = GetNode(_nodes, parentId);
                    if (rootNode == null)
                    {
                        throw new ArgumentException("Invalid parent Id.", parentId);
                    }

                    // This add notifies both the parent's own summary handler and
                    // HandleNodesCollectionChanged, which ConnectEventHandlers attached to the
                    // parent's Nodes when the parent entered the tree.
                    rootNode.Nodes.Add(node);
                }
            }
        }

        /// <summary>
        /// Finds the target like GetNode and removes it. A root match under the Root bit is removed
        /// at once; otherwise the node found among descendants is handed to the overload below with
        /// the same scope, and null there gives false.
        /// </summary>
        public bool RemoveNode(string targetNodeId, NodeScope searchScope = NodeScope.Root)
        {
            if (String.IsNullOrEmpty(targetNodeId))
            {
                throw new ArgumentException("The argument 'targetNodeId' can't be null or empty.", "targetNodeId");
            }

            PageSelectorItemViewModel selectorItem = null;
            int scopeValue = Convert.ToInt32(searchScope);

            lock (_nodesLock)
            {
                if ((scopeValue & (int)NodeScope.Root) == (int)NodeScope.Root)
                {
                    selectorItem = _nodes.FirstOrDefault(node => node.Id == targetNodeId);
                    if (selectorItem != null)
                    {
                        // The removal notification unhooks, unregisters and disposes the removed
                        // subtree.
                        _nodes.Remove(selectorItem);
                        return true;
                    }
                }

                if ((scopeValue & (int)NodeScope.Descendent) == (int)NodeScope.Descendent)
                {
                    foreach (PageSelectorItemViewModel node in _nodes)
                    {
                        selectorItem = GetNode(node.Nodes, targetNodeId);
                        if (selectorItem != null)
                        {
                            break;
                        }
                    }
                }

                // The overload takes the same lock again; C# lock is reentrant on the owning
                // thread, so this does not block.
                return RemoveNode(selectorItem, searchScope);
            }
        }

        /// <summary>
        /// Returns false for null or when the node is found in no searched collection.
        /// </summary>
        public bool RemoveNode(PageSelectorItemViewModel targetTreeNode, NodeScope searchScope = NodeScope.Root)
        {
            bool removeResult = false;

            if (targetTreeNode == null)
            {
                return false;
            }

            int scopeValue = Convert.ToInt32(searchScope);

            lock (_nodesLock)
            {
                if ((scopeValue & (int)NodeScope.Root) == (int)NodeScope.Root)
                {
                    // Under the Root bit a direct root match is removed first; when it is not a
                    // root, the Descendent bit decides whether the subtree is searched.
                    if (_nodes.Remove(targetTreeNode))
                    {
                        return true;
                    }
                }

                if ((scopeValue & (int)NodeScope.Descendent) == (int)NodeScope.Descendent)
                {
                    foreach (PageSelectorItemViewModel node in _nodes)
                    {
                        // Each root's subtree is searched depth first and the loop stops at the
                        // first successful removal.
                        removeResult = RemoveChildNodeRecursively(node, targetTreeNode);
                        if (removeResult)
                        {
                            break;
                        }
                    }
                }
            }

            return removeResult;
        }

        /// <summary>
        /// Method to unregister all event handlers
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Handlers are detached from every node and subtree first. Clear then raises a Reset
        /// notification, which HandleNodesCollectionChanged does not act on, so the cleared nodes
        /// are not unregistered or disposed here and SelectedNode keeps its value.
        /// </summary>
        public void ClearAllNodes()
        {
            lock (_nodesLock)
            {
                foreach (PageSelectorItemViewModel node in _nodes)
                {
                    ConnectEventHandlers(node, false);
                }

                _nodes.Clear();
            }
        }

        /// <summary>
        /// Disposes each root and then every descendant through Iterate. Handlers stay attached and
        /// the collections are not cleared.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                if (_nodes != null)
                {
                    foreach (PageSelectorItemViewModel selectorItem in _nodes)
                    {
                        selectorItem.Dispose();

                        if (selectorItem.Nodes != null)
                        {
                            Iterate(selectorItem.Nodes, (nodeItem, obj) =>
                            {
                                nodeItem.Dispose();
                            }, null);
                        }
                    }
                }
            }

            _disposed = true;
        }

        /// <summary>
        /// When the change is accepted, the old node's flag is cleared and the target's set through
        /// UpdateIsSelectedDirectly, so neither raises PropertyChanging and
        /// HandleNodePropertyChanging is not re-entered. The target's PropertyChanged for true then
        /// reaches HandleNodePropertyChanged, which makes it the SelectedNode. Nodes that are not
        /// PageSelectorItemViewModel are left alone.
        /// </summary>
        protected override void UpdateSelectedPage(SelectedNodeChangingEventArgs result)
        {
            if (result == null)
            {
                return;
            }

            PageSelectorItemViewModel currSelectorRootNode = result.CurrentSelectorItem as PageSelectorItemViewModel;
            PageSelectorItemViewModel targetSelectorRootNode = result.TargetSelectorItem as PageSelectorItemViewModel;

            if (result.ChangingAccepted)
            {

                if (currSelectorRootNode != null)
                {
                    currSelectorRootNode.UpdateIsSelectedDirectly(false);
                }

                if (targetSelectorRootNode != null)
                {
                    targetSelectorRootNode.UpdateIsSelectedDirectly(true);
                }
            }
        }

        #endregion

        #region private

        /// <summary>
        /// Tries the direct children first, then each child's subtree in order, stopping at the
        /// first removal. Example: parent P with children C1 (holding X) and C2 gives a failed
        /// direct remove, then success inside C1, and C2 is not searched.
        /// </summary>
        private bool RemoveChildNodeRecursively(PageSelectorItemViewModel parentNode, PageSelectorItemViewModel removeNode)
        {
            bool removeResult = parentNode.Nodes.Remove(removeNode);

            if (removeResult)
            {
                return true;
            }

            foreach (PageSelectorItemViewModel node in parentNode.Nodes)
            {
                removeResult = RemoveChildNodeRecursively(node, removeNode);
                if (removeResult)
                {
                    break;
                }
            }

            return removeResult;
        }

        private void HandleSelectedNodeChanging(SelectedNodeChangingEventArgs e)
        {
            // The base class's ProcessBeforePageChange decides whether the switch from the current
            // node to the target is allowed; its answer becomes the verdict.
            bool selectNewItem = ProcessBeforePageChange(e.CurrentSelectorItem, e.TargetSelectorItem);
            e.ChangingAccepted = selectNewItem;
        }



        /// <summary>
        /// Filter for the Hirachy List of the Page Selector
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        protected virtual bool FilterSubItemViewModel(object obj)
        {
            PageSelectorItemViewModel spvm = obj as PageSelectorItemViewModel;
            // Non-node items are kept; a node is kept only while Visible is true.
            return (spvm == null || spvm.Visible);
        }



        #region node selection helper methods

        /// <summary>
        /// Check whether the added node is selected and there are more than one selected node now 
        /// in the list.
        /// </summary>
        /// <param name="nodeAdded"></param>
        /// <returns></returns>
        private bool CheckDoubleSelected(PageSelectorItemViewModel nodeAdded)
        {
            // Called only before the node is inserted, so any selected node already in the tree
            // means the new one would be a second selection.
            bool isDoubleSelected = false;
            if (!nodeAdded.IsSelected)
            {
                return false;
            }

            // The whole tree is walked even after a match, so cost grows with tree size.
            Iterate((nodeItem, obj) =>
            {
                PageSelectorItemViewModel item = nodeItem as PageSelectorItemViewModel;

                if (item != null && item.IsSelected)
                {
                    isDoubleSelected = true;
                }
            }, null);

            return isDoubleSelected;
        }

        /// <summary>
        /// Pre-order, depth first: each node is passed to func before its children.
        /// </summary>
        private void Iterate(IEnumerable<PageSelectorItemViewModel> nodes, Action<PageSelectorItemViewModel, object> func, object state)
        {
            foreach (PageSelectorItemViewModel node in nodes)
            {
                func(node, state);
                if (node.Nodes != null && node.Nodes.Count > 0)
                {
                    Iterate(node.Nodes, func, state);
                }
            }
        }

        /// <summary>
        /// Each node is checked before its subtree, and the whole subtree before the next sibling.
        /// Example: roots A (children A1, A2) and B; searching for A2 visits A, A1, A2 and never
        /// reaches B.
        /// </summary>
        private PageSelectorItemViewModel GetNode(IEnumerable<PageSelectorItemViewModel> nodesCollection, string nodeId)
        {
            PageSelectorItemViewModel result = null;

            foreach (PageSelectorItemViewModel node in nodesCollection)
            {
                result = node.Id == nodeId ? node : GetNode(node.Nodes, nodeId);

                if (result != null)
                {
                    break;
                }
            }

            return result;
        }
        #endregion

        #region notification methods
        /// <summary>
        /// Attached to the root collection and, through ConnectEventHandlers, to every node's
        /// Nodes, so additions and removals at any depth arrive here.
        /// </summary>
        private void HandleNodesCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (args.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (object item in args.NewItems)
                {
                    PageSelectorItemViewModel selectorItem = item as PageSelectorItemViewModel;

                    if (selectorItem != null)
                    {
                        // Hooks the new node together with any descendants it already carries.
                        ConnectEventHandlers(selectorItem, true);
                    }
                }

                // After adding, the first selected node in tree order becomes SelectedNode and any
                // further selected nodes are cleared.
                RefreshSelectedNode();
            }

            if (args.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (object item in args.OldItems)
                {
                    PageSelectorItemViewModel selectorItem = item as PageSelectorItemViewModel;

                    if (selectorItem != null)
                    {
                        // remove the event handlers
                        ConnectEventHandlers(selectorItem, false);
                        // Handlers are detached before the pages are unregistered and the subtree
                        // disposed, so notifications raised by those steps no longer reach this
                        // view model.
                        UnRegisterPage(selectorItem);
                        // remove all states from the tree element which has been deleted
                        DisposeNode(selectorItem);
                    }
                }

                // The removed nodes are no longer in the tree, so a removed selected node is
                // replaced by another selected node or by null.
                RefreshSelectedNode();
            }

        }

        /// <summary>
        /// Connects or disconnects from property changing and property change events
        /// </summary>
        /// <param name="selectorItem"></param>
        /// <param name="connect"></param>
        private void ConnectEventHandlers(PageSelectorItemViewModel selectorItem, bool connect)
        {
            // Attaches or detaches, on the node and on its page, the same handlers, then recurses
            // into the children.
            if (connect)
            {
                selectorItem.PropertyChanging += HandleNodePropertyChanging;
                selectorItem.PropertyChanged += HandleNodePropertyChanged;

                if (selectorItem.PageViewModel != null)
                {
                    // The page's PropertyChanged goes to the same handler as the node's;
                    // HandleNodePropertyChanged tells them apart by sender type.
                    selectorItem.PageViewModel.PropertyChanged += HandleNodePropertyChanged;
                    selectorItem.PageViewModel.ParameterControlsStateChanged += HandleParameterControlsStateChanged;
                }
            }
            else
            {
                selectorItem.PropertyChanging -= HandleNodePropertyChanging;
                selectorItem.PropertyChanged -= HandleNodePropertyChanged;

                if (selectorItem.PageViewModel != null)
                {
                    selectorItem.PageViewModel.PropertyChanged -= HandleNodePropertyChanged;
                    selectorItem.PageViewModel.ParameterControlsStateChanged -= HandleParameterControlsStateChanged;
                }
            }

            // Recursion gives the whole subtree the same treatment, so a subtree added or removed
            // in one step is handled at every depth.
            foreach (PageSelectorItemViewModel subItem in selectorItem.Nodes)
            {
                ConnectEventHandlers(subItem, connect);
            }

            // The child collection is hooked last, after its existing items have been handled.
            if (connect)
            {
                selectorItem.Nodes.CollectionChanged += HandleNodesCollectionChanged;
            }
            else
            {
                selectorItem.Nodes.CollectionChanged -= HandleNodesCollectionChanged;
            }
        }

        /// <summary>
        /// Dispose all nodes from a tree item recursively
        /// </summary>
        /// <param name="node"></param>
        private void DisposeNode(PageSelectorItemViewModel node)
        {
            // The node is disposed before its children; each node's Dispose handles only its own
            // label and page.
            node.Dispose();

            foreach (var subNode in node.Nodes)
            {
                DisposeNode(subNode);
            }
        }

        private void UnRegisterPage(PageSelectorItemViewModel selectorItem)
        {
            if (selectorItem.PageViewModel != null)
            {
                // Every page in the removed subtree is unregistered, parents before children.
                selectorItem.PageViewModel.UnRegisterPage();
            }

            foreach (PageSelectorItemViewModel subItem in selectorItem.Nodes)
            {
                UnRegisterPage(subItem);
            }
        }

        /// <summary>
        /// Handles only IsSelected changes carrying ViewModelElementChangingEventArgs. Outside
        /// PageOrientedBlockMode every change is accepted. In that mode the new value is not
        /// inspected, so a request on SelectedNode itself, including deselecting it, is rejected,
        /// and a request on any other node, even setting false, goes through
        /// ProcessBeforePageChange.
        /// </summary>
        private void HandleNodePropertyChanging(object sender, PropertyChangingEventArgs args)
        {
            if ((sender is PageSelectorItemViewModel) && (args.PropertyName == PageSelectorItemViewModel.PropertyNames.IsSelected))
            {
                PageSelectorItemViewModel targetSelectorItem = (PageSelectorItemViewModel)sender;
                ViewModelElementChangingEventArgs changingEventArgs = args as ViewModelElementChangingEventArgs;
                if (changingEventArgs != null)
                {
                    if (targetSelectorItem.DtmUiViewModel.OperationMode != OperationMode.PageOrientedBlockMode)
                    {
                        changingEventArgs.ChangingAccepted = true;
                        return;
                    }

                    if (targetSelectorItem == SelectedNode)
                    {
                        // no need for change
                        changingEventArgs.ChangingAccepted = false;
                        return;
                    }

                    // CurrentSelectorItem can be a node outside the tree, such as the page set by
                    // ShowInitialUploadPage.
                    SelectedNodeChangingEventArgs selectedNodeChangingEventArgs = new SelectedNodeChangingEventArgs
                    {
                        CurrentSelectorItem = SelectedNode,
                        TargetSelectorItem = targetSelectorItem
                    };

                    HandleSelectedNodeChanging(selectedNodeChangingEventArgs);

                    PageSelectorItemViewModel prevSelectedItem = SelectedNode as PageSelectorItemViewModel;

                    if (selectedNodeChangingEventArgs.ChangingAccepted)
                    {
                        // On acceptance the previous node is cleared directly, so it raises no
                        // PropertyChanging of its own while the target's change is still pending.
                        if (prevSelectedItem != null
                            && prevSelectedItem.IsSelected)
                            prevSelectedItem.UpdateIsSelectedDirectly(false);
                    }

                    // The verdict is handed back to the changing args, which the code raising
                    // PropertyChanging reads.
                    changingEventArgs.ChangingAccepted = selectedNodeChangingEventArgs.ChangingAccepted;
                }
            }
        }

        /// <summary>
        /// Forwards the change to every other page in the tree, hidden nodes included; pages whose
        /// PageId equals the sender's are skipped.
        /// </summary>
        private void HandleParameterControlsStateChanged(PageViewModel sender, ParameterControlsState.ParameterControlsStateChangedEventArgs e)
        {
            Iterate(
                (pageSelectorNode, state) =>
                {
                    PageViewModel pageVm = pageSelectorNode.PageViewModel;
                    if (pageVm != null)
                    {
                        if (pageVm.PageId != sender.PageId)
                        {
                            pageSelectorNode.PageViewModel.HandleOtherPageParameterControlsStateChanged(sender, e);
                        }
                    }
                }
                , null);
        }

        /// <summary>
        /// Receives notifications from both nodes and pages, because ConnectEventHandlers attaches
        /// this handler to each.
        /// </summary>
        private void HandleNodePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // object is type of PageSelectorItemViewModel
            if (sender is PageSelectorItemViewModel)
            {
                if (args.PropertyName == PageSelectorItemViewModel.PropertyNames.IsSelected)
                {
                    PageSelectorItemViewModel targetSelectorItem = (PageSelectorItemViewModel)sender;
                    // Only a node becoming selected is acted on; a node losing selection leaves
                    // SelectedNode unchanged.
                    if (targetSelectorItem.IsSelected)
                    {
                        //flag as the only one selected nodes
                        SetSelectedNode(targetSelectorItem);
                    }
                }
            }

            // Each page notification triggers a full-tree recomputation of the matching flag.
            if (sender is PageViewModel)
            {
                if (args.PropertyName == PageViewModel.PropertyNames.ParameterSummaryState)
                {
                    RefreshParameterSummaryState();
                }

                if (args.PropertyName == PageViewModel.PropertyNames.IsModified)
                {
                    RefreshIsModified();
                }

                if (args.PropertyName == PageViewModel.PropertyNames.HasInvalidValue)
                {
                    RefreshHasInvalidValue();
                }
            }
        }

        /// <summary>
        /// Sets the Selected Node and cleans the other nodes
        /// </summary>
        /// <param name="node"></param>
        private void SetSelectedNode(PageSelectorItemViewModel node)
        {
            // SelectedNode is assigned before IsSelected is set, so the notifications raised by
            // that assignment find node equal to SelectedNode and stop, and re-entering this
            // method does nothing.
            if (node != SelectedNode)
            {
                SelectedNode = node;
                if (node != null)
                {
                    node.IsSelected = true;
                }

                // Raised only when SelectedNode actually changes, including a change to null.
                RaiseSelectedNodeChanged();
            }
        }

        private void RaiseSelectedNodeChanged()
        {
            // The delegate is copied before the null check, so a handler removed on another thread
            // between the check and the call cannot cause a null dereference.
            var propertyChanged = SelectedNodeChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, EventArgs.Empty);
            }
        }

        private void RaiseParameterSummaryStateChanged()
        {
            var propertyChanged = ParameterSummaryStateChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, EventArgs.Empty);
            }
        }

        private void RaiseIsModifiedChanged()
        {
            var propertyChanged = IsModifiedChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, EventArgs.Empty);
            }
        }



        private void RaiseHasInvalidValueChanged()
        {
            var propertyChanged = HasInvalidValueChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Example: roots A (selected) and B with child B1 (selected) give the list [A, B1]; A
        /// becomes SelectedNode and B1 is cleared. With no selected node, SelectedNode becomes
        /// null.
        /// </summary>
        private void RefreshSelectedNode()
        {
            List<PageSelectorItemViewModel> foundSelectedNodes = new List<PageSelectorItemViewModel>();
            FindSelectedNodes(_nodes, foundSelectedNodes);

            // no selected nodes found
            if (foundSelectedNodes.Count == 0)
            {
                SetSelectedNode(null);
                return;
            }

            // the first selected node is set as selected node
            // the others should be unselected
            if (foundSelectedNodes.Count > 0)
            {
                SetSelectedNode(foundSelectedNodes[0]);

                for (int i = 1; i < foundSelectedNodes.Count; ++i)
                {
                    // Cleared through the property, so PropertyChanging is raised and, in
                    // PageOrientedBlockMode, HandleNodePropertyChanging treats it as a page change
                    // request.
                    foundSelectedNodes[i].IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Pre-order, hidden nodes included, so the list follows tree order and its first entry is
        /// the topmost, leftmost selected node.
        /// </summary>
        private void FindSelectedNodes(IEnumerable<PageSelectorItemViewModel> nodes, List<PageSelectorItemViewModel> selectedNodes)
        {
            foreach (PageSelectorItemViewModel node in nodes)
            {
                if (node.IsSelected)
                {
                    selectedNodes.Add(node);
                }

                if (node.Nodes != null && node.Nodes.Count > 0)
                {
                    FindSelectedNodes(node.Nodes, selectedNodes);
                }
            }
        }

        /// <summary>
        /// Iterate across all children and update the Summary state according to that
        /// </summary>
        private void RefreshParameterSummaryState()
        {
            // The aggregate is rebuilt from the pages over the whole tree and the event is raised
            // only when the result differs from the previous value.
            ParameterState prevState = ParameterSummaryState;
            ParameterSummaryState = GetParameterSummaryState(_nodes);

            if (ParameterSummaryState != prevState)
            {
                RaiseParameterSummaryStateChanged();
            }
        }

        /// <summary>
        /// Iterate across all children and update the Modified state according to that
        /// </summary>
        private void RefreshIsModified()
        {
            // Both the tree-wide flag and the flag for the selected page are recomputed, and one
            // event covers a change in either.
            bool prevState = IsModified;
            IsModified = GetIsModifiedState(_nodes);


            bool prevSelectedPageState = SelectedPageIsModified;
            SelectedPageIsModified = GetSelectedPageIsModifiedState();

            if ((IsModified != prevState) || (SelectedPageIsModified != prevSelectedPageState))
            {
                RaiseIsModifiedChanged();
            }
        }

        /// <summary>
        /// Iterate across all children and update the HasInvalidValue state according to that
        /// </summary>
        private void RefreshHasInvalidValue()
        {
            // As with IsModified, both flags are recomputed and one event covers a change in
            // either.
            bool prevState = HasInvalidValue;
            HasInvalidValue = GetHasInvalidValueState(_nodes);

            bool prevSelectedPageState = SelectedPageHasInvalidValue;
            SelectedPageHasInvalidValue = GetSelectedPageHasInvalidValueState();

            if ((HasInvalidValue != prevState) || (SelectedPageHasInvalidValue != prevSelectedPageState))
            {
                RaiseHasInvalidValueChanged();
            }
        }


        /// <summary>
        /// Traverse a branch of the tree summing the ParameterSummaryStates of the child nodes
        /// </summary>
        /// <param name="nodes"></param>
        /// <returns></returns>
        private ParameterState GetParameterSummaryState(IEnumerable<PageSelectorItemViewModel> nodes)
        {
            // Reads each page's state directly, not the nodes' own ParameterSummaryState. A hidden
            // node's page is skipped but its children are still visited, unlike the item-level
            // aggregation, which drops a hidden child's whole subtree. Example: visible root page
            // Normal, hidden child page X, visible grandchild page Y gives Y, with X not counted.
            ParameterState newState = ParameterState.Normal;

            foreach (var node in nodes)
            {
                if (node.PageViewModel != null
                    && node.Visible
                    && node.PageViewModel.ParameterSummaryState > newState)
                {
                    newState = node.PageViewModel.ParameterSummaryState;
                }

                if (node.Nodes != null && node.Nodes.Count > 0)
                {
                    ParameterState childNodesState = GetParameterSummaryState(node.Nodes);
                    if (childNodesState > newState)
                    {
                        newState = childNodesState;
                    }
                }
            }

            return newState;
        }

        /// <summary>
        /// Traverse the tree with the nodes to see if any node has set the Modified flag 
        /// The nodes are traversed depth first
        /// </summary>
        /// <param name="nodes"></param>
        /// <returns></returns>
        private bool GetIsModifiedState(IEnumerable<PageSelectorItemViewModel> nodes)
        {
            // Visibility is not checked, so a modified page on a hidden node still counts. The
            // search returns true at the first modified page found.
            foreach (var node in nodes)
            {
                if (node.PageViewModel != null
                        && node.PageViewModel.IsModified)
                {
                    return true;
                }

                if (node.Nodes != null && node.Nodes.Count > 0)
                {
                    bool isModified = GetIsModifiedState(node.Nodes);
                    if (isModified)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Check whether the currently selected page is modified
        /// </summary>
        /// <returns></returns>
        private bool GetSelectedPageIsModifiedState()
        {
            // No selected node counts as not modified.
            if (SelectedNode == null)
            {
                return false;
            }

            if (SelectedNode.PageViewModel != null
                && SelectedNode.PageViewModel.IsModified)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Traverse the tree with the nodes to see if any node has set the HasInvalidValue flag 
        /// A node is only part of traversing if it is visible.
        /// The nodes are traversed depth first
        /// </summary>
        /// <param name="nodes"></param>
        /// <returns></returns>
        private bool GetHasInvalidValueState(IEnumerable<PageSelectorItemViewModel> nodes)
        {
            // A hidden node's page is skipped, but its children are still searched; the search
            // returns true at the first visible page with an invalid value.
            foreach (var node in nodes)
            {
                if (node.PageViewModel != null
                    && node.Visible
                    && node.PageViewModel.HasInvalidValue)
                {
                    return true;
                }

                if (node.Nodes != null && node.Nodes.Count > 0)
                {
                    bool containsInvalidValue = GetHasInvalidValueState(node.Nodes);
                    if (containsInvalidValue)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Like the tree-wide check, a hidden selected node counts as having no invalid value.
        /// </summary>
        private bool GetSelectedPageHasInvalidValueState()
        {
            if (SelectedNode == null)
            {
                return false;
            }

            if (SelectedNode.PageViewModel != null
                && SelectedNode.Visible
                && SelectedNode.PageViewModel.HasInvalidValue)
            {
                return true;
            }

            return false;
        }
        #endregion

        #endregion

        #region helpertyps
        /// <summary>
        /// Property names this class raises for its own bindable properties.
        /// </summary>
        public static class PropertyNames
        {
            public const string Visible = "Visible";
            public const string SelectedNode = "SelectedNode";
        }
        #endregion
    }
}
