/*
 * Packs the array's own properties and all its entries into one byte block, and rebuilds them from
 * it. The layout is: an Int32 length, the own-properties block, an Int32 entry count, then for
 * each entry its Id, an Int32 length and the entry's own serialized bytes. The own-properties
 * block is a run of records, each an Int32 id, an Int32 length and the data, built from
 * CollectPropertyData. Deserialize reads in the same order, applies the own properties, empties
 * the list, and recreates each entry through Insert. By default, own properties cover base, online
 * and format properties, whichever interfaces the instance implements.
 */
namespace SydaRio.DtmManager.Parameter.Types
{
    using System.Collections.Generic;
    using System.IO;
    using Rules;
    using Serialization;
    using Interfaces.Base;

    public abstract class ComplexTypeArrayBase<TEntryType> : ComplexTypeArrayCore<TEntryType>
        where TEntryType : IComplexType
    {
        protected ComplexTypeArrayBase(ValueSource valueSource) : base(valueSource)
        {
        }

        public override byte[] Serialize()
        {
            using (var stream = new MemoryStream())
            {
                var writer = new BinaryWriter(stream);

                // ComplexTypeArrayBase own properties.
                var ownProperties = SerializeOwnProperties();
                // The length prefix lets Deserialize skip the own block. An empty block is written
                // as a bare 0.
                writer.Write(ownProperties.Length);

                if (ownProperties.Length > 0)
                {
                    writer.Write(ownProperties);
                }

                // TEntryType properties.
                writer.Write(Count);

                for (var count = 0; count < Count; count++)
                {
                    var item = GetAt(count);
                    var id = item.Id;
                    // Deserialize reads this back with ReadString, so the Id must be written in
                    // BinaryWriter's length-prefixed string form.
                    writer.Write(id);

                    // Entries that are not ISerializableParameter get length 0 and no payload. On
                    // load they exist only as Insert creates them.
                    var parameterBytes = new byte[0];

                    if (item is ISerializableParameter iSerializableParameter)
                    {
                        parameterBytes = iSerializableParameter.Serialize();
                    }

                    writer.Write(parameterBytes.Length);

                    if (parameterBytes.Length > 0)
                    {
                        writer.Write(parameterBytes);
                    }
                }

                return stream.ToArray();
            }
        }

        /// <summary>
        /// For example, a record with id 51 and 4 data bytes takes 12 bytes: 51, then 4, then the
        /// data. Null data is written as length 0 with no bytes.
        /// </summary>
        protected virtual byte[] SerializeOwnProperties()
        {
            var datas = new List<PropertyData>();

            CollectPropertyData(datas);

            byte[] ret;

            using (var stream = new MemoryStream())
            {
                var writer = new BinaryWriter(stream);

                foreach (var propertyData in datas)
                {
                    // DeserializeOwnBytes reads the id with ReadInt32, so it must occupy four
                    // bytes here.
                    writer.Write(propertyData.PropertyId);
                    if (propertyData.Data != null)
                    {
                        writer.Write(propertyData.Data.Length);
                        writer.Write(propertyData.Data);
                    }
                    else
                    {
                        writer.Write(0);
                    }
                }

                // Closing also closes the MemoryStream. ToArray still returns the contents of a
                // closed MemoryStream.
                writer.Close();

                ret = stream.ToArray();
            }

            return ret;
        }

        public override void Deserialize(byte[] bytes)
        {
            using (var ms = new MemoryStream(bytes, false))
            {
                var reader = new BinaryReader(ms);
                var nOwnPropertiesBytes = reader.ReadInt32();

                if (nOwnPropertiesBytes > 0)
                {
                    var ownPropertyBytes = reader.ReadBytes(nOwnPropertiesBytes);
                    // Own properties are applied before the entries are cleared and rebuilt.
                    DeserializeOwnBytes(ownPropertyBytes);
                }

                var count = reader.ReadInt32();

                // Remove existing arrays element.
                while (Count > 0)
                {
                    // Existing entries are removed so the list ends with exactly the stored count.
                    RemoveAt(0);
                }

                for (var i = 0; i < count; i++)
                {
                    var currentId = reader.ReadString();

                    // The list is empty at this point, so index i appends entries in their saved
                    // order.
                    var element = Insert(i, currentId);

                    // Recupero la size del byte array dell'elemento.
                    var size = reader.ReadInt32();

                    // A payload is read only when its size is positive and the new element can
                    // deserialize.
                    if (size > 0 && element is ISerializableParameter serializableParameter)
                    {
                        var elementBytes = reader.ReadBytes(size);
                        serializableParameter.Deserialize(elementBytes);
                    }
                }
            }
        }

        /// <summary>
        /// Splits the own-properties block back into records and applies them all at once. A size
        /// of 0 yields an empty data array rather than null.
        /// </summary>
        private void DeserializeOwnBytes(byte[] bytes)
        {
            var propertyData = new List<PropertyData>();

            using (var ms = new MemoryStream(bytes, false))
            {
                var reader = new BinaryReader(ms);

                // A truncated trailing record makes ReadInt32 throw an end-of-stream exception.
                while (ms.Position < ms.Length)
                {
                    var currentId = reader.ReadInt32();
                    var size = reader.ReadInt32();
                    byte[] currentData;

                    if (size > 0)
                    {
                        currentData = reader.ReadBytes(size);
                    }
                    else
                    {
                        currentData = new byte[0];
                    }

                    propertyData.Add(new PropertyData(currentId, currentData));
                }
            }

            ApplyPropertyData(propertyData);
        }

        /// <summary>
        /// Subclasses can override this to add their own ids. Its counterpart ApplyPropertyData
        /// must then be overridden to read the same ids.
        /// </summary>
        protected virtual void CollectPropertyData(List<PropertyData> propertyData)
        {
            if (this is IBaseProperties baseProperties)
            {
                var ser = new BasePropertiesSerializer();
                var data = ser.Serialize(baseProperties);

                propertyData.AddRange(data);
            }

            if (this is IOnlineProperties onlineProperties)
            {
                var ser = new OnlinePropertiesSerializer();
                var data = ser.Serialize(onlineProperties);

                propertyData.AddRange(data);
            }

            if (this is IFormatProperties formatProperties)
            {
                var ser = new FormatPropertiesSerializer();
                var data = ser.Serialize(formatProperties);

                propertyData.AddRange(data);
            }
        }

        /// <summary>
        /// Each serializer receives the whole list and picks out its own records.
        /// </summary>
        protected virtual void ApplyPropertyData(List<PropertyData> propertyData)
        {
            if (this is IBaseProperties baseProperties)
            {
                var ser = new BasePropertiesSerializer();
                ser.Deserialize(baseProperties, propertyData);
            }

            if (this is IOnlineProperties onlineProperties)
            {
                var ser = new OnlinePropertiesSerializer();
                ser.Deserialize(onlineProperties, propertyData);
            }

            if (this is IFormatProperties formatProperties)
            {
                var ser = new FormatPropertiesSerializer();
                ser.Deserialize(formatProperties, propertyData);
            }
        }
    }
}
