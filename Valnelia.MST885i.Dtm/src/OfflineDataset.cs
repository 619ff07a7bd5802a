/*
 * Declares the configuration values that are kept in the project without a device connection, such
 * as units, polling address, texts, range, damping, alarm and transfer-function codes and the two
 * display slots. SetupParameters registers each one with a key, a label from T, a default and a
 * unit text. It then labels the group and applies the defaults. DeviceModel builds this object,
 * calls SetupParameters and only then passes it to SetOfflineDataset, so the set is complete when
 * the base class receives it.
 */
using SydaRio.DtmManager.Parameter;
using Valnelia.MST885i.Dtm.Shared.HartObjects;
using System;
using SydaRio.DtmManager.Parameter.Types;


namespace Valnelia.MST885i.Dtm
{
    /// <summary>
    ///     Container class representing the device specific dataset of parameters which bare no relevance to the device
    /// </summary>
    /// <remarks>
    ///     Generate parameter methods will create offline parameters
    ///     that have no direct relevance to the device
    /// </remarks>
    internal class OfflineDataset : OfflineParameterModel
    {
        /// <summary>
        ///     The Device Data instance
        /// </summary>
        private readonly DeviceModel _deviceModel;

        #region Constructor
        /// <summary>
        /// Takes the model that builds this dataset; DeviceModel passes itself when it creates the
        /// offline set.
        /// </summary>
        public OfflineDataset(DeviceModel deviceModel)
        {
            _deviceModel = deviceModel;
        }
        #endregion
        #region Methods

        /// <summary>
        ///     Add the parameters to the offline data set.
        /// </summary>
        public void SetupParameters()
        {
            // Common info
            AddEnumParameter("PrimaryVariableUnitsCode", T("primary_variable_units_code"), HartCommonTables.MSTEngineeringUnitsCodes, HartCommonTables.MSTEngineeringUnitsCodes[0], C(string.Empty), true);
            // Each enum starts at the first entry of its code table, so reordering a table changes
            // what a new dataset starts with.
            AddEnumParameter("PollingAddress", T("polling_address"), HartCommonTables.PollingAddresses, HartCommonTables.PollingAddresses[0], C(string.Empty), true);

            // MaximumLength is set on the returned parameter, capping the message at 32
            // characters; the tag and descriptor get 8 and 16 in the same way.
            AddStringParameter("DeviceMessage", T("device_message"), "MESSAGE", C(string.Empty), true).MaximumLength = 32;
            AddStringParameter("DeviceTag", T("short_tag"), "TAG", C(string.Empty), true).MaximumLength = 8;

            AddStringParameter("Descriptor", T("descriptor"), "DESCRIPTOR", C(string.Empty), true).MaximumLength = 16;
            // A fixed date of 1 January 1900 is the initial value, not the current date.
            AddDateTimeParameter("Date", T("date"), new DateTime(1900, 1, 1), C(string.Empty), true);
            AddUIntParameter("TransducerSerialNumber", T("transducer_serial_number"), 0, C(string.Empty), true);

            AddEnumParameter("PrimaryVariableAlarmCode", T("alarm_code"), HartCommonTables.MSTAlarmSelectionCodes, HartCommonTables.MSTAlarmSelectionCodes[0], C(string.Empty), true);
            AddEnumParameter("PrimaryVariableTransferFunctionCode", T("transfer_function_code"), HartCommonTables.MSTTransferFunctionCodes, HartCommonTables.MSTTransferFunctionCodes[0], C(string.Empty), true);
            AddEnumParameter("RangeUnitsCode", T("range_units_code"), HartCommonTables.MSTEngineeringUnitsCodes, HartCommonTables.MSTEngineeringUnitsCodes[0], C(string.Empty), true);
            AddFloatParameter("PrimaryVariableUpperRange", T("upper_range"), 0, C(string.Empty), true);
            AddFloatParameter("PrimaryVariableLowerRange", T("lower_range"), 0, C(string.Empty), true);
            // Damping is labelled in seconds and has a lower bound of 0 but no upper bound.
            AddFloatParameter("PrimaryVariableDamping", T("damping"), 0, T("seconds"), true).MinimumValue = 0;

            UIntOfflineParameter assemblyNumberParameter = AddUIntParameter("AssemblyNumber", T("assembly_number"), 0, C(string.Empty), true);
            // 16777215 is 2^24 − 1, the largest value that fits in three bytes; the online
            // AssemblyNumber uses the same bounds.
            assemblyNumberParameter.MaximumValue = 16777215;
            assemblyNumberParameter.MinimumValue = 0;

            // Extended device status - Display
            AddEnumParameter("Display1VariableCode", T("display1_variable_code"), HartCommonTables.MSTDisplayVariablesCodes, HartCommonTables.MSTDisplayVariablesCodes[0], C(string.Empty), true);
            // Both display slots draw on the same variable and digit tables, so the two slots
            // offer identical choices.
            AddEnumParameter("Display1DigitsCode", T("display1_digits_code"), HartCommonTables.MSTDisplayDigitsCodes, HartCommonTables.MSTDisplayDigitsCodes[0], C(string.Empty), true);
            AddEnumParameter("Display2VariableCode", T("display2_variable_code"), HartCommonTables.MSTDisplayVariablesCodes, HartCommonTables.MSTDisplayVariablesCodes[0], C(string.Empty), true);
            AddEnumParameter("Display2DigitsCode", T("display2_digits_code"), HartCommonTables.MSTDisplayDigitsCodes, HartCommonTables.MSTDisplayDigitsCodes[0], C(string.Empty), true);

            // All parameters and the group label are in place before ApplyDefaultValues runs, so
            // the defaults reach every parameter added above.
            DefaultParameterGroup.Label = C("Offline Parameter");

            // Initialize the dataset with default values
            ApplyDefaultValues();
        }
        #endregion
    }
}
