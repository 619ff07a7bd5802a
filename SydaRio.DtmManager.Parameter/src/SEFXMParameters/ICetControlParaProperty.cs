/*
 * Declares a lock flag, a validation-rule string and an id string under property ids 60 to 62,
 * tagged with the CetControlOfflineParameter type name.
 */
using SydaRio.DtmManager.Generator;
#pragma warning disable CS1591

namespace SydaRio.DtmManager.Parameter.SEFXMParameters
{
    [ParameterType("CetControlOfflineParameter")]
    public interface ICetControlParaProperty
    {
        // Internal Data
        [PropertyId(60)]
        bool LockedForChange { get; set; }

        [PropertyId(61)]
        string ValidationRule { get; set; }

        // UI Data
        [PropertyId(62)]
        string CetId { get; set; }

    }
}
