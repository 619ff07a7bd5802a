/*
 * Contract for a complex value bound by Initialize to a base path, template and data model,
 * exposing its id, dirty state and availability.
 */
using SydaRio.DtmManager.Parameter.DataModel.Common;


namespace SydaRio.DtmManager.Parameter.Types
{
    public interface IComplexType : IPropertyAccessor
    {
        void Initialize(ElementPath basePath, IParameterTemplate template, IDataModel dataModel);
        string Id { get; }
        bool IsDirty { get; }
        bool IsAvailable { get; }
    }
}
