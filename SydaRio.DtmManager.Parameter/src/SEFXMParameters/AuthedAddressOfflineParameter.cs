/*
 * Holds one device address setting: an IPv4 address, a subnet flag, a subnet mask and four
 * protocol flags, each stored in the base class's property store under ids 70 to 76.
 * CollectPropertyData turns each value into a byte entry, and ApplyPropertyData reads back
 * whichever of those ids are present. When the address, subnet flag or mask is validated,
 * ValidateInternal clears the result and runs the address checks and then the subnet checks. A
 * check can only set IsValid to false, and the last failing check decides which error token
 * remains.
 */
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter.Interfaces;
using SydaRio.DtmManager.Parameter.Interfaces.Base;
using SydaRio.DtmManager.Parameter.Rules;
using SydaRio.DtmManager.Parameter.Serialization;
using SydaRio.DtmManager.Parameter.Types;
using SE.FXM.CipDatatypes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Text;

namespace SydaRio.DtmManager.Parameter.SEFXMParameters
{
    public class AuthedAddressOfflineParameter : TypeParameterBase, IAuthedAddressProperty
    {
        /// <summary>
        /// Each id is this base plus an offset from 0 to 6, giving 70 to 76. These values match the
        /// PropertyId attributes on IAuthedAddressProperty, so the two must be changed together.
        /// </summary>
        const ushort PROPERTY_ID_BASE_IP_ADDRESS = 70;

        /// <summary>
        /// Adds no state of its own; every value lives in the base store, keyed by property id.
        /// </summary>
        public AuthedAddressOfflineParameter(ValueSource valueSource) : base(valueSource)
        {
        }

        #region Properties
        /// <summary>
        /// Stored as free text under id 70 and only parsed during validation, so any string can be
        /// set.
        /// </summary>
        public string IpAddress
        {
            get { return this.GetInternalValue<string>(PROPERTY_ID_BASE_IP_ADDRESS + 0); }
            set { this.SetInternalValue<string>(PROPERTY_ID_BASE_IP_ADDRESS + 0, value); }
        }
        /// <summary>
        /// Id 71. When true, ValidateIpAddressWithSubnetmask also checks SubnetMask against
        /// IpAddress; when false, the mask is ignored.
        /// </summary>
        public bool Subnet
        {
            get { return this.GetInternalValue<bool>(PROPERTY_ID_BASE_IP_ADDRESS + 1); }
            set { this.SetInternalValue<bool>(PROPERTY_ID_BASE_IP_ADDRESS + 1, value); }
        }
        public string SubnetMask
        {
            get { return this.GetInternalValue<string>(PROPERTY_ID_BASE_IP_ADDRESS + 2); }
            set { this.SetInternalValue<string>(PROPERTY_ID_BASE_IP_ADDRESS + 2, value); }
        }

        public bool Ftp
        {
            get { return this.GetInternalValue<bool>(PROPERTY_ID_BASE_IP_ADDRESS + 3); }
            set { this.SetInternalValue<bool>(PROPERTY_ID_BASE_IP_ADDRESS + 3, value); }
        }
        public bool Http
        {
            get { return this.GetInternalValue<bool>(PROPERTY_ID_BASE_IP_ADDRESS + 4); }
            set { this.SetInternalValue<bool>(PROPERTY_ID_BASE_IP_ADDRESS + 4, value); }
        }
        public bool Snmp
        {
            get { return this.GetInternalValue<bool>(PROPERTY_ID_BASE_IP_ADDRESS + 5); }
            set { this.SetInternalValue<bool>(PROPERTY_ID_BASE_IP_ADDRESS + 5, value); }
        }
        public bool Eip
        {
            get { return this.GetInternalValue<bool>(PROPERTY_ID_BASE_IP_ADDRESS + 6); }
            set { this.SetInternalValue<bool>(PROPERTY_ID_BASE_IP_ADDRESS + 6, value); }
        }
        #endregion

