using System.Collections.Generic;

namespace SydaRio.DtmManager.Gui.ViewModel
{
  /// <summary>
  /// Nodes may nest, so lookups and removal take a scope that says whether only the root level or
  /// also descendants are searched.
  /// </summary>
  public interface INodesParent<TNodeType> where TNodeType : IPageSelectorNode
  {
    /// <summary>
    /// Represents all the descendent.
    /// </summary>
    IEnumerable<TNodeType> Nodes { get; }

    /// <summary>
    /// Gets node with a certain id associated from its node collection.
    /// </summary>
    /// <param name="nodeId">The node identifier.</param>
    /// <param name="searchScope">The search scope.</param>
    /// <returns>The specified node.</returns>
    TNodeType GetNode(string nodeId, NodeScope searchScope = NodeScope.Root);

    /// <summary>Adds the node to the specified parent, or to the root if no parent arguments.</summary>
    /// <param name="node">The node.</param>
    /// <param name="parentId">The parent identifier.</param>
    void AddNode(TNodeType node, string parentId = null);

    /// <summary>Removes the node from its node collection.</summary>
    /// <param name="nodeId">The node identifier.</param>
    /// <param name="searchScope">The search scope.</param>
    /// <returns>True if the node was removed, false otherwise</returns>
    bool RemoveNode(string nodeId, NodeScope searchScope = NodeScope.Root);

    /// <summary>Removes the node from its node collection.</summary>
    /// <param name="removeNode">The node.</param>
    /// <param name="searchScope">The search scope.</param>
    /// <returns>True if the node was removed, false otherwise</returns>
    bool RemoveNode(TNodeType removeNode, NodeScope searchScope = NodeScope.Root);

    /// <summary>
    /// Removes all nodes linked to this page.
    /// </summary>
    void ClearAllNodes();
  }
}
