/*
 * Converts a parameter's format and online property sets to and from lists of PropertyData
 * records. Each record is keyed by the id the matching interface member carries in its PropertyId
 * attribute. Serialize emits one record per property in a fixed order. Deserialize looks records
 * up by id, so input order does not matter, and it sets only the properties whose id is present,
 * leaving the rest unchanged. When an id appears more than once, the first record wins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SydaRio.DtmManager.Parameter.Interfaces;
using SydaRio.DtmManager.Parameter.Interfaces.Base;
using SydaRio.DtmManager.Parameter.Types;
namespace SydaRio.DtmManager.Parameter.Serialization
{
    /// <summary>
    /// Ties a concrete serializer to one property interface while reusing the static encoding
    /// helpers of the base Serializer.
    /// </summary>
    internal abstract class Serializer<T> : Serializer
    {
        public abstract IEnumerable<PropertyData> Serialize(T parameter);
        public abstract void Deserialize(T parameter, IEnumerable<PropertyData> data);
    }

    internal class FormatPropertiesSerializer : Serializer<IFormatProperties>
    {
        #region Overrides of Serializer<IFormatProperties>

        public override IEnumerable<PropertyData> Serialize(IFormatProperties parameter)
        {
            var messages = new List<PropertyData>();

            if (parameter.DisplayFormat != null)
            {
                messages.Add(new PropertyData(23, GetBytesFromString(parameter.DisplayFormat)));
            }
            else
            {
                // A null Data marks a null format, which keeps it distinct from an empty string,
                // since an empty string encodes to an empty array.
                messages.Add(new PropertyData(23, null));
            }

            if (parameter.EditFormat != null)
            {
                messages.Add(new PropertyData(24, GetBytesFromString(parameter.EditFormat)));
            }
            else
            {
                messages.Add(new PropertyData(24, null));
            }

            return messages;
        }

        /// <summary>
        /// A record with null Data sets the property to null, while a missing record leaves the
        /// current value in place.
        /// </summary>
        public override void Deserialize(IFormatProperties parameter, IEnumerable<PropertyData> data)
        {
            var messages = data.ToList();
            var displayFormat = messages.FirstOrDefault(it => it.PropertyId == 23);
            if (displayFormat != null)
            {
                if (displayFormat.Data != null)
                {
                    parameter.DisplayFormat = GetStringFromBytes(displayFormat.Data);
                }
                else
                {
                    parameter.DisplayFormat = null;
                }
            }

            var editFormat = messages.FirstOrDefault(it => it.PropertyId == 24);
            if (editFormat != null)
            {
                if (editFormat.Data != null)
                {
                    parameter.EditFormat = GetStringFromBytes(editFormat.Data);
                }
                else
                {
                    parameter.EditFormat = null;
                }
            }
        }

        #endregion
    }

    internal class OnlinePropertiesSerializer : Serializer<IOnlineProperties>
    {
        #region Overrides of Serializer<IOnlineProperties>

        /// <summary>
        /// Each bool becomes the one byte from BitConverter, and ErrorInfo is stored as plain
        /// UTF-16 bytes with no length prefix.
        /// </summary>
        public override IEnumerable<PropertyData> Serialize(IOnlineProperties parameter)
        {
            return new List<PropertyData>
            {
                new PropertyData(10, BitConverter.GetBytes(parameter.IsReadable)), 
                new PropertyData(11, BitConverter.GetBytes(parameter.IsWriteable)), 
                new PropertyData(6, BitConverter.GetBytes(parameter.IsInsecure)), 
                new PropertyData(14, GetBytesFromString(parameter.ErrorInfo)),
                new PropertyData(12, BitConverter.GetBytes(parameter.IsDynamic))
            };
        }

        /// <summary>
        /// Each bool is read from byte 0 of its record, where any nonzero byte counts as true.
        /// </summary>
        public override void Deserialize(IOnlineProperties parameter, IEnumerable<PropertyData> data)
        {
            var messages = data.ToList();

            var isReadable = messages.FirstOrDefault(it => it.PropertyId == 10); 
            if (isReadable != null)
            {
                parameter.IsReadable = BitConverter.ToBoolean(isReadable.Data, 0);
            }
            
            var isWriteable = messages.FirstOrDefault(it => it.PropertyId == 11);
            if (isWriteable != null)
            {
                parameter.IsWriteable = BitConverter.ToBoolean(isWriteable.Data, 0);
            }

            var isInsecure = messages.FirstOrDefault(it => it.PropertyId == 6);
            if (isInsecure != null)
            {
                parameter.IsInsecure = BitConverter.ToBoolean(isInsecure.Data, 0);
            }
            
            var errorInfo = messages.FirstOrDefault(it => it.PropertyId == 14);
            if (errorInfo != null)
            {
                parameter.ErrorInfo = GetStringFromBytes(errorInfo.Data);
            }

            var isDynamic = messages.FirstOrDefault(it => it.PropertyId == 12);
            if (isDynamic != null)
            {
                parameter.IsDynamic = BitConverter.ToBoolean(isDynamic.Data, 0);
            }

        }

        #endregion
    }

}
