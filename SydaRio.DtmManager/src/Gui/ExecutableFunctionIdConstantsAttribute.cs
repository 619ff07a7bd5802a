namespace SydaRio.DtmManager.Gui
{
    using System;

    /// <summary>
    /// The attribute to configure the class that contains the numbers of the available executable commands.
    /// </summary>    
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ExecutableFunctionIdConstantsAttribute : System.Attribute
    {
        /// <summary>
        /// Initializes a new instance of the ExecutableFunctionIdConstantsAttribute.
        /// </summary>        
        public ExecutableFunctionIdConstantsAttribute()
        {
          
        }
    }
}
