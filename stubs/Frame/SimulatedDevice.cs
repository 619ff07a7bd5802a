// Stands in for the HART device (not a real MST885i): a simulated MST885i temperature transmitter that keeps
// its own values and answers the HART commands that the DTM's bus mapping and its UI send, with the HART
// response code and field device status byte.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Frame
{
    public class SimulatedDevice
    {
        public const byte Success = 0, InvalidSelection = 2, TooFewDataBytes = 5, InWriteProtectMode = 7, NotImplemented = 64;
        private const byte ConfigurationChanged = 0x40, LoopCurrentFixed = 0x08;

        public byte ManufacturerId = 0x60, DeviceType = 0x85, Preambles = 5, HartRevision = 7, DeviceRevision = 1, SoftwareRevision = 3;
        public uint DeviceId = 0x0A1B2C, FinalAssemblyNumber = 4711, TransducerSerialNumber = 8850;
        public byte PollingAddress, LoopCurrentMode = 1, PvUnit = 32, TransducerUnit = 32, AlarmCode, TransferFunction, RangeUnit = 32, WriteProtect;
        public byte Display1Variable, Display1Digits = 1, Display2Variable = 1, Display2Digits = 2;
        public string Tag = "MST885I", Descriptor = "TEMPERATURE", Message = "SIMULATED MST885I";
        public DateTime Date = new DateTime(2020, 5, 17);
        public float Pv = 21.5f, UpperRange = 100, LowerRange = 0, Damping = 1, UpperLimit = 850, LowerLimit = -200, MinimumSpan = 10;
        public float? FixedCurrent;
        public float TrimZero = 4, TrimGain = 20;
        public byte Status;
        public ushort ConfigurationChangeCounter;

        /// <summary>Every command the device was sent, in order.</summary>
        public readonly List<byte> Received = new List<byte>();

        public float PercentOfRange => (Pv - LowerRange) / (UpperRange - LowerRange) * 100;

        public float LoopCurrent => FixedCurrent ?? 4 + 16 * PercentOfRange / 100;

        /// <summary>Answers one command: the response data, with its response code and device status.</summary>
        public byte[] Answer(byte command, byte[] data, out byte responseCode, out byte deviceStatus)
        {
            lock (this)
            {
                Received.Add(command);
                data = data ?? new byte[0];
                responseCode = Success;
                byte[] answer = Run(command, data, ref responseCode);
                deviceStatus = (byte)(Status | (FixedCurrent.HasValue ? LoopCurrentFixed : 0));
                return answer;
            }
        }

        private static readonly Dictionary<byte, int> RequestLengths = new Dictionary<byte, int>
        {
            { 6, 1 }, { 17, 24 }, { 18, 21 }, { 19, 3 }, { 34, 4 }, { 35, 9 }, { 40, 4 }, { 44, 1 }, { 45, 4 }, { 46, 4 }, { 47, 1 }, { 129, 4 }, { 130, 1 }, { 131, 1 }
        };

        private byte[] Run(byte command, byte[] data, ref byte responseCode)
        {
            if (RequestLengths.TryGetValue(command, out int length))
            {
                if (data.Length < length)
                {
                    responseCode = TooFewDataBytes;
                    return new byte[0];
                }
                if (WriteProtect == 1 && command != 40 && command != 45 && command != 46 && command != 131)
                {
                    responseCode = InWriteProtectMode;
                    return new byte[0];
                }
            }

            switch (command)
            {
                case 0:
                    // HART 7 layout: after the device id come the response preambles, the number of device variables,
                    // the configuration change counter, the extended device status, the manufacturer identification
                    // code, the private label distributor code and the device profile.
                    return Bytes(254, ManufacturerId, DeviceType, Preambles, HartRevision, DeviceRevision, SoftwareRevision, 0x08, 0, U24(DeviceId),
                        Preambles, 1, U16(ConfigurationChangeCounter), 0, U16(ManufacturerId), U16(ManufacturerId), 1);
                case 1:
                    return Bytes(PvUnit, F(Pv));
                case 2:
                    return Bytes(F(LoopCurrent), F(PercentOfRange));
                case 3:
                    return Bytes(F(LoopCurrent), PvUnit, F(Pv));
                case 6:
                    PollingAddress = data[0];
                    if (data.Length > 1)
                        LoopCurrentMode = data[1];
                    return Changed(data);
                case 7:
                    return Bytes(PollingAddress, LoopCurrentMode);
                case 12:
                    return Packed(Message, 32);
                case 13:
                    return Bytes(Packed(Tag, 8), Packed(Descriptor, 16), (byte)Date.Day, (byte)Date.Month, (byte)(Date.Year - 1900));
                case 14:
                    return Bytes(U24(TransducerSerialNumber), TransducerUnit, F(UpperLimit), F(LowerLimit), F(MinimumSpan));
                case 15:
                    return Bytes(AlarmCode, TransferFunction, RangeUnit, F(UpperRange), F(LowerRange), F(Damping), WriteProtect, 250);
                case 16:
                    return U24(FinalAssemblyNumber);
                case 17:
                    Message = Unpack(data, 0, 24);
                    return Changed(data);
                case 18:
                    Tag = Unpack(data, 0, 6);
                    Descriptor = Unpack(data, 6, 12);
                    Date = new DateTime(1900 + data[20], data[19], data[18]);
                    return Changed(data);
                case 19:
                    FinalAssemblyNumber = (uint)(data[0] << 16 | data[1] << 8 | data[2]);
                    return Changed(data);
                case 34:
                    Damping = ToFloat(data, 0);
                    return Changed(data);
                case 35:
                    RangeUnit = data[0];
                    UpperRange = ToFloat(data, 1);
                    LowerRange = ToFloat(data, 5);
                    return Changed(data);
                case 36:
                    UpperRange = Pv;
                    return Changed(data);
                case 37:
                    LowerRange = Pv;
                    return Changed(data);
                case 38:
                    Status = (byte)(Status & ~ConfigurationChanged);
                    return data;
                case 40:
                    float current = ToFloat(data, 0);
                    FixedCurrent = current == 0 ? (float?)null : current;
                    return data;
                // A real device performs a device reset on command 42; this stub only leaves fixed
                // current mode and keeps every other value and the status byte as they were.
                case 42:
                    FixedCurrent = null;
                    return data;
                // On command 43 (Set Primary Variable Zero) a real device trims its PV so that it
                // reads zero; this stub leaves Pv unchanged and sets the lower range value to it
                // instead, as it does for command 37.
                case 43:
                    LowerRange = Pv;
                    return Changed(data);
                case 44:
                    PvUnit = RangeUnit = data[0];
                    return Changed(data);
                // On commands 45 and 46 a real device adjusts its analog output from the current
                // the master measured; this stub only stores the value, and LoopCurrent never uses
                // TrimZero or TrimGain.
                case 45:
                    TrimZero = ToFloat(data, 0);
                    return data;
                case 46:
                    TrimGain = ToFloat(data, 0);
                    return data;
                case 47:
                    if (data[0] > 8 && data[0] != 230)
                    {
                        responseCode = InvalidSelection;
                        return new byte[0];
                    }
                    TransferFunction = data[0];
                    return Changed(data);
                case 128:
                    return Bytes(Display1Variable, Display1Digits, Display2Variable, Display2Digits);
                case 129:
                    Display1Variable = data[0];
                    Display1Digits = data[1];
                    Display2Variable = data[2];
                    Display2Digits = data[3];
                    return Changed(data);
                case 130:
                    AlarmCode = data[0];
                    return Changed(data);
                case 131:
                    WriteProtect = data[0];
                    return Changed(data);
                default:
                    responseCode = NotImplemented;
                    return new byte[0];
            }
        }

        private byte[] Changed(byte[] data)
        {
            Status |= ConfigurationChanged;
            ConfigurationChangeCounter++;
            return data;
        }

        private static byte[] Bytes(params object[] parts)
        {
            var bytes = new List<byte>();
            foreach (object part in parts)
            {
                if (part is byte[] array)
                    bytes.AddRange(array);
                else
                    bytes.Add(Convert.ToByte(part));
            }
            return bytes.ToArray();
        }

        private static byte[] U16(uint value) => new[] { (byte)(value >> 8), (byte)value };

        private static byte[] U24(uint value) => new[] { (byte)(value >> 16), (byte)(value >> 8), (byte)value };

        private static byte[] F(float value) => BitConverter.GetBytes(value).Reverse().ToArray();

        private static float ToFloat(byte[] data, int offset) => BitConverter.ToSingle(data.Skip(offset).Take(4).Reverse().ToArray(), 0);

        /// <summary>HART packed ASCII: four 6-bit characters in three bytes, padded with spaces.</summary>
        public static byte[] Packed(string text, int characters)
        {
            string padded = (text ?? string.Empty).ToUpperInvariant().PadRight(characters).Substring(0, characters);
            var bytes = new byte[characters * 3 / 4];
            for (int i = 0; i < characters; i += 4)
            {
                int bits = 0;
                for (int j = 0; j < 4; j++)
                    bits = bits << 6 | (padded[i + j] & 0x3F);
                bytes[i / 4 * 3] = (byte)(bits >> 16);
                bytes[i / 4 * 3 + 1] = (byte)(bits >> 8);
                bytes[i / 4 * 3 + 2] = (byte)bits;
            }
            return bytes;
        }

        public static string Unpack(byte[] data, int offset, int count)
        {
            var text = new StringBuilder();
            for (int i = offset; i < offset + count; i += 3)
            {
                int bits = data[i] << 16 | data[i + 1] << 8 | data[i + 2];
                for (int j = 3; j >= 0; j--)
                {
                    int c = bits >> (6 * j) & 0x3F;
                    text.Append((char)(c < 0x20 ? c + 0x40 : c));
                }
            }
            return text.ToString().TrimEnd();
        }
    }
}
