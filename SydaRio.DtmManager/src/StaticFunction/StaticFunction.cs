using System;

namespace SydaRio.DtmManager.StaticFunction
{
    /// <summary>
    /// Represents an attribute for a method, from which StaticFuncDescription information is created.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    public class StaticFuncDescCreationAttribute : System.Attribute
    {
        /// <summary>
        /// Gets or sets the name of static function description.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="StaticFuncDescCreationAttribute"/> is main entry for the static function.
        /// </summary>
        /// <value>
        ///   <c>true</c> if main entry; otherwise, <c>false</c>.
        /// </value>
        public bool IsMainEntry { get; set; }
    }

    /// <summary>
    /// Represents an attribute for a class that provides static function descriptions.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class StaticFuncDescProviderAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the name of static function provider.
        /// </summary>
        public string Name { get; set; }
    }
}
