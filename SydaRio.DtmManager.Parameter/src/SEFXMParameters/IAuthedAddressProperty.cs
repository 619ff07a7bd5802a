/*
 * Declares the address contract implemented by AuthedAddressOfflineParameter, the class named in
 * ParameterType. It adds ids 70 to 76 to the base properties.
 */
using SydaRio.DtmManager.Generator;
using SydaRio.DtmManager.Parameter.Interfaces.Base;

namespace SydaRio.DtmManager.Parameter.SEFXMParameters
{
    [ParameterType("AuthedAddressOfflineParameter")]
    public interface IAuthedAddressProperty : IBaseProperties
    {
        // ip info 
        [PropertyId(70)]
        string IpAddress { get; set; }

        /// <summary>
        /// When this flag is true, the implementing class also validates SubnetMask (72) against
        /// IpAddress (70).
        /// </summary>
        [PropertyId(71)]
        bool Subnet { get; set; }

        [PropertyId(72)]
        string SubnetMask { get; set; }

        [PropertyId(73)]
        bool Ftp { get; set; }

        [PropertyId(74)]
        bool Http { get; set; }

        [PropertyId(75)]
        bool Snmp { get; set; }

        [PropertyId(76)]
        bool Eip { get; set; }
    }
}
