/*
 * Adds the id of the changed metadata entry to the value-change arguments. Path names the owning
 * value element, and OldValue, NewValue and Source are inherited.
 */
using System;
using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.Rules;

namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Events.EventArgs
{
    public class MetadataValueChangedEventArgs : ValueChangedEventArgs
    {
        public MetadataValueChangedEventArgs(ElementPath path, ushort metadataId, object oldValue, object newValue,
                                             ValueSource source)
            : base(path, oldValue, newValue, source)
        {
            MetadataId = metadataId;
        }

        /// <summary>
        /// Returns the metadata id of affeted metadata element.
        /// </summary>
        public ushort MetadataId { get; private set; }
    }
}
