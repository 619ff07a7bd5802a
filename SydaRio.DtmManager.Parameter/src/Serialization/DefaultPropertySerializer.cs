/*
 * Static entry points that let custom parameter classes read and write the standard base, online
 * and format property groups. Each method creates a fresh serializer instance per call, so no
 * state is kept between calls. The Serialize methods reject a null properties object with
 * ArgumentNullException. The Deserialize methods pass both arguments straight to the serializer
 * without checking them.
 */
using System;
using System.Collections.Generic;
using SydaRio.DtmManager.Parameter.Interfaces.Base;

namespace SydaRio.DtmManager.Parameter.Serialization
{
    /// <summary>
    /// A static helper class that encapsulates the calls to the default serializers for the standard properties.
    /// These methods can be used within the Serialize() and Deserialize() methods of custom parameter classes to
    /// store or fetch the standard properties.
    /// </summary>
    public static class DefaultPropertySerializer
    {
        /// <summary>
        /// Returns the eight base-property entries built by BasePropertiesSerializer.Serialize.
        /// </summary>
        public static IEnumerable<PropertyData> SerializeBaseProperty(IBaseProperties baseProperties)
        {
            if (baseProperties == null)
            {
                throw new ArgumentNullException("baseProperties");
            }
            return new BasePropertiesSerializer().Serialize(baseProperties);
        }

        /// <summary>
        /// With a null propertyData, the ToList call in BasePropertiesSerializer.Deserialize throws
        /// ArgumentNullException. Entries whose ids are not base-property ids are ignored there.
        /// </summary>
        public static void DeserializeBaseProperty(IBaseProperties baseProperties, List<PropertyData> propertyData)
        {
            new BasePropertiesSerializer().Deserialize(baseProperties, propertyData);
        }

        public static IEnumerable<PropertyData> SerializeOnlineProperty(IOnlineProperties onlineProperties)
        {
            if (onlineProperties == null)
            {
                throw new ArgumentNullException("onlineProperties");
            }
            return new OnlinePropertiesSerializer().Serialize(onlineProperties);
        }

        /// <summary>
        /// Passes both arguments through unchecked, like the other Deserialize methods.
        /// </summary>
        public static void DeserializeOnlineProperty(IOnlineProperties onlineProperties, List<PropertyData> propertyData)
        {
            new OnlinePropertiesSerializer().Deserialize(onlineProperties, propertyData);
        }

        public static IEnumerable<PropertyData> SerializeFormatProperty(IFormatProperties formatProperties)
        {
            if (formatProperties == null)
            {
                throw new ArgumentNullException("formatProperties");
            }
            return new FormatPropertiesSerializer().Serialize(formatProperties);
        }

        public static void DeserializeFormatProperty(IFormatProperties formatProperties, List<PropertyData> propertyData)
        {
            new FormatPropertiesSerializer().Deserialize(formatProperties, propertyData);
        }
    }
}
