using SydaRio.DtmManager.Parameter.Types;

namespace SydaRio.DtmManager
{
    /// <summary>
    /// Renders one property of a parameter as text, e.g. for reports.
    /// </summary>
    public interface IParameterPropertyMapper
    {
        string GetPropertyValue(IParameter parameter, ushort propertyId);
    }
}
