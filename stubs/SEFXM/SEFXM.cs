// Stands in for the outside SE.FXM library (not the real library): the two enums that the parameter model's SEFXMParameters keep
// as property values, and the subnet mask check that AuthedAddressOfflineParameter calls. The enums' members are
// the outside library's and are not known here; their values are kept and saved as numbers.
using System.Net;

namespace SE.FXM.CipDatatypes
{
    /// <summary>The CIP data type of a configuration variable.</summary>
    public enum FxmCipDatatype
    {
    }

    public static class IPAddressExtensions
    {
        /// <summary>A mask is valid when its one bits are contiguous from the top.</summary>
        public static bool IsValidSubnetMask(this IPAddress mask)
        {
            bool zeroSeen = false;
            foreach (byte part in mask.GetAddressBytes())
            {
                for (int bit = 7; bit >= 0; bit--)
                {
                    bool one = (part >> bit & 1) == 1;
                    if (one && zeroSeen)
                        return false;
                    zeroSeen |= !one;
                }
            }
            return true;
        }
    }
}

namespace SE.FXM.VariableEditor.DataModel
{
    /// <summary>The kind of a configuration variable.</summary>
    public enum VarTypes
    {
    }
}
