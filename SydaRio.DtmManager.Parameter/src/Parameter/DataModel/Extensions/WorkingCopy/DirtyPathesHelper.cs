/*
 * Keeps a set of dirty paths that includes their ancestors: adding marks a path and recursively
 * each parent, stopping before the empty root, and removing unmarks a path, then climbs while no
 * sibling stays dirty.
 */
using System;
using System.Collections.Generic;
using SydaRio.DtmManager.Parameter.DataModel.Common;

namespace SydaRio.DtmManager.Parameter.Parameter.DataModel.Extensions.WorkingCopy
{
    public static class DirtyPathesHelper
    {
        public static void AddDirtyPath(ElementPath path, HashSet<ElementPath> dirtyPathes)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            if (dirtyPathes == null)
            {
                throw new ArgumentNullException("dirtyPathes");
            }

            if (!dirtyPathes.Contains(path))
            {
                dirtyPathes.Add(path);
            }

            // The empty root path is never added by the climb, so the recursion ends one level
            // below it.
            if (path.Parent == null || path.Parent.IsEmptyPath)
            {
                return;
            }

            AddDirtyPath(path.Parent, dirtyPathes);
        }

        public static void RemoveDirtyPath(ElementPath pathToRemove, HashSet<ElementPath> dirtyPathes)
        {
            if (pathToRemove == null)
            {
                throw new ArgumentNullException("pathToRemove");
            }
            if (dirtyPathes == null)
            {
                throw new ArgumentNullException("dirtyPathes");
            }

            if (dirtyPathes.Contains(pathToRemove))
            {
                dirtyPathes.Remove(pathToRemove);
            }

            if (pathToRemove.Parent == null || pathToRemove.Parent.IsEmptyPath)
            {
                return;
            }

            // A sibling is an entry of equal length with the same parent; if any remains, the
            // parent stays dirty.
            foreach (var dirtyPath in dirtyPathes)
            {
                if (dirtyPath.Length == pathToRemove.Length && dirtyPath.Parent == pathToRemove.Parent)
                {
                    return;
                }
            }
            
            // Example: with {A, A/B, A/C}, removing A/C keeps A because A/B remains; removing A/B
            // next finds no sibling and clears A too.
            RemoveDirtyPath(pathToRemove.Parent, dirtyPathes);
        }
    }
}
