namespace Valnelia.MST885i.Dtm.Shared.HartObjects
{
    /// <summary>
    /// The units of the MST885i primary variable, by their HART engineering unit codes.
    /// </summary>
    public enum MstUnits : byte
    {
        DegreesCelsius = 32,
        DegreesFahrenheit = 33,
        DegreesRankine = 34,
        Kelvin = 35,
        MilliVolts = 36,
        Ohms = 37
    }
}
