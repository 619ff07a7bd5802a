/*
 * Turns a parameter into a flat stream of byte records and back. Serialize asks the virtual
 * CollectPropertyData for a list of PropertyData items and writes each one as an id, a 32-bit byte
 * count and the raw bytes. Deserialize reads that stream back into a list and hands it to the
 * virtual ApplyPropertyData. The base collect and apply steps delegate to the base, online and
 * format property serializers for whichever of those interfaces the instance implements.
 * Subclasses extend both hooks, so any id they write must also be read back on the apply side.
 */
using System.Collections.Generic;
using System.IO;
using SydaRio.DtmManager.Parameter.Interfaces.Base;
using SydaRio.DtmManager.Parameter.Rules;
using SydaRio.DtmManager.Parameter.Serialization;

namespace SydaRio.DtmManager.Parameter.Types
{
    /// <summary>
    /// Base parameter type for standard numeric value types.
    /// </summary>
    public abstract class TypeParameterBase : ParameterCore
    {
        protected TypeParameterBase(ValueSource valueSource)
            :base(valueSource)
        {            
        }

        public override byte[] Serialize()
        {
            var propertyData = new List<PropertyData>();
            CollectPropertyData(propertyData);
            using(var ms = new MemoryStream())
            {
                var bw = new BinaryWriter(ms);        
                // write property id
                foreach (var pd in propertyData)
                {
                    bw.Write(pd.PropertyId);

                    // write property length
                    if (pd.Data != null)
                    {
                        // BinaryWriter writes a byte array with no length prefix, so this explicit
                        // count is the only thing that lets Deserialize find where the next record
                        // starts.
                        bw.Write(pd.Data.Length);
                        // write data
                        bw.Write(pd.Data);
                    }
                    else
                    {
                        // Null data is stored as a zero count with no body, and Deserialize reads
                        // it back as an empty array, not as null.
                        bw.Write(0);
                    }
                }
                // Close flushes the writer into the MemoryStream, and ToArray still returns the
                // contents after the stream is closed.
                bw.Close();

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Deserializes the specified data.
        /// </summary>
        /// <param name="bytes">The data to deserialize.</param>
        public override void Deserialize(byte[] bytes)
        {
            var propertyData = new List<PropertyData>();

            using (var ms = new MemoryStream(bytes, false))
            {
                using (var br = new BinaryReader(ms))
                {
                    // Records are read until the stream is used up. A trailing fragment shorter
                    // than the id and count fields makes ReadInt32 throw EndOfStreamException,
                    // while a short body only makes ReadBytes return fewer bytes than the count.
                    while (ms.Position < ms.Length)
                    {
                        // read property id
                        var id = br.ReadInt32();
                        // read property length
                        var length = br.ReadInt32();
                        byte[] data;
                        // read data
                        if (length > 0)
                        {
                            data = br.ReadBytes(length);
                        }
                        else
                        {
                            // A zero or negative count reads no body bytes and yields an empty
                            // array.
                            data = new byte[0];
                        }

                        propertyData.Add(new PropertyData(id, data));
                    }
                }
            }

            // The whole stream is parsed before any property is applied, so a malformed stream
            // throws without changing the parameter.
            ApplyPropertyData(propertyData);
        }

        /// <summary>
        /// Collects the property data.
        /// </summary>
        /// <param name="propertyData">The property data.</param>
        protected virtual void CollectPropertyData(List<PropertyData> propertyData)
        {
            // A group's records are added only when this instance implements that interface. The
            // order base, online, format, followed by whatever an override appends, fixes the
            // record order in the output.
            var bpInterface = this as IBaseProperties;
            if (bpInterface != null)
            {
                var basePropertyData = new BasePropertiesSerializer().Serialize(bpInterface);
                propertyData.AddRange(basePropertyData);
            }

            var opInterface = this as IOnlineProperties;

            if (opInterface != null)
            {
                var onlinePropertyData = new OnlinePropertiesSerializer().Serialize(opInterface);
                propertyData.AddRange(onlinePropertyData);
            }

            var formatPropInterface = this as IFormatProperties;

            if (formatPropInterface != null)
            {
                var formatPropertyData = new FormatPropertiesSerializer().Serialize(formatPropInterface);
                propertyData.AddRange(formatPropertyData);
            }
            
        }

        /// <summary>
        /// Applies the property data.
        /// </summary>
        /// <param name="propertyData">The property data.</param>
        protected virtual void ApplyPropertyData(List<PropertyData> propertyData)
        {
            // Each serializer receives the whole record list, not a filtered slice, and the groups
            // are applied in the same order they are collected.
            var bpInterface = this as IBaseProperties;
            if (bpInterface != null)
            {
                new BasePropertiesSerializer().Deserialize(bpInterface, propertyData);
            }

            var opInterface = this as IOnlineProperties;

            if (opInterface != null)
            {
                new OnlinePropertiesSerializer().Deserialize(opInterface, propertyData);
            }

            var formatPropInterface = this as IFormatProperties;

            if (formatPropInterface != null)
            {
                new FormatPropertiesSerializer().Deserialize(formatPropInterface, propertyData);
            }
            
        }

    }
}
