/*
 * Turns a communication error into a localized multi-line text. The text has an optional instance
 * line, an error-kind line that is always present, and optional code and description lines.
 * Prefixes come from resource strings, and the error enum is mapped to text by a switch.
 */
using System;
using Fdt.Communication;
using SydaRio.DtmManager.Resources;
using System.Text;

namespace SydaRio.DtmManager.Utils
{
    /// <summary>
    /// Creates the message for a communication error
    /// </summary>
    public static class CommunicationErrorMessageCreator
    {
        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <param name="communicationError">The communication error.</param>
        /// <returns>message string.</returns>
        public static string GetErrorMessage(CommunicationError communicationError)
        {
            // A null error is rejected up front because every later step reads its members.
            if (communicationError == null)
            {
                throw new ArgumentNullException("communicationError");
            }

            StringBuilder message = new StringBuilder();

            // A null or empty label adds no line. The instance line ends with its own line break,
            // so the error info line follows directly after it.
            if (!String.IsNullOrEmpty(communicationError.DtmSystemGuiLabel))
            {
                message.Append(TextResources.CommError_DtmInstance + communicationError.DtmSystemGuiLabel);
                message.AppendLine();
            }

            message.Append(TextResources.CommError_ErrorInfo + GetDetailedErrorInfo(communicationError.Error));

            // Code and description put their line break before their text, so the message never
            // ends with a trailing newline. Example: an empty label, code "42" and no descriptor
            // give two lines, the error info followed by the code.
            if (!String.IsNullOrEmpty(communicationError.ErrorCode))
            {
                message.AppendLine();
                message.Append(TextResources.CommError_ErrorCode + communicationError.ErrorCode);
            }

            if (!String.IsNullOrEmpty(communicationError.ErrorDescriptor))
            {
                message.AppendLine();
                message.Append(TextResources.CommError_ErrorDescription + communicationError.ErrorDescriptor);
            }

            return message.ToString();
        }

        private static string GetDetailedErrorInfo(CommunicationErrors error)
        {
            string detailedErrorInfo;

            // Each listed enum value maps to its own resource text. Any value not listed falls to
            // the default and is reported with the not-supported-feature text.
            switch (error)
            {
                case CommunicationErrors.E_Abort:
                    detailedErrorInfo = TextResources.CommErrors_Abort;
                    break;
                case CommunicationErrors.E_Busy:
                    detailedErrorInfo = TextResources.CommErrors_Busy;
                    break;
                case CommunicationErrors.E_InvalidCommunicationReference:
                    detailedErrorInfo = TextResources.CommErrors_InvalidCommunicationReference;
                    break;
                case CommunicationErrors.E_NoConnections:
                    detailedErrorInfo = TextResources.ComErrors_NoConnections;
                    break;
                case CommunicationErrors.E_NoParallelServices:
                    detailedErrorInfo = TextResources.CommErrors_NoParallelServices;
                    break;
                case CommunicationErrors.E_NoPendingRequest:
                    detailedErrorInfo = TextResources.CommErrors_NoPendingRequest;
                    break;
                case CommunicationErrors.E_UnknownError:
                    detailedErrorInfo = TextResources.CommErrors_UnknownError;
                    break;
                case CommunicationErrors.E_Timeout:
                    detailedErrorInfo = TextResources.CommErrors_Timeout;
                    break;
                case CommunicationErrors.E_DtmSpecific:
                    detailedErrorInfo = TextResources.CommErrors_DtmSpecific;
                    break;
                case CommunicationErrors.E_Canceled:
                    detailedErrorInfo = TextResources.CommErrors_Canceled;
                    break;
                default:
                    detailedErrorInfo = TextResources.CommErrors_NotSupportedFeature;
                    break;
            }
            return detailedErrorInfo;
        }
    }
}
