/*
 * Flag test that holds only when every bit of flags is set: value 6 with flags 2 gives true, with
 * flags 9 false.
 */
using System;

namespace SydaRio.DtmManager.Utilities
{
  public static class EnumExtensions
  {
    public static bool CheckForFlags(this Enum enumValue, int flags)
    {
      return (Convert.ToInt32(enumValue) & flags) == flags;
    }

    public static bool CheckForFlags(this Enum enumValue, Enum flags)
    {
      return CheckForFlags(enumValue, Convert.ToInt32(flags));
    }

  }
}
