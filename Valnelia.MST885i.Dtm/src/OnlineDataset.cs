/*
 * Declares the parameters read from and written to the connected device, keyed by the same names
 * the offline set uses for its configuration values. SetupParameters adds each one with a label
 * from T, a default, a unit text and named access flags: editable, readable, writable, insecure
 * and isDynamic. Identity values, live measurements and transducer limits are read-only,
 * configuration values are editable and writable, and the loop-test entries are flagged not
 * readable. DeviceModel builds the object, calls SetupParameters, then passes it to
 * SetOnlineDataset, so the full set and its defaults exist before the base class receives it.
 */
using SydaRio.DtmManager.Parameter;
using SydaRio.DtmManager.Parameter.Types;
using Valnelia.MST885i.Dtm.Shared.HartObjects;


namespace Valnelia.MST885i.Dtm
{
    /// <summary>
    ///     Container class representing the device specific dataset of online parameters
    /// </summary>
    /// <remarks>Generate parameters methods will create online parameters that may be associated to the device</remarks>
    internal class OnlineDataset : OnlineParameterModel
    {
        /// <summary>
        ///     The Device Data instance
        /// </summary>
        private readonly DeviceModel _deviceModel;

        #region Constructor
        /// <summary>
        /// Keeps a reference to the owning DeviceModel, which passes itself when it builds the
        /// dataset.
        /// </summary>
        public OnlineDataset(DeviceModel deviceModel)
        {
            _deviceModel = deviceModel;
        }
        #endregion

        #region Methods