        /// <summary>
        /// Writes seven entries in id order from 70 to 76. Strings go through Serializer and bools
        /// through BitConverter.GetBytes, which gives one byte per flag.
        /// </summary>
        protected override void CollectPropertyData(List<PropertyData> propertyData)
        {
            // Collect address info
            propertyData.Add(new PropertyData(PROPERTY_ID_BASE_IP_ADDRESS + 0, Serializer.GetBytesFromString(this.IpAddress)));
            propertyData.Add(new PropertyData(PROPERTY_ID_BASE_IP_ADDRESS + 1, BitConverter.GetBytes(this.Subnet)));
            propertyData.Add(new PropertyData(PROPERTY_ID_BASE_IP_ADDRESS + 2, Serializer.GetBytesFromString(this.SubnetMask)));

            // Collect protocol flags
            propertyData.Add(new PropertyData(PROPERTY_ID_BASE_IP_ADDRESS + 3, BitConverter.GetBytes(this.Ftp)));
            propertyData.Add(new PropertyData(PROPERTY_ID_BASE_IP_ADDRESS + 4, BitConverter.GetBytes(this.Http)));
            propertyData.Add(new PropertyData(PROPERTY_ID_BASE_IP_ADDRESS + 5, BitConverter.GetBytes(this.Snmp)));
            propertyData.Add(new PropertyData(PROPERTY_ID_BASE_IP_ADDRESS + 6, BitConverter.GetBytes(this.Eip)));
        }

        /// <summary>
        /// Each id is looked up with FirstOrDefault, so an absent id leaves the current value
        /// unchanged and, for duplicate ids, the first entry wins. Flags are read from byte 0 with
        /// BitConverter.ToBoolean: any non-zero byte gives true, and an empty data array throws.
        /// </summary>
        protected override void ApplyPropertyData(List<PropertyData> propertyData)
        {
            // IP address
            PropertyData propertyDataIpAddress = propertyData.FirstOrDefault(it => it.PropertyId == (PROPERTY_ID_BASE_IP_ADDRESS + 0));
            if (propertyDataIpAddress != null)
                this.IpAddress = Serializer.GetStringFromBytes(propertyDataIpAddress.Data);

            // Subnet
            PropertyData propertyDataSubnet = propertyData.FirstOrDefault(it => it.PropertyId == (PROPERTY_ID_BASE_IP_ADDRESS + 1));
            if (propertyDataSubnet != null)
                this.Subnet = BitConverter.ToBoolean(propertyDataSubnet.Data, 0);

            // Subnet mask
            PropertyData propertyDataSubnetMask = propertyData.FirstOrDefault(it => it.PropertyId == (PROPERTY_ID_BASE_IP_ADDRESS + 2));
            if (propertyDataSubnetMask != null)
                this.SubnetMask = Serializer.GetStringFromBytes(propertyDataSubnetMask.Data);

            // Ftp
            PropertyData propertyDataFtp = propertyData.FirstOrDefault(it => it.PropertyId == (PROPERTY_ID_BASE_IP_ADDRESS + 3));
            if (propertyDataFtp != null)
                this.Ftp = BitConverter.ToBoolean(propertyDataFtp.Data, 0);

            // Http
            PropertyData propertyDataHttp = propertyData.FirstOrDefault(it => it.PropertyId == (PROPERTY_ID_BASE_IP_ADDRESS + 4));
            if (propertyDataHttp != null)
                this.Http = BitConverter.ToBoolean(propertyDataHttp.Data, 0);

            // Snmp
            PropertyData propertyDataSnmp = propertyData.FirstOrDefault(it => it.PropertyId == (PROPERTY_ID_BASE_IP_ADDRESS + 5));
            if (propertyDataSnmp != null)
                this.Snmp = BitConverter.ToBoolean(propertyDataSnmp.Data, 0);

            // Eip
            PropertyData propertyDataEip = propertyData.FirstOrDefault(it => it.PropertyId == (PROPERTY_ID_BASE_IP_ADDRESS + 6));
            if (propertyDataEip != null)
                this.Eip = BitConverter.ToBoolean(propertyDataEip.Data, 0);
        }

        #region IBaseProperties related
        /// <summary>
        /// Base property ids (1, 4, 5, 9, 11, 20, 21, 29) are shared with the base interface and sit
        /// below the address ids, so they must not collide with 70 to 76.
        /// </summary>
        public ResourceToken Label
        {
            get { return this.GetInternalValue<ResourceToken>(4); }
            set { this.SetInternalValue<ResourceToken>(4, value); }
        }

        public ResourceToken Description
        {
            get { return this.GetInternalValue<ResourceToken>(21); }
            set { this.SetInternalValue<ResourceToken>(21, value); }
        }

