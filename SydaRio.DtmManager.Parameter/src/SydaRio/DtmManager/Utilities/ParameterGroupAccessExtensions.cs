/*
 * Lets holders of an IParameterGroupAccess create or remove groups when the object also implements
 * IParameterGroupWriteAccess. Otherwise the methods throw ArgumentException naming
 * parameterGroupAccess; a null argument fails the same way, because the cast through as yields
 * null.
 */
using System;
using SydaRio.DtmManager.Parameter.Groups;

namespace SydaRio.DtmManager.Utilities
{
  /// <summary>
  /// Parameter group access extensions.
  /// </summary>
  public static class ParameterGroupAccessExtensions
  {
    public static IParameterGroup CreateGroup(this IParameterGroupAccess parameterGroupAccess, string id)
    {
      var access = parameterGroupAccess as IParameterGroupWriteAccess;
      if (access != null)
        return access.CreateGroup(id);
      else
        throw new ArgumentException(
        "It's not allowed to create child parameter group of the parameter group that the group access associated with.",
        "parameterGroupAccess");
    }


    /// <summary>
    /// Passes parentGroupId and id to the write access unchanged.
    /// </summary>
    public static IParameterGroup CreateGroup(this IParameterGroupAccess parameterGroupAccess,
                                              string parentGroupId, string id)
    {
      var access = parameterGroupAccess as IParameterGroupWriteAccess;
      if (access != null)
        return
          access.CreateGroup(parentGroupId,
                             id);
      else
        throw new ArgumentException(
          "It's not allowed to create child parameter group of the parameter group that the group access associated with.",
          "parameterGroupAccess");
    }


    /// <summary>
    /// Removal follows the same rule: it needs write access, or it throws ArgumentException.
    /// </summary>
    public static void RemoveGroup(this IParameterGroupAccess parameterGroupAccess, string id)
    {
      var access = parameterGroupAccess as IParameterGroupWriteAccess;
      if (access != null)
        access.RemoveGroup(id);
      else
        throw new ArgumentException(
          "It's not allowed to remove child group from the parameter group that the group access associated with.",
          "parameterGroupAccess");
    }

  }
}
