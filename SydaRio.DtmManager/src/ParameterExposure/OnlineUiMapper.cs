/*
 * Adds an online check to the base parameter-to-UI mapping: after the base mapping fills a
 * ParameterUiInfo, the parameter is disabled whenever the device model set through SetDeviceModel
 * reports a DTM state other than Connected.
 */
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.UserManagement;
using SydaRio.DtmManager.FdtIntegration;
using System.Globalization;
using SydaRio.DtmManager.DtmUiMessages;
using Fdt.Dtm;
using SydaRio.DtmManager.Parameter.Types;

namespace SydaRio.DtmManager.ParameterExposure
{
    public class OnlineUiMapper : UiMapper, IDeviceModelSetter
    {
        public OnlineUiMapper(IParameterAccessPermission parameterAccessPermission, IResourceProvider resourceProvider)
            : base(parameterAccessPermission, resourceProvider)
        {
        }

        public OnlineUiMapper(IParameterAccessPermission parameterAccessPermission, IResourceProvider resourceProvider, CultureInfo culture)
            : base(parameterAccessPermission, resourceProvider, culture)
        {
        }

        public void SetDeviceModel(DeviceModelBase deviceModel)
        {
            DeviceModel = deviceModel;
        }

        protected DeviceModelBase DeviceModel
        {
            get;
            private set;
        }

        protected override void MapParameterInfo(IParameter parameter, ParameterUiInfo parameterUiInfo)
        {
            // Runs first so the offline overrides below replace whatever the base mapping set.
            base.MapParameterInfo(parameter, parameterUiInfo);

            if (!IsConnectedOnline())
            {
                // While offline, parameters carrying property 6 are also marked unavailable, not
                // just disabled.
                if (((IPropertyAccessor)parameter).HasProperty(6))
                {
                    parameterUiInfo.Available = false;
                }
                parameterUiInfo.Enabled = false;
            }
        }

        protected bool IsConnectedOnline()
        {
            // With no device model set, this returns true, so mapping before SetDeviceModel
            // applies no offline restriction.
            if (DeviceModel != null && DeviceModel.DtmComponent.RuntimeInformation.DtmOnlineState != OnlineState.Connected)
                return false;
            return true;
        }
    }
}
