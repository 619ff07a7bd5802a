using System;
using System.Collections.Generic;
using Fdt.Dtm;
using SydaRio.DtmManager.FdtIntegration;
using SydaRio.DtmManager.ParameterExposure;
using System.Globalization;
using Valnelia.MST885i.Dtm.ParameterExposure;
using Valnelia.MST885i.Dtm.Shared.UiMessages;

namespace Valnelia.MST885i.Dtm.ParameterExposure
{
    /// <summary>
    /// Connects UI functions to their message handlers and registers the custom message types used
    /// between the UI and the DTM.
    /// </summary>
    internal class UserInterfaceConnector : UserInterfaceConnectorBase
    {
        public UserInterfaceConnector(DeviceModelBase deviceModel)
            : base(deviceModel)
        {
        }

        /// <summary>
        /// SendCommandRequest and SendCommandResponse must be listed here, or the UI messages
        /// carrying raw HART commands cannot be transported.
        /// </summary>
        protected override List<Type> GetKnownMessageTypes()
        {
            var list = base.GetKnownMessageTypes();
            list.Add(typeof(SendCommandRequest));
            list.Add(typeof(SendCommandResponse));
            return list;
        }

        /// <summary>
        /// Creates an instance of the <see cref="UiMessageHandlerBase"/> class for the given function id.
        /// </summary>
        /// <param name="functionId">The function id.</param>
        /// <returns>An instance of the <see cref="UiMessageHandlerBase"/> class.</returns>
        /// <exception cref="ApplicationException">When using a function id with no show window specified.</exception>
        protected override UiMessageHandlerBase CreateMessageHandler(int functionId)
        {
            // Function 5 is the offline configuration UI and function 6 the online UI; these ids
            // must match those linked to reports in Reporting.
            if (functionId == 5)
            {
                return new OfflineUiMessageHandler(this.DeviceModel);
            }
            else if (functionId == 6)
            {
                return new OnlineUiMessageHandler(this.DeviceModel);
            }
            // Any other function id has no handler and fails with an exception that includes the
            // id.
            throw new ApplicationException(string.Format(CultureInfo.InvariantCulture, "Message handler for user interface function (id={0}) is not implemented.", functionId));
        }
    }
}
