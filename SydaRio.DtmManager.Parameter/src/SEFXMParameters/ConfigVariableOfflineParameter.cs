/*
 * Keeps the attributes of an offline configuration variable in the base class's internal value
 * store, each under a fixed numeric id from 50 to 60. CollectPropertyData turns each attribute
 * into a PropertyData record with the same id, and ApplyPropertyData reads records back by id and
 * sets the matching property. Strings and the VarType name go through Serializer's string
 * encoding, uint values through BitConverter, and the CIP data type travels as one byte. Records
 * missing from the input leave the current value unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SE.FXM.CipDatatypes;
using SydaRio.DtmManager.Parameter.Rules;
using SydaRio.DtmManager.Parameter.Serialization;
using SydaRio.DtmManager.Parameter.Types;
using SE.FXM.VariableEditor.DataModel;

namespace SydaRio.DtmManager.Parameter.SEFXMParameters
{
    public class ConfigVariableOfflineParameter : TypeParameterBase, IConfigVariableProperty
    {
        public ConfigVariableOfflineParameter(ValueSource valueSource) : base(valueSource)
        {
        }

        #region STANDARD PARAMETER PROPERTIES

        public VarTypes VarType
        {
            // Id 50 is also the PropertyData id in both serialization methods, so a change here
            // must be made in all three places or saved data stops round-tripping.
            get => GetInternalValue<VarTypes>(50);
            set => SetInternalValue<VarTypes>(50, value);
        }

        public uint VarOffset
        {
            get => GetInternalValue<uint>(51);
            set => SetInternalValue<uint>(51, value);
        }

        public string VarName
        {
            get => GetInternalValue<string>(52);
            set => SetInternalValue<string>(52, value);
        }

        public string VarComment
        {
            get => GetInternalValue<string>(53);
            set => SetInternalValue<string>(53, value);
        }

        public uint VarArrayCount
        {
            get => GetInternalValue<uint>(54);
            set => SetInternalValue<uint>(54, value);
        }

        public string VarDescriptor
        {
            get => GetInternalValue<string>(55);
            set => SetInternalValue<string>(55, value);
        }

        public string VarUnit
        {
            get => GetInternalValue<string>(56);
            set => SetInternalValue<string>(56, value);
        }

        public uint VarBitOffset
        {
            get => GetInternalValue<uint>(57);
            set => SetInternalValue<uint>(57, value);
        }

        public uint VarBitSize
        {
            get => GetInternalValue<uint>(58);
            set => SetInternalValue<uint>(58, value);
        }

        public FxmCipDatatype VarFdtCipDataType
        {
            // Stored as the enum, but serialized as a single byte by the (byte) cast and read back
            // from Data[0].
            get => GetInternalValue<FxmCipDatatype>(59);
            set => SetInternalValue<FxmCipDatatype>(59, value);
        }

        public uint VarPosition
        {
            get => GetInternalValue<uint>(60);
            set => SetInternalValue<uint>(60, value);
        }

        #endregion

        #region ISerializableParameter

        /// <summary>
        /// Emits one record per property in id order 50 to 60. Null strings become empty strings,
        /// so every record carries data. BitConverter uses machine byte order: on a little-endian
        /// machine, VarOffset 5 becomes the bytes 05 00 00 00.
        /// </summary>
        protected override void CollectPropertyData(List<PropertyData> propertyData)
        {
            // The enum is written by name, not by number, so ApplyPropertyData must parse it back
            // with Enum.Parse.
            propertyData.Add(new PropertyData(50, Serializer.GetBytesFromString(VarType.ToString())));
            propertyData.Add(new PropertyData(51, BitConverter.GetBytes(VarOffset)));
            propertyData.Add(new PropertyData(52, Serializer.GetBytesFromString(VarName ?? "")));
            propertyData.Add(new PropertyData(53, Serializer.GetBytesFromString(VarComment ?? "")));
            propertyData.Add(new PropertyData(54, BitConverter.GetBytes(VarArrayCount)));
            propertyData.Add(new PropertyData(55, Serializer.GetBytesFromString(VarDescriptor ?? "")));
            propertyData.Add(new PropertyData(56, Serializer.GetBytesFromString(VarUnit ?? "")));
            propertyData.Add(new PropertyData(57, BitConverter.GetBytes(VarBitOffset)));
            propertyData.Add(new PropertyData(58, BitConverter.GetBytes(VarBitSize)));
            propertyData.Add(new PropertyData(59, new[]{(byte)VarFdtCipDataType}));
            propertyData.Add(new PropertyData(60, BitConverter.GetBytes(VarPosition)));
        }

        /// <summary>
        /// FirstOrDefault means only the first record counts when an id is duplicated. Any id that
        /// is absent keeps its current value rather than being reset.
        /// </summary>
        protected override void ApplyPropertyData(List<PropertyData> propertyData)
        {
            var currentData = propertyData.FirstOrDefault(it => it.PropertyId == 50);
            if (currentData != null)
            {
                // Enum.Parse throws if the stored name is no longer a VarTypes member.
                VarType = (VarTypes)Enum.Parse(typeof(VarTypes), Serializer.GetStringFromBytes(currentData.Data));
            }

            currentData = propertyData.FirstOrDefault(it => it.PropertyId == 51);
            if (currentData != null)
            {
                // ToUInt32 reads four bytes from offset 0 and throws if Data is shorter.
                VarOffset = BitConverter.ToUInt32(currentData.Data, 0);
            }

            currentData = propertyData.FirstOrDefault(it => it.PropertyId == 52);
            if (currentData != null)
            {
                VarName = Serializer.GetStringFromBytes(currentData.Data);
            }

            currentData = propertyData.FirstOrDefault(it => it.PropertyId == 53);
            if (currentData != null)
            {
                VarComment = Serializer.GetStringFromBytes(currentData.Data);
            }

            currentData = propertyData.FirstOrDefault(it => it.PropertyId == 54);
            if (currentData != null)
            {
                VarArrayCount = BitConverter.ToUInt32(currentData.Data, 0);
            }

            currentData = propertyData.FirstOrDefault(it => it.PropertyId == 55);
            if (currentData != null)
            {
                VarDescriptor = Serializer.GetStringFromBytes(currentData.Data);
            }

            currentData = propertyData.FirstOrDefault(it => it.PropertyId == 56);
            if (currentData != null)
            {
                VarUnit = Serializer.GetStringFromBytes(currentData.Data);
            }

            currentData = propertyData.FirstOrDefault(it => it.PropertyId == 57);
            if (currentData != null)
            {
                VarBitOffset = BitConverter.ToUInt32(currentData.Data, 0);
            }

            currentData = propertyData.FirstOrDefault(it => it.PropertyId == 58);
            if (currentData != null)
            {
                VarBitSize = BitConverter.ToUInt32(currentData.Data, 0);
            }

            currentData = propertyData.FirstOrDefault(it => it.PropertyId == 59);
            if (currentData != null)
            {
                // Throws if the record's Data is empty, since element 0 is read unconditionally.
                VarFdtCipDataType = (FxmCipDatatype)currentData.Data[0];
            }

            currentData = propertyData.FirstOrDefault(it => it.PropertyId == 60);
            if (currentData != null)
            {
                VarPosition = BitConverter.ToUInt32(currentData.Data, 0);
            }
        }

        #endregion
    }
}
