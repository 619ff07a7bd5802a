namespace SydaRio.DtmManager.Parameter.SEFXMParameters
{
    /// <summary>
    /// The property ids of an EditableEnumerationOfflineParameter
    /// </summary>
    public class EditableEnumerationIds
    {
        /// <summary>
        /// The ID of the EditValue property.
        /// </summary>
        public const ushort EditValue = 80;
    }
}
