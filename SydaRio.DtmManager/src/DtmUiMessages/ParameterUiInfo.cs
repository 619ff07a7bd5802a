/*
 * Serializable data contract describing how one parameter is shown and edited in a UI, including
 * its value, choice lists and error texts.
 */
using System.Runtime.Serialization;

namespace SydaRio.DtmManager.DtmUiMessages
{
    [DataContract]
    public class ParameterUiInfo
    {
        /// <summary>
        /// Makes SerializedValue non-null for instances built through this constructor; its setter
        /// is protected, so outside code can only fill in the existing object.
        /// </summary>
        public ParameterUiInfo()
        {
            SerializedValue = new SerializedValue();
        }

        /// <summary>
        /// Nullable flags let a message leave a state unset, which stays distinct from false.
        /// </summary>
        [DataMember]
        public bool? Available { get; set; }

        [DataMember]
        public bool? Enabled { get; set; }

        [DataMember]
        public bool? ReadOnly { get; set; }

        [DataMember]
        public string Label { get; set; }

        [DataMember]
        public bool? Modified { get; set; }

        [DataMember]
        public bool? Refreshing { get; set; }

        [DataMember]
        public string SemanticError { get; set; }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string Unit { get; set; }

        [DataMember]
        public bool? Visible { get; set; }

        [DataMember]
        public bool? Valid { get; set; }

        [DataMember]
        public string ValidationError { get; set; }

        [DataMember]
        public string DisplayFormat { get; set; }

        [DataMember]
        public string EditFormat { get; set; }

        /// <summary>
        /// Nullable like the flags, so a message can carry no precision at all.
        /// </summary>
        [DataMember]
        public short? Precision { get; set; }

        [DataMember]
        public string StateMessage { get; set; }

        [DataMember]
        public SerializedValue SerializedValue { get; protected set; }

        [DataMember]
        public DistinctValueUiInfo[] DistinctValues { get; set; }

        [DataMember]
        public EnumEntryUiInfo[] EnumEntries { get; set; }

        /// <summary>
        /// Texts for the true and false states of a boolean value.
        /// </summary>
        [DataMember]
        public string LabelForTrue { get; set; }

        [DataMember]
        public string LabelForFalse { get; set; }

        [DataMember]
        public string[] AutoCompleteSuggestions { get; set; }
    }
}
