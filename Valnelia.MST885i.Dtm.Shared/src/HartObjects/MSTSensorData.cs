/*
 * Converts a primary-variable reading between units, and supplies a two-byte password array.
 * ConvertPvValue takes each unit's offset and factor from the two private lookups, so adding a
 * unit means adding a case to both switches.
 */
namespace Valnelia.MST885i.Dtm.Shared.HartObjects
{
    public static class MSTSensorData
    {
        /// <summary>
        /// Offset is the unit's reading at zero Celsius; units without a case, and millivolts and
        /// ohms, get 0.
        /// </summary>
        private static float GetUnitOffset(MstUnits unit)
        {
            var retVal = 0f;
            switch (unit)
            {
                case MstUnits.DegreesCelsius:
                    retVal = 0;
                    break;
                case MstUnits.DegreesFahrenheit:
                    retVal = 32;
                    break;
                case MstUnits.DegreesRankine:
                    retVal = 491.67f;
                    break;
                case MstUnits.Kelvin:
                    retVal = 273.15f;
                    break;
                case MstUnits.MilliVolts:
                    retVal = 0;
                    break;
                case MstUnits.Ohms:
                    retVal = 0;
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Factor is the unit's size relative to one Celsius degree; units without a case default
        /// to 1, so they convert like Celsius.
        /// </summary>
        private static float GetUnitFactor(MstUnits unit)
        {
            var retVal = 1f;
            switch (unit)
            {
                case MstUnits.DegreesCelsius:
                    retVal = 1f;
                    break;
                case MstUnits.DegreesFahrenheit:
                    retVal = 1.8f;
                    break;
                case MstUnits.DegreesRankine:
                    retVal = 1.8f;
                    break;
                case MstUnits.Kelvin:
                    retVal = 1f;
                    break;
                case MstUnits.MilliVolts:
                    retVal = 1f;
                    break;
                case MstUnits.Ohms:
                    retVal = 1f;
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Each get builds a new array, so a caller that changes it does not affect later reads.
        /// </summary>
        public static byte[] HartPassword
        {
            get { return new byte[] { 0x00, 0x00 }; }
        }

        public static float ConvertPvValue(MstUnits fromUnitCode, MstUnits toUnitCode, float value)
        {
            // Removes the source offset, rescales, then adds the target offset; for example
            // Fahrenheit 212 to Kelvin gives (1 / 1.8) * (212 - 32) + 273.15 = 373.15, and
            // millivolts to ohms returns the value unchanged.
            return ((GetUnitFactor(toUnitCode) / GetUnitFactor(fromUnitCode)) * (value - GetUnitOffset(fromUnitCode))) + GetUnitOffset(toUnitCode);
        }
    }
}
