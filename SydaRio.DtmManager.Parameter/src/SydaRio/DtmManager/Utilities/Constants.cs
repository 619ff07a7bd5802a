/*
 * Shared group ids; RemoveParameter moves primary status to DefaultGroupId.
 */
namespace SydaRio.DtmManager.Utilities
{
  class Constants
  {
    public const string DefaultGroupId = "{6609A565-5279-4B66-94B6-181FAEA8E56B}";
    public const string RootLevelGroupId = "";
  }
}
