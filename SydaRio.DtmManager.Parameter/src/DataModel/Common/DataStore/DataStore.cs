/*
 * Holds every node and value of a parameter model in two dictionaries keyed by path, and hands out
 * the element objects that callers then fill and link. Every add goes through CheckNewPath, so one
 * path names at most one element across both dictionaries. That is what lets Remove, GetElement
 * and GetElementType probe the two dictionaries one after the other without ambiguity. Remove and
 * Clear drop only the entries held here; the child and value lists inside each NodeElement are
 * left for the caller to update.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SydaRio.DtmManager.Parameter.DataModel.Common.DataStore
{
    /// <summary>
    /// Flat store of nodes and values keyed by path. It keeps no tree of its own: a parent lists
    /// its children and values in its NodeElement, and callers maintain those lists.
    /// </summary>
    internal class DataStore
    {
        /// <summary>
        /// Nodes and values are kept apart so the typed getters need only one lookup; CheckNewPath
        /// keeps a path from being a key in both.
        /// </summary>
        private readonly Dictionary<ElementPath, NodeElement> _nodes = new Dictionary<ElementPath, NodeElement>();
        private readonly Dictionary<ElementPath, ValueElement> _values = new Dictionary<ElementPath, ValueElement>();

        public NodeElement AddNode(ElementPath path, object tag, StorageClass storageClass)
        {
            // The check runs before the element is built, so a rejected path leaves the store
            // unchanged; for example, adding a value at /1 after a node at /1 throws
            // ArgumentException.
            CheckNewPath(path);
            var node = new NodeElement(path, tag, storageClass);
            _nodes.Add(path, node);
            return node;
        }

        public ValueElement AddValue(ElementPath path, object tag, StorageClass storageClass, Type type)
        {
            CheckNewPath(path);
            var value = new ValueElement(path, tag, storageClass, type);
            _values.Add(path, value);
            return value;
        }

        public void Remove(ElementPath path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            // Nodes are tried first and values only when no node was removed; that short-circuit
            // is enough because a path lives in at most one dictionary.
            if (!_nodes.Remove(path) && !_values.Remove(path))
            {
                throw new ArgumentException("No element exists at: " + path, "path");
            }
        }

        public void Clear()
        {
            _nodes.Clear();
            _values.Clear();
        }

        public bool TryGetNode(ElementPath path, out NodeElement node)
        {
            // Set to null first so a false result leaves node null, also for a null path, which is
            // answered here because Dictionary.TryGetValue throws on a null key.
            node = null;
            return path != null && _nodes.TryGetValue(path, out node);
        }

        public bool TryGetValue(ElementPath path, out ValueElement value)
        {
            value = null;
            return path != null && _values.TryGetValue(path, out value);
        }

        public NodeElement GetNode(ElementPath path)
        {
            NodeElement node;
            if (!TryGetNode(path, out node))
            {
                throw new ArgumentException("No node exists at: " + path, "path");
            }
            return node;
        }

        public ValueElement GetValue(ElementPath path)
        {
            ValueElement value;
            if (!TryGetValue(path, out value))
            {
                throw new ArgumentException("No value exists at: " + path, "path");
            }
            return value;
        }

        /// <summary>
        /// Values are looked up first, then GetNode is the fallback, which throws ArgumentException
        /// when the path is in neither dictionary.
        /// </summary>
        public Element GetElement(ElementPath path)
        {
            ValueElement value;
            if (TryGetValue(path, out value))
            {
                return value;
            }
            return GetNode(path);
        }

        public ElementType GetElementType(ElementPath path)
        {
            if (IsValidNodePath(path))
            {
                return ElementType.Node;
            }
            return IsValidValuePath(path) ? ElementType.Value : ElementType.Nothing;
        }

        public bool IsValidNodePath(ElementPath path)
        {
            return path != null && _nodes.ContainsKey(path);
        }

        public bool IsValidValuePath(ElementPath path)
        {
            return path != null && _values.ContainsKey(path);
        }

        public bool IsValidPath(ElementPath path)
        {
            return IsValidNodePath(path) || IsValidValuePath(path);
        }

        /// <summary>
        /// Returns false for a missing path and for a node path, since only value elements carry
        /// metadata.
        /// </summary>
        public bool IsValidMetadata(ElementPath valuePath, ushort metadataId)
        {
            ValueElement value;
            return TryGetValue(valuePath, out value) && value.ContainsMetadata(metadataId);
        }

        /// <summary>
        /// The For* methods walk a snapshot, so the action may add or remove elements.
        /// </summary>
        public void ForEachNode(Action<NodeElement> action)
        {
            foreach (var node in _nodes.Values.ToList())
            {
                action(node);
            }
        }

        public void ForEachValue(Action<ValueElement> action)
        {
            foreach (var value in _values.Values.ToList())
            {
                action(value);
            }
        }

        public void ForEachValuePath(PathAction action)
        {
            foreach (var path in _values.Keys.ToList())
            {
                action(path);
            }
        }

        /// <summary>
        /// Enforces the one-element-per-path rule across nodes and values; a null path is rejected
        /// before any lookup.
        /// </summary>
        private void CheckNewPath(ElementPath path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            if (IsValidPath(path))
            {
                throw new ArgumentException("Element with same ElementPath already exists: " + path, "path");
            }
        }
    }
}
