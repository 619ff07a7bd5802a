/*
 * Combines the enumeration parameter interfaces with the base properties and both the int-typed
 * and untyped value properties, then adds one string, EditValue, under id 80.
 */
using SydaRio.DtmManager.Generator;
using SydaRio.DtmManager.Parameter.Interfaces;
using SydaRio.DtmManager.Parameter.Interfaces.Base;

namespace SydaRio.DtmManager.Parameter.SEFXMParameters
{
    [ParameterType("EditableEnumerationOfflineParameter")]
    public interface IEditableEnumerationProperty : 
        IEnumerationOfflineParameter,
        IBaseProperties,
        IEnumerationProperties,
        IValueProperties<int>,
        IValueProperties
    {
        [PropertyId(80)]
        string EditValue { get; set; }
    }

}
