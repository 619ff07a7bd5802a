namespace SydaRio.DtmManager.Gui
{
    using System;

    /// <summary>
    /// The attribute to configure a class that is instanciated only 
    /// across reflection from a XAML Static Resource Description.
    /// </summary>    
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, Inherited = false, AllowMultiple = true)]
    public class OnlyXamlReferencedAttribute : System.Attribute
    {
        /// <summary>
        /// Initializes a new instance of the OnlyXamlReferenced.
        /// </summary>
        /// <param name="assemblyName">The Name of Assembly, where the reflection should find the type.</param>
        public OnlyXamlReferencedAttribute(string assemblyName)
        {
            // PathRelativeToDtmRootPath starts as null, and callers set it through the property
            // initializer when it is needed.
            AssemblyName = assemblyName;
            PathRelativeToDtmRootPath = null;
        }
        
        /// <summary>
        /// The Name of the Assembly, where the reflection should find the type.
        /// </summary>
        public string AssemblyName
        {
            get;
            set;
        }

        /// <summary>
        /// Directory path relative to the DTM root folder.
        /// </summary>
        public string PathRelativeToDtmRootPath { get; set; }
    }
}