        public ResourceToken Unit
        {
            get { return this.GetInternalValue<ResourceToken>(5); }
            set { this.SetInternalValue<ResourceToken>(5, value); }
        }

        public bool IsEditable
        {
            get { return this.GetInternalValue<bool>(1); }
            set { this.SetInternalValue<bool>(1, value); }
        }

        /// <summary>
        /// IsValid (id 9) and ValidationError (id 11) are the pair that ValidateInternal and its
        /// helpers write.
        /// </summary>
        public bool IsValid
        {
            get { return this.GetInternalValue<bool>(9); }
            set { this.SetInternalValue<bool>(9, value); }
        }

        public ResourceToken ValidationError
        {
            get { return this.GetInternalValue<ResourceToken>(11); }
            set { this.SetInternalValue<ResourceToken>(11, value); }
        }

        public bool Visible
        {
            get { return this.GetInternalValue<bool>(20); }
            set { this.SetInternalValue<bool>(20, value); }
        }

        public bool Active
        {
            get { return this.GetInternalValue<bool>(29); }
            set { this.SetInternalValue<bool>(29, value); }
        }

        #endregion

        /// <summary>
        /// Runs base validation first. Only ids 70, 71 and 72 trigger address checks, and the case
        /// order does not matter. The protocol flags at 73 to 76 get no check here. The result is
        /// reset to valid before both helpers run, so a stale error does not outlive the input that
        /// caused it.
        /// </summary>
        protected override void ValidateInternal(ushort propertyId)
        {
            base.ValidateInternal(propertyId);
            switch (propertyId)
            {
                case PROPERTY_ID_BASE_IP_ADDRESS + 0:
                case PROPERTY_ID_BASE_IP_ADDRESS + 2:
                case PROPERTY_ID_BASE_IP_ADDRESS + 1:
                    ValidationError = null;
                    IsValid = true;
                    ValidateIpAddress();
                    ValidateIpAddressWithSubnetmask();
                    break;
            }

        }

        /// <summary>
        /// Does nothing unless Subnet is true. An empty mask fails at once. An unparsable IpAddress
        /// returns silently because ValidateIpAddress has already reported it.
        /// </summary>
        private void ValidateIpAddressWithSubnetmask()
        {
            if (Subnet==true)
            {
                // Check if subnet mask is empty 
                if (string.IsNullOrEmpty(SubnetMask))
                {
                    this.ValidationError = ValidationError = new ResourceToken("", "ERROR_MISSING_SUBNET_MASK");
                    this.IsValid = false;
                    return;
                }
                IPAddress ipAddress;
                IPAddress subnetMask;
                if (!IPAddress.TryParse(IpAddress, out ipAddress))
                    return;
                if (!IPAddress.TryParse(SubnetMask, out subnetMask))
                {
                    this.ValidationError = new ResourceToken("", "ERROR_INVALID_SUBNETMASK");
                    this.IsValid = false;
                    return;
                }
                int subnetInt = BitConverter.ToInt32(subnetMask.GetAddressBytes().Reverse().ToArray(), 0);
                // Parses the same mask string again and inverts it, so it equals ~subnetInt: the
                // host bits, which are 0x000000FF for a /24 mask.
                int subnetComp = ~ BitConverter.ToInt32(IPAddress.Parse(SubnetMask).GetAddressBytes().Reverse().ToArray(), 0);
                int ipInt = BitConverter.ToInt32(ipAddress.GetAddressBytes().Reverse().ToArray(), 0);
                // Checking if subnet mask is valid
                if (!subnetMask.IsValidSubnetMask())
                {
                    this.ValidationError = ValidationError = new ResourceToken("", "ERROR_INVALID_SUBNETMASK");
                    this.IsValid = false;
                    return;
                }
                // Checking network id 
                int networkIP = ipInt & subnetInt;
                if (networkIP == 0)
                {
                    IsValid = false;
                    ValidationError = new ResourceToken("", "ERROR_NETWORK_ID_IPADDRESS");
                }
                // Checking host id
                int hostIP = ipInt & (~subnetInt);
                if (hostIP == 0)
                {
                    this.IsValid = false;
                    this.ValidationError = new ResourceToken("", "ERROR_HOST_ID_IPADDRESS");
                }
                // Checking broadcast Ip
                if (((ipInt & subnetComp) == subnetComp))
                {
                   this.IsValid = false;
                    this.ValidationError = new ResourceToken("", "ERROR_BROADCAST_IPADDRESS");
                }
            }
        }

