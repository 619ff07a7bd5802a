using System;
using System.Text;

namespace SydaRio.DtmManager.Parameter.DataModel.Common
{
    /// <summary>
    /// Builds element paths. Every path hangs below the one empty path, so two paths are equal
    /// when their ids are equal level by level (a ushort id never equals an int id).
    /// </summary>
    public static class PathFactory
    {
        private static readonly ElementPath Empty = new EmptyElementPath();
        private static readonly ElementPath Wildcard = new IdElementPath(Empty, new WildcardId());

        public static ElementPath EmptyPath()
        {
            return Empty;
        }

        /// <summary>
        /// A top-level path whose id matches no real element; filters use it for "any parameter".
        /// </summary>
        public static ElementPath WildcardPath()
        {
            return Wildcard;
        }

        public static ElementPath CreatePartial(object id)
        {
            return Create(Empty, id);
        }

        public static ElementPath Create(ElementPath parent, object id)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }
            return new IdElementPath(parent ?? Empty, id);
        }

        /// <summary>
        /// Appends every level of the relative path below the parent.
        /// </summary>
        public static ElementPath Create(ElementPath parent, ElementPath relativePath)
        {
            if (relativePath == null)
            {
                throw new ArgumentNullException("relativePath");
            }
            if (relativePath.IsEmptyPath)
            {
                return parent ?? Empty;
            }
            return Create(Create(parent, relativePath.Parent), relativePath.Id);
        }

        private sealed class WildcardId
        {
            public override string ToString()
            {
                return "*";
            }
        }
    }

    /// <summary>
    /// The root every path ends in; it has no id and Length 0.
    /// </summary>
    internal sealed class EmptyElementPath : ElementPath
    {
        public EmptyElementPath() : base(null)
        {
            IsEmptyPath = true;
        }

        protected internal override StringBuilder ToStringImpl(StringBuilder sb)
        {
            return sb;
        }

        public override string ToString()
        {
            return "/";
        }
    }

    /// <summary>
    /// One level below its parent, named by an id (a string, ushort or int).
    /// </summary>
    internal sealed class IdElementPath : ElementPath
    {
        public IdElementPath(ElementPath parent, object id) : base(parent)
        {
            Id = id;
        }

        protected internal override StringBuilder ToStringImpl(StringBuilder sb)
        {
            return Parent.ToStringImpl(sb).Append('/').Append(Id);
        }

        public override string ToString()
        {
            return ToStringImpl(new StringBuilder()).ToString();
        }
    }
}
