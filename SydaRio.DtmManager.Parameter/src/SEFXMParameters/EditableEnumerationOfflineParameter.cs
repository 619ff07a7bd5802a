using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter.Interfaces;
using SydaRio.DtmManager.Parameter.Rules;
using SydaRio.DtmManager.Parameter.Serialization;
using SydaRio.DtmManager.Parameter.Types;
using System.Linq;

namespace SydaRio.DtmManager.Parameter.SEFXMParameters
{
    /// <summary>
    /// Enumeration parameter whose last entry carries an editable value.
    /// </summary>
    public class EditableEnumerationOfflineParameter : EnumerationOfflineParameter, IEditableEnumerationProperty
    {
        /// <summary>
        /// The ID of the enumeration entries property.
        /// </summary>
        private const ushort EnumEntriesId = 17;

        /// <summary>
        /// Restricts the types that may be read from stored enumeration entries.
        /// </summary>
        private sealed class EntriesBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                var type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsAllowed(type))
                {
                    throw new SerializationException("Type not permitted: " + typeName);
                }
                return type;
            }

            private static bool IsAllowed(Type type)
            {
                if (type.IsArray) return IsAllowed(type.GetElementType());
                if (type.IsGenericType) return type.GetGenericTypeDefinition() == typeof(List<>) && type.GetGenericArguments().All(IsAllowed);
                return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid)
                    || type.Assembly == typeof(EnumerationEntry).Assembly || type.Assembly == typeof(ResourceToken).Assembly;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EditableEnumerationOfflineParameter"/> class.
        /// </summary>
        /// <param name="valueSource">The value source of this instance.</param>
        public EditableEnumerationOfflineParameter(ValueSource valueSource) : base(valueSource)
        {}

        /// <summary>
        /// Collects the property data.
        /// </summary>
        /// <param name="propertyData">The property data.</param>
        protected override void CollectPropertyData(List<PropertyData> propertyData)
        {
            base.CollectPropertyData(propertyData);

            var stream = new MemoryStream();
            var formatter = new BinaryFormatter();

            formatter.Serialize(stream, Entries.ToList());

            stream.Position = 0;
            var data = new byte[stream.Length];
            stream.Read(data, 0, data.Length);

            stream.Close();

            propertyData.Add(new PropertyData(EnumEntriesId, data));

            propertyData.Add(new PropertyData(EditableEnumerationIds.EditValue, Serializer.GetBytesFromString(this.EditValue)));

        }

        /// <summary>
        /// Applies the property data.
        /// </summary>
        /// <param name="propertyData">The property data.</param>
        protected override void ApplyPropertyData(List<PropertyData> propertyData)
        {
            base.ApplyPropertyData(propertyData);

            var editValueData = propertyData.FirstOrDefault(it => it.PropertyId == EditableEnumerationIds.EditValue);
            if(editValueData != null)
            {
                this.EditValue = Serializer.GetStringFromBytes(editValueData.Data);
            }

            var entriesData = propertyData.FirstOrDefault(it => it.PropertyId == EnumEntriesId);            
            
            if (entriesData != null)
            {
                var stream = new MemoryStream(entriesData.Data) {Position = 0};
                var formatter = new BinaryFormatter { Binder = new EntriesBinder() };
                this.Entries = (List<EnumerationEntry>) formatter.Deserialize(stream);
                stream.Close();
            }
        }

        /// <summary>
        /// Gets or sets the value of the enumeration.
        /// </summary>
        /// <value>The value of the enumeration.</value>
        public string EditValue
        {
            get { return GetInternalValue<string>(EditableEnumerationIds.EditValue); }
            set { SetInternalValue(EditableEnumerationIds.EditValue, value); }
        }

        /// <summary>
        /// Gets or sets a collection of all enumeration entries for this property.
        /// </summary>
        /// <value>The entries collection.</value>
        public override IEnumerable<EnumerationEntry> Entries 
        {
            get 
            {
                var entries = GetInternalValue<ReadOnlyCollection<EnumerationEntry>>(EnumEntriesId);
                entries.Last().Caption = new ResourceToken(this.EditValue);
                return entries;
            }
            set 
            {
                var entries = new ReadOnlyCollection<EnumerationEntry>(value.ToList());
                this.EditValue = entries.Last().Caption.ConstantValue;
                SetInternalValue(EnumEntriesId, entries);
            }
        }

    }
}
