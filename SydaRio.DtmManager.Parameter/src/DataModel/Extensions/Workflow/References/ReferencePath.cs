using System;
using System.Linq;
using System.Text;
using SydaRio.DtmManager.Parameter.DataModel.Common;

namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Workflow.References
{
    /// <summary>
    /// A Path that can contain IndirectionPaths.
    /// A path is a is a sequence of ElementPaths.
    /// Every element path can be marked as being indirect. This is useful when 
    /// the ReferencePath should be interpreted as reference to somewhere else.
    /// Thus paths can be chained: Parents can point to children wheter indirect
    /// or not. Also a path can point to another path.
    /// </summary>
    public class ReferencePath
    {
        /// <summary>
        /// _parent is null only for EmptyPath. Every other instance gets EmptyPath as its parent
        /// when null is passed.
        /// </summary>
        readonly ReferencePath _parent;
        readonly ElementPath _path;
        readonly bool _isIndirection;
        
        /// <summary>
        /// Singleton class for EmptyPath implementation of ReferencePath class.
        /// </summary>
        public static readonly ReferencePath EmptyPath = new ReferencePath();

        /// <summary>
        /// Private constructor. Only EmptyPath member uses this constructor to create an Emptpath instance.
        /// </summary>
        private ReferencePath()
        {
            _parent = null;
            // EmptyPath has a null Path, so it must never reach Resolve or ToStringImpl as a node
            // of its own. Both methods stop when they reach it as a parent.
            _path = null;
            _isIndirection = false;
        }

        /// <summary>
        /// Constructor to create a ReferencePath instance.
        /// </summary>
        /// <param name="parent">Parent reference path. If null, EmptyPath is used.</param>
        /// <param name="path">Path to add to the reference.</param>
        /// <param name="isIndirect">True if referenced path is an indirection to somewhere else.</param>
        public ReferencePath(ReferencePath parent, ElementPath path, Boolean isIndirect)
        {
            // Replacing null with EmptyPath lets the recursion in Resolve and ToStringImpl end at
            // EmptyPath through a reference comparison.
            _parent = parent ?? EmptyPath;
            _path = path;
            _isIndirection = isIndirect;
        }

        /// <summary>
        /// The parent of this reference path. Can be null.
        /// </summary>
        public ReferencePath Parent { get { return _parent; } }

        /// <summary>
        /// The referenced ElementPath.
        /// </summary>
        public ElementPath Path { get { return _path; } }

        /// <summary>
        /// True if this reference references somewhere else. False otherwise.
        /// </summary>
        public bool IsIndirection { get { return _isIndirection; } }

        /// <summary>
        /// Add path relative to this reference path.
        /// </summary>
        /// <param name="path">Path to add.</param>
        /// <param name="indirection">True if path is indirection to somewhere else.</param>
        /// <returns>Returns a new instance with the specified path added.</returns>
        public ReferencePath Add(ElementPath path, Boolean indirection)
        {
            // Direct segments are merged with a direct parent instead of nesting. For example,
            // adding direct b to A>x gives A>(x/b), where x is this instance's path. Indirect
            // segments always remain separate links so that they can be resolved later.
            if (Parent != null && 
                !IsIndirection &&
                !indirection)
            {
                // The merge joins this instance's own Path with the new path and keeps the parent.
                return new ReferencePath(Parent, PathFactory.Create(Path, path), false);
            }
            return new ReferencePath(this, path, indirection);
        }

        /// <summary>
        /// Add path relative to this reference path.
        /// </summary>
        /// <param name="path">Path to add.</param>
        /// <returns>Returns a new instance with the specified path added.</returns>
        public ReferencePath Add(ElementPath path)
        {
            // Unlike the two-argument overload, this never merges and always appends a new direct
            // link.
            return new ReferencePath(this, path, false);
        }

        /// <summary>
        /// Turn reference into an ElementPath. indirections encountered on the way
        /// are resolved with the given indirection resolver.
        /// </summary>
        /// <param name="resolver">Indirection resolver delegate to use when resolving an indirection.</param>
        /// <returns>ElementPath instance.</returns>
        public ElementPath Resolve(IndirectionResolver resolver)
        {
            if (resolver == null)
                throw new ArgumentNullException("resolver");

            // The path is built from the root outward: the resolved parent chain first, then this
            // segment.
            var path = PathFactory.EmptyPath();

            // Recursion stops at EmptyPath. Deep chains recurse once per link.
            if (!object.ReferenceEquals(Parent, EmptyPath))
                path = PathFactory.Create(path, Parent.Resolve(resolver)) ;

            // Only indirect segments go through the resolver. Its result replaces the segment as a
            // path, relative to the resolved parent.
            path = PathFactory.Create(path, IsIndirection ? resolver(Path) : Path);

            return path;
        }


        /// <summary>
        /// Get Path representation (includes references).
        /// </summary>
        /// <returns>String representation.</returns>
        public override string ToString()
        {
            return ToStringImpl(new StringBuilder()).ToString();
        }
        
        /// <summary>
        /// Get string representation (includes references).
        /// </summary>
        /// <param name="sb">StringBuilder to write to.</param>
        /// <returns>String representation (includes references).</returns>
        private StringBuilder ToStringImpl(StringBuilder sb)
        {
            if (!object.ReferenceEquals(Parent, EmptyPath))
            {
                Parent.ToStringImpl(sb);
                // '>' separates links and brackets mark indirect segments. For example, A>[B]>C
                // has the indirect middle segment B.
                sb.Append('>');
            }
            if (IsIndirection)
            {
                sb.Append('[').Append(Path.ToString()).Append(']');
            }
            else
            {
                sb.Append(Path.ToString());
            }
            return sb;
        }

    }
}
