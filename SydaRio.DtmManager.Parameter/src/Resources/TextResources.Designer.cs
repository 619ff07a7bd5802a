namespace SydaRio.DtmManager.Parameter.Resources {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class TextResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal TextResources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SydaRio.DtmManager.Parameter.Resources.TextResources", typeof(TextResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The list of elements is empty..
        /// </summary>
        internal static string Validation_EmptyElementList {
            get {
                return ResourceManager.GetString("Validation_EmptyElementList", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The value is not one of the allowed values..
        /// </summary>
        internal static string Validation_InvalidDiscreteValue {
            get {
                return ResourceManager.GetString("Validation_InvalidDiscreteValue", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The value is not a valid enumeration value..
        /// </summary>
        internal static string Validation_InvalidEnumerationValue {
            get {
                return ResourceManager.GetString("Validation_InvalidEnumerationValue", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to NaN is not allowed..
        /// </summary>
        internal static string Validation_NaNNotAllowed {
            get {
                return ResourceManager.GetString("Validation_NaNNotAllowed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Negative infinity is not allowed..
        /// </summary>
        internal static string Validation_NegativeInfinityNotAllowed {
            get {
                return ResourceManager.GetString("Validation_NegativeInfinityNotAllowed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Positive infinity is not allowed..
        /// </summary>
        internal static string Validation_PositiveInfinityNotAllowed {
            get {
                return ResourceManager.GetString("Validation_PositiveInfinityNotAllowed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The text is too long..
        /// </summary>
        internal static string Validation_StringLengthToLong {
            get {
                return ResourceManager.GetString("Validation_StringLengthToLong", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The value is out of range..
        /// </summary>
        internal static string Validation_ValueOutOfRange {
            get {
                return ResourceManager.GetString("Validation_ValueOutOfRange", resourceCulture);
            }
        }
    }
}
