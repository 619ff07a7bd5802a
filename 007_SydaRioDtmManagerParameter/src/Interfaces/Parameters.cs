using SydaRio.DtmManager.Generator;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter.Interfaces.Base;
namespace SydaRio.DtmManager.Parameter.Interfaces
{
    /// <summary>
    /// Ids 30 and 31 are shared by the offline and online bool types, so each id means the same
    /// thing in both.
    /// </summary>
    [ParameterType("BoolOfflineParameter")]
    public interface IBoolOfflineParameter : IBaseProperties, IValueProperties<bool>
    {
        [PropertyId(30)]
        ResourceToken LabelForTrue { get; set; }

        [PropertyId(31)]
        ResourceToken LabelForFalse { get; set; }
    }

    [ParameterType("BoolOnlineParameter")]
    public interface IBoolOnlineParameter : IBaseProperties, IValueProperties<bool>, IOnlineProperties
    {
        [PropertyId(30)]
        ResourceToken LabelForTrue { get; set; }

        [PropertyId(31)]
        ResourceToken LabelForFalse { get; set; }
    }
    /// <summary>
    /// Ids 16 and 15 hold the minimum and maximum length, in that order. They are unsigned, so
    /// negative lengths cannot be expressed.
    /// </summary>
    [ParameterType("StringOfflineParameter")]
    public interface IStringOfflineParameter : IBaseProperties, IValueProperties<string>, IDistinctValueProperties<string>
    {
        [PropertyId(16)]
        uint MinimumLength { get; set; }

        [PropertyId(15)]
        uint MaximumLength { get; set; }
    }

    /// <summary>
    /// The same ids as the offline string type, plus the online ids 10, 11, 6, 14 and 12.
    /// </summary>
    [ParameterType("StringOnlineParameter")]
    public interface IStringOnlineParameter : IBaseProperties, IValueProperties<string>, IOnlineProperties, IDistinctValueProperties<string>
    {
        [PropertyId(16)]
        uint MinimumLength { get; set; }

        [PropertyId(15)]
        uint MaximumLength { get; set; }
    }
}
