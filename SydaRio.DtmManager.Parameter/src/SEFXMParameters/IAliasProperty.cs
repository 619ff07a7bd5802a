/*
 * Declares a single string property, Alias, under property id 60; other interfaces in this
 * namespace also use id 60.
 */
using SydaRio.DtmManager.Generator;
#pragma warning disable CS1591

namespace SydaRio.DtmManager.Parameter.SEFXMParameters
{
    public interface IAliasProperty
    {
        // Internal Data
        [PropertyId(60)]
        string Alias { get; set; }
    }
}
