using System.Linq;
using SydaRio.DtmManager.Communication.Hart;

namespace Valnelia.MST885i.Dtm.Communication
{
    /// <summary>
    /// The HART commands that read and write the online parameters of the MST885i. Positions and
    /// lengths are given in bytes of the command's data (without the response code and status
    /// bytes); integers, floats (IEEE 754) and dates go most significant byte first.
    /// </summary>
    public class BusMappingModel : HartBusMappingModel
    {
        public override void SetupBusMapping()
        {
            // Response codes that are errors for every command (the others, e.g. 8 "set to
            // nearest possible value", are warnings and the data is still mapped).
            foreach (int code in new[] { 2, 3, 4, 5, 6, 7, 16, 32, 64 })
            {
                ErrorResponseCodes.Add(code);
            }

            // Universal commands.
            AddRead(0,
                P(1, 1, HartCommandDataFormat.Enum, "ManufacturerId"),
                P(3, 1, HartCommandDataFormat.Unsigned, "MinNumberPreambles"),
                P(4, 1, HartCommandDataFormat.Unsigned, "DeviceHartRevision"),
                P(5, 1, HartCommandDataFormat.Unsigned, "DeviceRevision"),
                P(6, 1, HartCommandDataFormat.Unsigned, "DeviceSoftwareRevision"),
                P(9, 3, HartCommandDataFormat.Unsigned, "DeviceId"),
                P(17, 2, HartCommandDataFormat.Enum, "ExtendedManufacturer_id"));
            AddRead(1,
                P(0, 1, HartCommandDataFormat.Enum, "PrimaryVariableUnitsCode"),
                P(1, 4, HartCommandDataFormat.Float, "PrimaryVariable"));
            AddRead(2,
                P(0, 4, HartCommandDataFormat.Float, "PrimaryVariableLoopCurrent"),
                P(4, 4, HartCommandDataFormat.Float, "PrimaryVariablePercentOfRange"));
            AddRead(3,
                P(0, 4, HartCommandDataFormat.Float, "PrimaryVariableLoopCurrentDynamic"),
                P(4, 1, HartCommandDataFormat.Enum, "PrimaryVariableUnitsCodeDynamic"),
                P(5, 4, HartCommandDataFormat.Float, "PrimaryVariableDynamic"));
            AddWrite(6, 0, new HartCommandData[]
            {
                P(0, 1, HartCommandDataFormat.Enum, "PollingAddress"),
                // Loop current mode: enabled.
                new HartConstantCommandData<byte>(8, 8, HartCommandDataFormat.Unsigned, 1)
            });
            AddRead(7, P(0, 1, HartCommandDataFormat.Enum, "PollingAddress"));
            AddRead(12, P(0, 24, HartCommandDataFormat.PackedAscii, "DeviceMessage"));
            AddRead(13, TagDescriptorDate());
            AddRead(14,
                P(0, 3, HartCommandDataFormat.Unsigned, "TransducerSerialNumber"),
                P(3, 1, HartCommandDataFormat.Enum, "TransducerUnitsCode"),
                P(4, 4, HartCommandDataFormat.Float, "TransducerUpperLimit"),
                P(8, 4, HartCommandDataFormat.Float, "TransducerLowerLimit"),
                P(12, 4, HartCommandDataFormat.Float, "TransducerMinimumSpan"));
            AddRead(15,
                P(0, 1, HartCommandDataFormat.Enum, "PrimaryVariableAlarmCode"),
                P(1, 1, HartCommandDataFormat.Enum, "PrimaryVariableTransferFunctionCode"),
                P(2, 1, HartCommandDataFormat.Enum, "RangeUnitsCode"),
                P(3, 4, HartCommandDataFormat.Float, "PrimaryVariableUpperRange"),
                P(7, 4, HartCommandDataFormat.Float, "PrimaryVariableLowerRange"),
                P(11, 4, HartCommandDataFormat.Float, "PrimaryVariableDamping"),
                P(15, 1, HartCommandDataFormat.Enum, "WriteProtectCode"));
            AddRead(16, P(0, 3, HartCommandDataFormat.Unsigned, "AssemblyNumber"));
            AddWrite(17, 0, new HartCommandData[] { P(0, 24, HartCommandDataFormat.PackedAscii, "DeviceMessage") });
            AddWrite(18, 0, TagDescriptorDate());
            AddWrite(19, 0, new HartCommandData[] { P(0, 3, HartCommandDataFormat.Unsigned, "AssemblyNumber") });

            // Common-practice commands.
            AddWrite(34, 0, new HartCommandData[] { P(0, 4, HartCommandDataFormat.Float, "PrimaryVariableDamping") });
            AddWrite(35, 0, new HartCommandData[]
            {
                P(0, 1, HartCommandDataFormat.Enum, "RangeUnitsCode"),
                P(1, 4, HartCommandDataFormat.Float, "PrimaryVariableUpperRange"),
                P(5, 4, HartCommandDataFormat.Float, "PrimaryVariableLowerRange")
            }, 9, 10, 11, 12, 13, 29);
            AddWrite(40, 0, new HartCommandData[] { P(0, 4, HartCommandDataFormat.Float, "FixedCurrentValue") }, 11);
            AddWrite(44, 0, new HartCommandData[] { P(0, 1, HartCommandDataFormat.Enum, "PrimaryVariableUnitsCode") }, 12);
            // The same command for the unit as command 3 reports it (a second transaction id).
            AddWrite(44, 1, new HartCommandData[] { P(0, 1, HartCommandDataFormat.Enum, "PrimaryVariableUnitsCodeDynamic") }, 12);
            AddWrite(45, 0, new HartCommandData[] { P(0, 4, HartCommandDataFormat.Float, "MeasuredCurrentZero") }, 9, 11);
            AddWrite(46, 0, new HartCommandData[] { P(0, 4, HartCommandDataFormat.Float, "MeasuredCurrentGain") }, 9, 11);
            AddWrite(47, 0, new HartCommandData[] { P(0, 1, HartCommandDataFormat.Enum, "PrimaryVariableTransferFunctionCode") });

            // Device-specific commands: no universal or common-practice command carries the
            // display settings, nor writes the alarm selection and write protect codes. Plain
            // layout, one byte per code; the write commands answer with their request data.
            HartCommandData[] display =
            {
                P(0, 1, HartCommandDataFormat.Enum, "Display1VariableCode"),
                P(1, 1, HartCommandDataFormat.Enum, "Display1DigitsCode"),
                P(2, 1, HartCommandDataFormat.Enum, "Display2VariableCode"),
                P(3, 1, HartCommandDataFormat.Enum, "Display2DigitsCode")
            };
            AddRead(128, display);
            AddWrite(129, 0, display);
            AddWrite(130, 0, new HartCommandData[] { P(0, 1, HartCommandDataFormat.Enum, "PrimaryVariableAlarmCode") });
            AddWrite(131, 0, new HartCommandData[] { P(0, 1, HartCommandDataFormat.Enum, "WriteProtectCode") });
        }

