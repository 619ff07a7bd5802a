using System.Runtime.Serialization;

namespace SydaRio.DtmManager.ParameterExposure
{
  /// <summary>
  /// The EnumMember strings are the serialized form, so they must stay stable when members are
  /// renamed or reordered.
  /// </summary>
  [DataContract]
  public enum ParameterState
  {
    [EnumMember(Value = "Normal")] Normal,
    [EnumMember(Value = "Refreshing")] Refreshing,
    [EnumMember(Value = "Unavailable")] Unavailable,
    [EnumMember(Value = "Modified")] Modified,
    [EnumMember(Value = "Invalid")] Invalid,
    // Other names of Modified, Refreshing and Unavailable (no EnumMember, so the contract keeps one name each).
    Changed = Modified,
    Dynamic = Refreshing,
    Insecure = Unavailable
  }
}
