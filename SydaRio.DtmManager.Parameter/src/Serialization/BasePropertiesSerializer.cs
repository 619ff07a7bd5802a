/*
 * Converts the eight standard properties of an IBaseProperties object to and from a flat list of
 * PropertyData entries, each keyed by a PropertyIds value cast to UInt16. Resource-token
 * properties are turned into bytes by the Serializer token helpers, and booleans by BitConverter.
 * Deserialize looks up each id separately and assigns a property only when its entry is present,
 * so the order of entries does not matter and absent entries leave the current values unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SydaRio.DtmManager.Parameter.Interfaces.Base;
using SydaRio.DtmManager.Parameter.Types;

namespace SydaRio.DtmManager.Parameter.Serialization
{
    internal class BasePropertiesSerializer : Serializer<IBaseProperties>
    {
        /// <summary>
        /// Emits all eight entries in a fixed order. Each boolean becomes the single byte returned
        /// by BitConverter.GetBytes(bool). Null checking of parameter is done by
        /// DefaultPropertySerializer.SerializeBaseProperty before this is called.
        /// </summary>
        public override IEnumerable<PropertyData> Serialize(IBaseProperties parameter)
        {
            return new List<PropertyData>
            {
                new PropertyData((UInt16) PropertyIds.Label, Serializer.GetBytesFromResourceToken(parameter.Label)),
                new PropertyData((UInt16) PropertyIds.Description, Serializer.GetBytesFromResourceToken(parameter.Description)),
                new PropertyData((UInt16) PropertyIds.Unit, Serializer.GetBytesFromResourceToken(parameter.Unit)),
                new PropertyData((UInt16) PropertyIds.IsEditable, BitConverter.GetBytes(parameter.IsEditable)),
                new PropertyData((UInt16) PropertyIds.IsValid, BitConverter.GetBytes(parameter.IsValid)),
                new PropertyData((UInt16) PropertyIds.ValidationError, Serializer.GetBytesFromResourceToken(parameter.ValidationError)),
                new PropertyData((UInt16) PropertyIds.Visible, BitConverter.GetBytes(parameter.Visible)),
                new PropertyData((UInt16) PropertyIds.Active, BitConverter.GetBytes(parameter.Active)),
            };
        }

        public override void Deserialize(IBaseProperties parameter, IEnumerable<PropertyData> data)
        {
            // Materializes the input once, so the eight lookups below do not each enumerate a lazy
            // source again.
            List<PropertyData> tmpData = data.ToList();

            // FirstOrDefault returns null when no entry has this id; if several share it, only the
            // first is used.
            var labelData = tmpData.FirstOrDefault(it => it.PropertyId == (UInt16)PropertyIds.Label);
            if (labelData != null)
            {
                parameter.Label = Serializer.GetResourceTokenFromBytes(labelData.Data);
            }

            var descriptionData = tmpData.FirstOrDefault(it => it.PropertyId == (UInt16)PropertyIds.Description);
            if (descriptionData != null)
            {
                parameter.Description = Serializer.GetResourceTokenFromBytes(descriptionData.Data);
            }

            var unitData = tmpData.FirstOrDefault(it => it.PropertyId == (UInt16)PropertyIds.Unit);
            if (unitData != null)
            {
                parameter.Unit = Serializer.GetResourceTokenFromBytes(unitData.Data);
            }

            // BitConverter.ToBoolean reads only byte 0, so any nonzero byte gives true, and an
            // empty Data array throws.
            var isEditableData = tmpData.FirstOrDefault(it => it.PropertyId == (UInt16)PropertyIds.IsEditable);
            if (isEditableData != null)
            {
                parameter.IsEditable = BitConverter.ToBoolean(isEditableData.Data, 0);
            }

            var isValidData = tmpData.FirstOrDefault(it => it.PropertyId == (UInt16)PropertyIds.IsValid);
            if (isValidData != null)
            {
                parameter.IsValid = BitConverter.ToBoolean(isValidData.Data, 0);
            }

            var validationErrorData = tmpData.FirstOrDefault(it => it.PropertyId == (UInt16)PropertyIds.ValidationError);
            if (validationErrorData != null)
            {
                parameter.ValidationError = Serializer.GetResourceTokenFromBytes(validationErrorData.Data);
            }

            var visibleData = tmpData.FirstOrDefault(it => it.PropertyId == (UInt16)PropertyIds.Visible);
            if (visibleData != null)
            {
                parameter.Visible = BitConverter.ToBoolean(visibleData.Data, 0);
            }

            // Reads last, but since each lookup is independent, reordering these blocks does not
            // change the result.
            var activeData = tmpData.FirstOrDefault(it => it.PropertyId == (UInt16)PropertyIds.Active);
            if (activeData != null)
            {
                parameter.Active = BitConverter.ToBoolean(activeData.Data, 0);
            }
        }
    }
}