        /// <summary>Commands 13 and 18: tag (8 packed ASCII characters), descriptor (16) and date (day, month, year - 1900).</summary>
        private static HartCommandData[] TagDescriptorDate()
        {
            return new HartCommandData[]
            {
                P(0, 6, HartCommandDataFormat.PackedAscii, "DeviceTag"),
                P(6, 12, HartCommandDataFormat.PackedAscii, "Descriptor"),
                P(18, 3, HartCommandDataFormat.Date, "Date")
            };
        }

        private static HartParameterCommandData P(int bytePosition, int byteLength, HartCommandDataFormat format, string parameterId)
        {
            return new HartParameterCommandData(bytePosition * 8, byteLength * 8, format, parameterId);
        }

        private void AddRead(byte commandNumber, params HartCommandData[] responseData)
        {
            var command = new HartCommand(commandNumber, CommandType.Read);
            command.ResponseData.AddRange(responseData);
            HartCommands.Add(command);
        }

        /// <summary>
        /// A write command whose response repeats the request data; the parameters are mapped
        /// back from it.
        /// </summary>
        private void AddWrite(byte commandNumber, byte transactionId, HartCommandData[] requestData, params int[] errorResponseCodes)
        {
            var command = new HartCommand(commandNumber, transactionId, CommandType.Write);
            command.RequestData.AddRange(requestData);
            command.ResponseData.AddRange(requestData.OfType<HartParameterCommandData>());
            foreach (int code in errorResponseCodes)
            {
                command.ErrorResponseCodes.Add(code);
            }
            HartCommands.Add(command);
        }
    }
}