        /// <summary>
        ///     Populate the parameters in the online data set.
        /// </summary>
        public void SetupParameters()
        {
            // Common info
            AddEnumParameter("ManufacturerId", T("manufacturer_id"), HartCommonTables.ManufacturersIdentificationCodes, HartCommonTables.ManufacturersIdentificationCodes[0], C(string.Empty), editable: false, readable: true, writable: false, insecure: true, isDynamic: false);
            // Identity parameters pass editable false and writable false with readable true, so
            // they can only be shown, not changed; each enum default is the first entry of its
            // code table.
            AddEnumParameter("ExtendedManufacturer_id", T("extended_manufacturer_id"), HartCommonTables.ExtendedManufacturersIdentificationCodes, HartCommonTables.ExtendedManufacturersIdentificationCodes[0], C(string.Empty), editable: false, readable: true, writable: false, insecure: true, isDynamic: false);

            // Preamble count and revision fields are bytes with a default of 0, while DeviceId
            // below is a UInt.
            AddByteParameter("MinNumberPreambles", T("min_number_preambles"), 0, C(string.Empty), editable: false, readable: true, writable: false, insecure: true, isDynamic: false);
            AddByteParameter("DeviceHartRevision", T("device_hart_revision"), 0, C(string.Empty), editable: false, readable: true, writable: false, insecure: true, isDynamic: false);
            AddByteParameter("DeviceRevision", T("device_revision"), 0, C(string.Empty), editable: false, readable: true, writable: false, insecure: true, isDynamic: false);
            AddByteParameter("DeviceSoftwareRevision", T("device_software_revision"), 0, C(string.Empty), editable: false, readable: true, writable: false, insecure: true, isDynamic: false);
            AddUIntParameter("DeviceId", T("device_id"), 0, C(string.Empty), editable: false, readable: true, writable: false, insecure: true, isDynamic: false);

            // The configuration parameters reuse the offline dataset's names with editable true and
            // writable true. Renaming one on only one side breaks the pairing by name.
            AddEnumParameter("PrimaryVariableUnitsCode", T("primary_variable_units_code"), HartCommonTables.MSTEngineeringUnitsCodes, HartCommonTables.MSTEngineeringUnitsCodes[0], C(string.Empty), editable: true, readable: true, writable: true, insecure: true, isDynamic: false);
            // Measured values, percent of range and loop current are read-only; in this block only
            // the units codes and polling address are editable and writable.
            AddFloatParameter("PrimaryVariable", T("primary_variable"), 0, C(string.Empty), editable: false, readable: true, writable: false, insecure: true, isDynamic: false);
            AddFloatParameter("PrimaryVariableLoopCurrent", T("loop_current"), 0, T("milli_amperes"), editable: false, readable: true, writable: false, insecure: true, isDynamic: false);
            AddFloatParameter("PrimaryVariablePercentOfRange", T("percent_of_range"), 0, T("percent"), editable: false, readable: true, writable: false, insecure: true, isDynamic: false);
            AddFloatParameter("PrimaryVariableLoopCurrentDynamic", T("loop_current_dynamic"), 0, T("milli_amperes"), editable: false, readable: true, writable: false, insecure: true, isDynamic: false);
            // Unlike PrimaryVariableUnitsCode, this entry draws on the general
            // EngineeringUnitCodes table rather than the MST table, so the two units parameters
            // accept different code sets; isDynamic is false here as on every parameter in this
            // set.
            AddEnumParameter("PrimaryVariableUnitsCodeDynamic", T("primary_variable_units_code_dynamic"), HartCommonTables.EngineeringUnitCodes, HartCommonTables.EngineeringUnitCodes[0], C(string.Empty), editable: true, readable: true, writable: true, insecure: true, isDynamic: false);
            AddFloatParameter("PrimaryVariableDynamic", T("primary_variable_dynamic"), 0, C(string.Empty), editable: false, readable: true, writable: false, insecure: true, isDynamic: false);
            AddEnumParameter("PollingAddress", T("polling_address"), HartCommonTables.PollingAddresses, HartCommonTables.PollingAddresses[0], C(string.Empty), editable: true, readable: true, writable: true, insecure: true, isDynamic: false);

            // The text limits of 32, 8 and 16 characters match the offline set, so a value held on
            // one side stays within the limit on the other.
            AddStringParameter("DeviceMessage", T("device_message"), "MESSAGE", C(string.Empty), editable: true, readable: true, writable: true, insecure: true, isDynamic: false).MaximumLength = 32;
            AddStringParameter("DeviceTag", T("short_tag"), "TAG", C(string.Empty), editable: true, readable: true, writable: true, insecure: true, isDynamic: false).MaximumLength = 8;
            AddStringParameter("Descriptor", T("descriptor"), "DESCRIPTOR", C(string.Empty), editable: true, readable: true, writable: true, insecure: true, isDynamic: false).MaximumLength = 16;
            AddDateTimeParameter("Date", T("date"), new System.DateTime(1900, 1, 1), C(string.Empty), editable: true, readable: true, writable: true, insecure: true, isDynamic: false);
            // The serial number is read-only here, and the transducer units and limits that follow
            // are read-only as well and exist only in this set.
            AddUIntParameter("TransducerSerialNumber", T("transducer_serial_number"), 0, C(string.Empty), editable: false, readable: true, writable: false, insecure: true, isDynamic: false);
            // TransducerUnitsCode also uses the general EngineeringUnitCodes table, not the MST
            // table.
            AddEnumParameter("TransducerUnitsCode", T("transducer_units_code"), HartCommonTables.EngineeringUnitCodes, HartCommonTables.EngineeringUnitCodes[0], C(string.Empty), editable: false, readable: true, writable: false, insecure: true, isDynamic: false);
            AddFloatParameter("TransducerUpperLimit", T("transducer_upper_limit"), 0, C(string.Empty), editable: false, readable: true, writable: false, insecure: true, isDynamic: false);
            AddFloatParameter("TransducerLowerLimit", T("transducer_lower_limit"), 0, C(string.Empty), editable: false, readable: true, writable: false, insecure: true, isDynamic: false);
            AddFloatParameter("TransducerMinimumSpan", T("transducer_minimum_span"), 0, C(string.Empty), editable: false, readable: true, writable: false, insecure: true, isDynamic: false);

            AddEnumParameter("PrimaryVariableAlarmCode", T("alarm_code"), HartCommonTables.MSTAlarmSelectionCodes, HartCommonTables.MSTAlarmSelectionCodes[0], C(string.Empty), editable: true, readable: true, writable: true, insecure: true, isDynamic: false);
            AddEnumParameter("PrimaryVariableTransferFunctionCode", T("transfer_function_code"), HartCommonTables.MSTTransferFunctionCodes, HartCommonTables.MSTTransferFunctionCodes[0], C(string.Empty), editable: true, readable: true, writable: true, insecure: true, isDynamic: false);
            AddEnumParameter("RangeUnitsCode", T("range_units_code"), HartCommonTables.MSTEngineeringUnitsCodes, HartCommonTables.MSTEngineeringUnitsCodes[0], C(string.Empty), editable: true, readable: true, writable: true, insecure: true, isDynamic: false);
            AddFloatParameter("PrimaryVariableUpperRange", T("upper_range"), 0, C(string.Empty), editable: true, readable: true, writable: true, insecure: true, isDynamic: false);
            AddFloatParameter("PrimaryVariableLowerRange", T("lower_range"), 0, C(string.Empty), editable: true, readable: true, writable: true, insecure: true, isDynamic: false);
            // Damping is in seconds with a minimum of 0, matching the offline parameter.
            AddFloatParameter("PrimaryVariableDamping", T("damping"), 0, T("seconds"), editable: true, readable: true, writable: true, insecure: true, isDynamic: false).MinimumValue = 0;
            // WriteProtectCode exists only in the online set and is editable and writable.
            AddEnumParameter("WriteProtectCode", T("write_protect_code"), HartCommonTables.WriteProtectCodes, HartCommonTables.WriteProtectCodes[0], C(string.Empty), editable: true, readable: true, writable: true, insecure: true, isDynamic: false);

            UIntOnlineParameter assemblyNumberParameter = AddUIntParameter("AssemblyNumber", T("assembly_number"), 0, C(string.Empty), editable: true, readable: true, writable: true, insecure: true, isDynamic: false);
            // Same 0 to 16777215 bounds as the offline AssemblyNumber, so a value accepted on one
            // side is in range on the other.
            assemblyNumberParameter.MaximumValue = 16777215;
            assemblyNumberParameter.MinimumValue = 0;

            // Extended device status - Loop Test
            FloatOnlineParameter fixedCurrentValuParameter = AddFloatParameter("FixedCurrentValue", T("fixed_current_value"), 0, T("milli_amperes"), editable: false, readable: false, writable: true, insecure: false, isDynamic: false);
            // FixedCurrentValue is writable but neither editable nor readable, with insecure
            // false; its range is 0 to 20 milliamperes.
            fixedCurrentValuParameter.MinimumValue = 0;
            fixedCurrentValuParameter.MaximumValue = 20;

            // MeasuredCurrentZero starts at 4 mA and MeasuredCurrentGain at 20 mA, the two ends of
            // a 4–20 mA loop; both pass the same measured_current key to T for their label.
            AddFloatParameter("MeasuredCurrentZero", T("measured_current"), 4, T("milli_amperes"), editable: true, readable: false, writable: true, insecure: false, isDynamic: false);
            AddFloatParameter("MeasuredCurrentGain", T("measured_current"), 20, T("milli_amperes"), editable: true, readable: false, writable: true, insecure: false, isDynamic: false);

            // Extended device status - Display
            AddEnumParameter("Display1VariableCode", T("display1_variable_code"), HartCommonTables.MSTDisplayVariablesCodes, HartCommonTables.MSTDisplayVariablesCodes[0], C(string.Empty), editable: true, readable: true, writable: true, insecure: true, isDynamic: false);
            // The display slots use the same tables as offline, with editable and writable set.
            AddEnumParameter("Display1DigitsCode", T("display1_digits_code"), HartCommonTables.MSTDisplayDigitsCodes, HartCommonTables.MSTDisplayDigitsCodes[0], C(string.Empty), editable: true, readable: true, writable: true, insecure: true, isDynamic: false);
            AddEnumParameter("Display2VariableCode", T("display2_variable_code"), HartCommonTables.MSTDisplayVariablesCodes, HartCommonTables.MSTDisplayVariablesCodes[0], C(string.Empty), editable: true, readable: true, writable: true, insecure: true, isDynamic: false);
            AddEnumParameter("Display2DigitsCode", T("display2_digits_code"), HartCommonTables.MSTDisplayDigitsCodes, HartCommonTables.MSTDisplayDigitsCodes[0], C(string.Empty), editable: true, readable: true, writable: true, insecure: true, isDynamic: false);

            // The label and all parameters are in place before ApplyDefaultValues, which runs last
            // so every parameter above receives its default.
            DefaultParameterGroup.Label = C("Online Parameter");

            // Initialize the dataset with default values
            ApplyDefaultValues();
        }
        #endregion
    }
}
