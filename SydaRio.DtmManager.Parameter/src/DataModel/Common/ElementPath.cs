/*
 * Models a hierarchical path as a chain of nodes linked to their parents, each with an Id and a
 * depth. Equals, == and IsParentOf all end in CompareFullPath, which walks two paths of equal
 * depth upward and compares their Ids. Subclasses set Id, mark the root with IsEmptyPath and
 * supply text through ToStringImpl.
 */
using System;
using System.Text;

namespace SydaRio.DtmManager.Parameter.DataModel.Common
{
    public abstract class ElementPath
    {
        private int _hashCode;
        protected readonly ElementPath _parent;

	    /// <summary>
	    /// A node with no parent keeps Length 0, and each child is one deeper than its parent.
	    /// </summary>
	    protected ElementPath(ElementPath parentPath)
	    {
		    IsEmptyPath = false;
		    _parent = parentPath;
		    if (_parent != null)
		    {
			    Length = Parent.Length + 1;
		    }
	    }

        public ElementPath Parent => _parent;

        public bool IsEmptyPath { get; protected set; }

	    public int Length { get; }

	    /// <summary>
	    /// Returns true only when path is strictly deeper. It climbs path up to this node's depth,
	    /// then compares the two as full paths.
	    /// </summary>
	    public bool IsParentOf(ElementPath path)
	    {
		    if (path == null)
		    {
			    throw new ArgumentNullException(nameof(path));
		    }
		    int length = Length;
		    int compareLength = path.Length;
		    if (compareLength <= length)
		    {
			    return false;
		    }
		    while (compareLength > length && path.Parent != null)
		    {
			    path = path.Parent;
			    compareLength--;
		    }
		    return CompareFullPath(this, path);
        }

        /// <summary>
        /// Ids are compared with object.Equals from the leaf upward, stopping at the first node
        /// marked IsEmptyPath.
        /// </summary>
        private static bool CompareFullPath(ElementPath a, ElementPath b)
        {
            if (a.Length != b.Length)
            {
                return false;
            }

            while (!a.IsEmptyPath)
            {
                if (!Equals(a.Id, b.Id))
                {
                    return false;
                }
                a = a.Parent;
                b = b.Parent;
            }

            return true;
        }

	    public bool IsEqualOrParentOf(ElementPath path) => path == this || IsParentOf(path);

	    public static bool operator ==(ElementPath first, ElementPath second)
	    {
		    if (ReferenceEquals(first, null) && ReferenceEquals(second, null))
		    {
			    return true;
		    }

		    if (ReferenceEquals(first, null) || ReferenceEquals(second, null))
		    {
			    return false;
		    }

		    return CompareFullPath(first, second);
	    }

	    public static bool operator !=(ElementPath first, ElementPath second) => !(first == second);

        public override bool Equals(object obj)
		{
			ElementPath p = obj as ElementPath;
			if (p == null)
			{
				return false;
			}
		    return CompareFullPath(this, p);
		}

	    /// <summary>
	    /// Only the depth chain is used, not the Ids, so equal paths always hash alike. The root
	    /// gives 0, depth 1 gives 0*397^1=1, and depth 2 gives 1*397^2=399.
	    /// </summary>
	    public override int GetHashCode() => (_parent != null ? _parent.GetHashCode() : 0) * 397 ^ Length;

	    protected internal abstract StringBuilder ToStringImpl(StringBuilder sb);

        public object Id { get; protected set; }
    }
}
