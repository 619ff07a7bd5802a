namespace SydaRio.DtmManager.Parameter.SEFXMParameters
{
    /// <summary>
    /// The property ids of a VariableParameter
    /// </summary>
    public class VarPropertyIds
    {
        /// <summary>
        /// The ID of the Type property.
        /// </summary>
        public const ushort Type = 50;

        /// <summary>
        /// The ID of the Offset property.
        /// </summary>
        public const ushort Offset = 51;

        /// <summary>
        /// The ID of the Name property.
        /// </summary>
        public const ushort Name = 52;

        /// <summary>
        /// The ID of the Comment property.
        /// </summary>
        public const ushort Comment = 53;

        /// <summary>
        /// The ID of the ArrayCount property.
        /// </summary>
        public const ushort ArrayCount = 54;

        /// <summary>
        /// The ID of the Descriptor property.
        /// </summary>
        public const ushort Descriptor = 55;

        /// <summary>
        /// The ID of the Unit property.
        /// </summary>
        public const ushort Unit = 56;

        /// <summary>
        /// The ID of the Bit Offset property.
        /// </summary>
		public const ushort BitOffset = 57;

        /// <summary>
        /// The ID of the Bit Size property.
        /// </summary>
        public const ushort BitSize = 58;

        /// <summary>
        /// The ID of the FdtCipDataType property.
        /// </summary>
        public const ushort FdtCipDataType = 59;

        /// <summary>
        /// The ID of the Position property.
        /// </summary>
        public const ushort Position = 60;
    }
}
