using System;

namespace Valnelia.MST885i.Dtm.Shared.HartObjects
{
    /// <summary>
    /// The field device status byte of a HART response.
    /// </summary>
    [Flags]
    public enum DeviceStatusEnum : byte
    {
        None = 0x00,
        PrimaryVariableOutOfLimits = 0x01,
        NonPrimaryVariableOutOfLimits = 0x02,
        LoopCurrentSaturated = 0x04,
        LoopCurrentFixed = 0x08,
        MoreStatusAvailable = 0x10,
        ColdStart = 0x20,
        ConfigurationChanged = 0x40,
        DeviceMalfunction = 0x80
    }

    /// <summary>
    /// The communication error bits of a HART response's first status byte, its high bit masked off.
    /// </summary>
    [Flags]
    public enum CommunicationStatusEnum : byte
    {
        None = 0x00,
        BufferOverflow = 0x02,
        LongitudinalParityError = 0x08,
        FramingError = 0x10,
        OverrunError = 0x20,
        VerticalParityError = 0x40
    }
}
