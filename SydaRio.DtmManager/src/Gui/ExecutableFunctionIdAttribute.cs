namespace SydaRio.DtmManager.Gui
{
    using System;

    /// <summary>
    /// This attribute is used to explicitly mark a Function Identifier for a certain action.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = false)]
    public sealed class ExecutableFunctionIdAttribute : System.Attribute
    {
        /// <summary>
        /// Marker only; it carries no value and applies to fields.
        /// </summary>
        public ExecutableFunctionIdAttribute()
        {
        }
    }
}