        /// <summary>
        /// An unparsable string gets the invalid-address token. Otherwise the range, loopback,
        /// class D, link-local and last-octet checks run in that order, and each failing check
        /// overwrites the token set by the ones before it.
        /// </summary>
        private void ValidateIpAddress()
        {
            IPAddress parsedIp = null;
            if (IPAddress.TryParse(IpAddress, out parsedIp))
            {
                //Ipv4 address to 32 binary numbers
                Int64 ipAddressInt = BitConverter.ToInt32(parsedIp.GetAddressBytes().Reverse().ToArray(), 0);

                // Class A  1.0.0.0 -- 126.255.255.255
                Int64 loClassA1 = BitConverter.ToInt32(IPAddress.Parse("1.0.0.0").GetAddressBytes().Reverse().ToArray(), 0);
                Int64 hiClassA1 = BitConverter.ToInt32(IPAddress.Parse("126.255.255.255").GetAddressBytes().Reverse().ToArray(), 0);

                // Class B and C  128.0.0.0 -- 223.255.255.255
                Int64 loClassB2 = BitConverter.ToInt32(IPAddress.Parse("128.0.0.0").GetAddressBytes().Reverse().ToArray(), 0);
                Int64 hiClassB2 = BitConverter.ToInt32(IPAddress.Parse("223.255.255.255").GetAddressBytes().Reverse().ToArray(), 0);

                // Allows only first octets 1 to 126 and 128 to 223. Addresses such as 0.x, 127.x
                // and 224.x and above fail here, and the checks below may replace the token with a
                // more specific one.
                if (!((ipAddressInt >= loClassA1 && ipAddressInt <= hiClassA1) || (ipAddressInt >= loClassB2 && ipAddressInt <= hiClassB2)))
                {
                    IsValid = false;
                    ValidationError = new ResourceToken("", "ERROR_RANGE_IPADDRESS");
                }

                //Local Addr 127.x.x.x
                byte[] address = parsedIp.GetAddressBytes();
                // For a 127.x.x.x address, the loopback token replaces the range token set just
                // above.
                if (IPAddress.IsLoopback(parsedIp) && address[0] != 255)
                {
                    IsValid = false;
                    ValidationError = new ResourceToken("", "ERROR_LOOPBACK_IPADDRESS");
                }

                //  Node addr 224.0.0.0 --- 239.255.255.255
                Int64 loD = BitConverter.ToInt32(IPAddress.Parse("224.0.0.0").GetAddressBytes().Reverse().ToArray(), 0);
                Int64 hiD = BitConverter.ToInt32(IPAddress.Parse("239.255.255.255").GetAddressBytes().Reverse().ToArray(), 0);
                // Addresses from 224.x to 239.x already failed the range check; this replaces that
                // token with the class D one.
                if (ipAddressInt >= loD && ipAddressInt <= hiD)
                {
                    IsValid = false;
                    ValidationError = new ResourceToken("", "ERROR_CLASS_D_IPADDRESS");
                }

                // Auto configurator local Address  169.254.0.1 ---  169.254.255.254  
                Int64 loApipa = BitConverter.ToInt32(IPAddress.Parse("169.254.0.0").GetAddressBytes().Reverse().ToArray(), 0);
                Int64 hiApipa = BitConverter.ToInt32(IPAddress.Parse("169.254.255.255").GetAddressBytes().Reverse().ToArray(), 0);
                // 169.254.x.x lies inside the allowed range, so this is the only check that
                // rejects it.
                if (ipAddressInt >= loApipa && ipAddressInt <= hiApipa)
                {
                    IsValid = false;
                    ValidationError = new ResourceToken("", "ERROR_APIPA_IPADDRESS");
                }

                // Broadcast addr x.x.x.255
                byte[] ipv4 = parsedIp.GetAddressBytes();
                if (ipv4[3] == 255)
                {
                    IsValid = false;
                    ValidationError = new ResourceToken("", "ERROR_BROADCAST_IPADDRESS");
                    return;
                }
            }
            else
            {
                IsValid = false;
                ValidationError = new ResourceToken("", "ERROR_INVALID_IPADDRESS");
            }
        }
    }

}
