/*
 * Turns a complex parameter into a flat byte array of property records and back. Serialize asks
 * CollectPropertyData for a list of id/data records and writes each one as its id, an Int32 length
 * and the raw bytes. Deserialize reads records until the stream ends and hands the whole list to
 * ApplyPropertyData. The base hooks add or read records for whichever of IBaseProperties,
 * IOnlineProperties and IFormatProperties the instance implements, and derived types override them
 * to add their own records.
 */
using System.Collections.Generic;
using System.IO;
using SydaRio.DtmManager.Parameter.Interfaces.Base;
using SydaRio.DtmManager.Parameter.Serialization;
using SydaRio.DtmManager.Parameter.Rules;

namespace SydaRio.DtmManager.Parameter.Types
{
    /// <summary>
    /// Base class for complex custom types.
    /// </summary>
    public abstract class ComplexTypeBase : ComplexTypeCore
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ComplexTypeBase"/> class.
        /// </summary>
        /// <param name="valueSource">The value source.</param>
        protected ComplexTypeBase(ValueSource valueSource) : base(valueSource) {}

        /// <summary>
        /// Serializes this instance to a byte array.
        /// </summary>
        /// <returns>The serialized data.</returns>
        public override byte[] Serialize()
        {
            // Overrides call this base first and then append their own records, so the record
            // order follows the class chain.
            var propertyData = new List<PropertyData>();
            CollectPropertyData(propertyData);

            BinaryWriter writer;
            byte[] retVal;
            
            using (var stream = new MemoryStream())
            {
                writer = new BinaryWriter(stream);

                foreach (var data in propertyData)
                {
                    writer.Write(data.PropertyId);

                    // A null payload is written as length zero with no bytes, so after Deserialize
                    // it comes back as an empty array, not null.
                    if(data.Data != null)
                    {
                        writer.Write(data.Data.Length);
                        writer.Write(data.Data);
                    }
                    else
                    {
                        writer.Write(0);
                    }
                }

                // Closing flushes the writer into the stream; MemoryStream.ToArray still returns
                // the contents after the stream is closed.
                writer.Close();
                retVal = stream.ToArray();
            }

            return retVal;
        }

        /// <summary>
        /// Deserializes the specified byte array.
        /// </summary>
        /// <param name="bytes">The byte array.</param>
        public override void Deserialize(byte[] bytes)
        {
            var propertyData = new List<PropertyData>();

            using (var stream = new MemoryStream(bytes, false))
            {
                var reader = new BinaryReader(stream);

                // Each pass reads one whole record; if the buffer ends partway through a header,
                // ReadInt32 throws EndOfStreamException.
                while (stream.Position < stream.Length)
                {
                    // Both header fields are read as Int32, so a record with a 3-byte payload
                    // takes the 8 header bytes plus 3 payload bytes.
                    var propertyId = reader.ReadInt32();
                    var dataLength = reader.ReadInt32();

                    byte[] data;

                    // A zero or negative length gives an empty array and reads no bytes; if the
                    // stream ends early, ReadBytes returns fewer bytes than asked for.
                    if (dataLength > 0)
                    {
                        data = reader.ReadBytes(dataLength);
                    }
                    else
                    {
                        data = new byte[0];
                    }

                    propertyData.Add(new PropertyData(propertyId, data));
                }
            }

            // This runs only after the whole buffer is parsed, so every hook sees all records and
            // picks out the ids it handles.
            ApplyPropertyData(propertyData);
        }

        /// <summary>
        /// Collects the property data for serialization.
        /// </summary>
        /// <param name="propertyData">The property data.</param>
        protected virtual void CollectPropertyData(List<PropertyData> propertyData)
        {
            // Each group is added only when the instance implements its interface; an instance
            // with none of the three adds nothing here.
            var baseProperties = this as IBaseProperties;

            if (baseProperties != null)
            {
                var baseSerializer = new BasePropertiesSerializer();

                var basePropertyData = baseSerializer.Serialize(baseProperties);
                propertyData.AddRange(basePropertyData);
            }

            var onlineProperties = this as IOnlineProperties;

            if (onlineProperties != null)
            {
                var onlineSerializer = new OnlinePropertiesSerializer();

                var onlinePropertyData = onlineSerializer.Serialize(onlineProperties);
                propertyData.AddRange(onlinePropertyData);
            }

            var formatProperties = this as IFormatProperties;

            if (formatProperties != null)
            {
                var formatSerializer = new FormatPropertiesSerializer();

                var formatPropertyData = formatSerializer.Serialize(formatProperties);
                propertyData.AddRange(formatPropertyData);
            }
        }

        /// <summary>
        /// Applies the property data.
        /// </summary>
        /// <param name="propertyData">The property data.</param>
        protected virtual void ApplyPropertyData(List<PropertyData> propertyData)
        {
            // Each serializer gets the full record list and reads only its own records, in the
            // same group order used when collecting.
            var baseProperties = this as IBaseProperties;

            if (baseProperties != null)
            {
                var baseSerializer = new BasePropertiesSerializer();
                baseSerializer.Deserialize(baseProperties, propertyData);
            }

            var onlineProperties = this as IOnlineProperties;

            if (onlineProperties != null)
            {
                var onlineSerializer = new OnlinePropertiesSerializer();
                onlineSerializer.Deserialize(onlineProperties, propertyData);
            }

            var formatProperties = this as IFormatProperties;

            if (formatProperties != null)
            {
                var formatSerializer = new FormatPropertiesSerializer();
                formatSerializer.Deserialize(formatProperties, propertyData);
            }
        }
    }
}
