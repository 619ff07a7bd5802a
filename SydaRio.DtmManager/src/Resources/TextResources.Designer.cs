namespace SydaRio.DtmManager.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class TextResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal TextResources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SydaRio.DtmManager.Resources.TextResources", typeof(TextResources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No connection to the device.
        /// </summary>
        internal static string ComErrors_NoConnections {
            get {
                return ResourceManager.GetString("ComErrors_NoConnections", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DTM instance: 
        /// </summary>
        internal static string CommError_DtmInstance {
            get {
                return ResourceManager.GetString("CommError_DtmInstance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error code: 
        /// </summary>
        internal static string CommError_ErrorCode {
            get {
                return ResourceManager.GetString("CommError_ErrorCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error description: 
        /// </summary>
        internal static string CommError_ErrorDescription {
            get {
                return ResourceManager.GetString("CommError_ErrorDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error information: 
        /// </summary>
        internal static string CommError_ErrorInfo {
            get {
                return ResourceManager.GetString("CommError_ErrorInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The communication was aborted.
        /// </summary>
        internal static string CommErrors_Abort {
            get {
                return ResourceManager.GetString("CommErrors_Abort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The communication is busy.
        /// </summary>
        internal static string CommErrors_Busy {
            get {
                return ResourceManager.GetString("CommErrors_Busy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The communication was canceled.
        /// </summary>
        internal static string CommErrors_Canceled {
            get {
                return ResourceManager.GetString("CommErrors_Canceled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A DTM specific communication error occurred.
        /// </summary>
        internal static string CommErrors_DtmSpecific {
            get {
                return ResourceManager.GetString("CommErrors_DtmSpecific", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The communication reference is invalid.
        /// </summary>
        internal static string CommErrors_InvalidCommunicationReference {
            get {
                return ResourceManager.GetString("CommErrors_InvalidCommunicationReference", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No parallel services are possible.
        /// </summary>
        internal static string CommErrors_NoParallelServices {
            get {
                return ResourceManager.GetString("CommErrors_NoParallelServices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to There is no pending request.
        /// </summary>
        internal static string CommErrors_NoPendingRequest {
            get {
                return ResourceManager.GetString("CommErrors_NoPendingRequest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The feature is not supported.
        /// </summary>
        internal static string CommErrors_NotSupportedFeature {
            get {
                return ResourceManager.GetString("CommErrors_NotSupportedFeature", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The communication timed out.
        /// </summary>
        internal static string CommErrors_Timeout {
            get {
                return ResourceManager.GetString("CommErrors_Timeout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An unknown communication error occurred.
        /// </summary>
        internal static string CommErrors_UnknownError {
            get {
                return ResourceManager.GetString("CommErrors_UnknownError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to analyze the transaction response.
        /// </summary>
        internal static string FailedToAnalyzeTransactionResponse {
            get {
                return ResourceManager.GetString("FailedToAnalyzeTransactionResponse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to communicate with the device.
        /// </summary>
        internal static string FailedToCommunicateWithDevice {
            get {
                return ResourceManager.GetString("FailedToCommunicateWithDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to connect to the device.
        /// </summary>
        internal static string FailedToConnectToDevice {
            get {
                return ResourceManager.GetString("FailedToConnectToDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to create the transaction request.
        /// </summary>
        internal static string FailedToCreateTransactionRequest {
            get {
                return ResourceManager.GetString("FailedToCreateTransactionRequest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A bus mapping error occurred.
        /// </summary>
        internal static string GeneralBusMappingError {
            get {
                return ResourceManager.GetString("GeneralBusMappingError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The page has changes that are not applied. Apply them before the page changes?
        /// </summary>
        internal static string PageChangingText {
            get {
                return ResourceManager.GetString("PageChangingText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Page changing
        /// </summary>
        internal static string PageChangingTitle {
            get {
                return ResourceManager.GetString("PageChangingTitle", resourceCulture);
            }
        }
    }
}
