/*
 * Builds, once at type initialization, the code-to-caption lists that the MST885i enumeration
 * parameters offer. Two helpers make the entries. Entry wraps a literal caption in a one-argument
 * ResourceToken. Text pairs an empty first argument with a token key. Numeric ranges are generated
 * with Enumerable.Range, and the other tables are listed by hand. Each table is a public, mutable
 * List shared by every user, so adding to or removing from one changes it for all.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter.Types;

namespace Valnelia.MST885i.Dtm.Shared.HartObjects
{
    /// <summary>
    /// The HART code tables that the MST885i parameters choose from. Captions in the DTM's own
    /// texts use its resource module; unit symbols and numbers stand for themselves.
    /// </summary>
    public static class HartCommonTables
    {
        /// <summary>
        /// Codes 0 to 255, each with "0x" and two uppercase hex digits, e.g. 26 gives "0x1A". The
        /// invariant culture keeps the captions the same under any UI culture.
        /// </summary>
        public static readonly List<EnumerationEntry> ManufacturersIdentificationCodes =
            Enumerable.Range(0, 256).Select(code => Entry(code, "0x" + code.ToString("X2", CultureInfo.InvariantCulture))).ToList();

        /// <summary>
        /// The same 0 to 255 range with four hex digits, e.g. 26 gives "0x001A". Codes above 255
        /// have no entry in this list.
        /// </summary>
        public static readonly List<EnumerationEntry> ExtendedManufacturersIdentificationCodes =
            Enumerable.Range(0, 256).Select(code => Entry(code, "0x" + code.ToString("X4", CultureInfo.InvariantCulture))).ToList();

        /// <summary>
        /// Codes are not contiguous: 1 to 14, 32 to 39, 57 and 58, then 250 to 253 through Text. A
        /// code outside these, e.g. 15, has no entry.
        /// </summary>
        public static readonly List<EnumerationEntry> EngineeringUnitCodes = new List<EnumerationEntry>
        {
            Entry(1, "inH2O"), Entry(2, "inHg"), Entry(3, "ftH2O"), Entry(4, "mmH2O"), Entry(5, "mmHg"),
            Entry(6, "psi"), Entry(7, "bar"), Entry(8, "mbar"), Entry(9, "g/cm2"), Entry(10, "kg/cm2"),
            Entry(11, "Pa"), Entry(12, "kPa"), Entry(13, "torr"), Entry(14, "atm"),
            Entry(32, "degC"), Entry(33, "degF"), Entry(34, "degR"), Entry(35, "K"), Entry(36, "mV"), Entry(37, "Ohm"),
            Entry(38, "Hz"), Entry(39, "mA"), Entry(57, "%"), Entry(58, "V"),
            Text(250, "not_used_common_table"), Text(251, "none_common_table"), Text(252, "unknown_common_table"), Text(253, "special_common_table")
        };

        /// <summary>
        /// Keys come from MstUnits, so they follow that enum. With its values 32 to 37 this is the
        /// matching subset of EngineeringUnitCodes, e.g. Kelvin 35 gives "K".
        /// </summary>
        public static readonly List<EnumerationEntry> MSTEngineeringUnitsCodes = new List<EnumerationEntry>
        {
            Entry((int)MstUnits.DegreesCelsius, "degC"), Entry((int)MstUnits.DegreesFahrenheit, "degF"), Entry((int)MstUnits.DegreesRankine, "degR"),
            Entry((int)MstUnits.Kelvin, "K"), Entry((int)MstUnits.MilliVolts, "mV"), Entry((int)MstUnits.Ohms, "Ohm")
        };

        /// <summary>
        /// Codes 0 to 63, each captioned with its own decimal number, e.g. 5 gives "5".
        /// </summary>
        public static readonly List<EnumerationEntry> PollingAddresses =
            Enumerable.Range(0, 64).Select(address => Entry(address, address.ToString(CultureInfo.InvariantCulture))).ToList();

        /// <summary>
        /// Codes 0, 1 and 239, plus the shared 250 to 253 entries.
        /// </summary>
        public static readonly List<EnumerationEntry> MSTAlarmSelectionCodes = new List<EnumerationEntry>
        {
            Text(0, "high_alarm"), Text(1, "low_alarm"), Text(239, "hold_last_output_alarm"),
            Text(250, "not_used_common_table"), Text(251, "none_common_table"), Text(252, "unknown_common_table"), Text(253, "special_common_table")
        };

        /// <summary>
        /// Codes 0 to 8 and 230, with none of the shared 250 to 253 entries.
        /// </summary>
        public static readonly List<EnumerationEntry> MSTTransferFunctionCodes = new List<EnumerationEntry>
        {
            Text(0, "linear_transfer_function"), Text(1, "sqrt_transfer_function"), Text(2, "sqrt_third_transfer_function"),
            Text(3, "sqrt_fifth_transfer_function"), Text(4, "special_curve_transfer_function"), Text(5, "square_transfer_function"),
            Text(6, "sqrt_plus_special_transfer_function"), Text(7, "sqrt_third_plus_special_function"),
            Text(8, "sqrt_fifth_plus_special_function"), Text(230, "discrete_transfer_function")
        };

        /// <summary>
        /// Unlike the unit and alarm tables, this one stops at 252, with no entry for 253.
        /// </summary>
        public static readonly List<EnumerationEntry> WriteProtectCodes = new List<EnumerationEntry>
        {
            Text(0, "not_write_protected"), Text(1, "write_protected"),
            Text(250, "not_used_common_table"), Text(251, "none_common_table"), Text(252, "unknown_common_table")
        };

        public static readonly List<EnumerationEntry> MSTDisplayVariablesCodes = new List<EnumerationEntry>
        {
            Text(0, "display_variable_pv"), Text(1, "display_variable_current"), Text(2, "display_variable_percent")
        };

        public static readonly List<EnumerationEntry> MSTDisplayDigitsCodes = new List<EnumerationEntry>
        {
            Text(0, "display_no_digits"), Text(1, "display_1_digit"), Text(2, "display_2_digits"), Text(3, "display_3_digits")
        };

        /// <summary>
        /// Used where the caption is its own text: unit symbols and numbers.
        /// </summary>
        private static EnumerationEntry Entry(int code, string caption)
        {
            return new EnumerationEntry(code, new ResourceToken(caption));
        }

        /// <summary>
        /// The empty first argument goes with a token key, in contrast to the one-argument form in
        /// Entry.
        /// </summary>
        private static EnumerationEntry Text(int code, string token)
        {
            return new EnumerationEntry(code, new ResourceToken(string.Empty, token));
        }
    }
}
