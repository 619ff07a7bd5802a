/*
 * Describes one configured variable through its type, offsets, name, comment, array count,
 * descriptor, unit, bit layout and CIP data type under ids 50 to 59. A position under id 60
 * follows them. The ParameterType attribute links it to ConfigVariableOfflineParameter.
 */
using SydaRio.DtmManager.Generator;
using SE.FXM.CipDatatypes;
using SE.FXM.VariableEditor.DataModel;

namespace SydaRio.DtmManager.Parameter.SEFXMParameters
{
    [ParameterType("ConfigVariableOfflineParameter")]
    public interface IConfigVariableProperty
    {
        // Internal Data
        [PropertyId(50)]
        VarTypes VarType { get; set; }

        [PropertyId(51)]
        uint VarOffset { get; set; }

        [PropertyId(52)]
        string VarName { get; set; }

        [PropertyId(53)]
        string VarComment { get; set; }

        [PropertyId(54)]
        uint VarArrayCount { get; set; }

        [PropertyId(55)]
        string VarDescriptor { get; set; }

        [PropertyId(56)]
        string VarUnit { get; set; }

        [PropertyId(57)]
        uint VarBitOffset { get; set; }

        [PropertyId(58)]
        uint VarBitSize { get; set; }

        [PropertyId(59)]
        FxmCipDatatype VarFdtCipDataType { get; set; }

        //UI Data
        [PropertyId(60)]
        uint VarPosition { get; set; }

    }
}
