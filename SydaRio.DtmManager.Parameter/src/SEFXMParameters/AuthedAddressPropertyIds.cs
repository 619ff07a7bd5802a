namespace SydaRio.DtmManager.Parameter.SEFXMParameters
{
    /// <summary>
    /// The property ids of a AuthedAddressParameter
    /// </summary>
    public class AuthedAddressPropertyIds
    {
        /// <summary>
        /// The ID of the IpAddress property
        /// </summary>
        public const ushort IpAddress = 70;

        /// <summary>
        /// The ID of the Subnet property
        /// </summary>
        public const ushort Subnet = 71;

        /// <summary>
        /// The ID of the SubnetMask property
        /// </summary>
        public const ushort SubnetMask = 72;

        /// <summary>
        /// The ID of the Ftp property
        /// </summary>
        public const ushort Ftp = 73;

        /// <summary>
        /// The ID of the Http property
        /// </summary>
        public const ushort Http = 74;

        /// <summary>
        /// The ID of the Snmp property
        /// </summary>
        public const ushort Snmp = 75;

        /// <summary>
        /// The ID of the Eip property
        /// </summary>
        public const ushort Eip = 76;
    }
}
