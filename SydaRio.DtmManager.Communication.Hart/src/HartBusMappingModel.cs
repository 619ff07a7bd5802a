using System;

using SydaRio.DtmManager.Communication.BusMapping;
using SydaRio.DtmManager.Communication.BusMapping.Logging;
using SydaRio.DtmManager.Communication.Hart.Logging;

namespace SydaRio.DtmManager.Communication.Hart
{
    /// <summary>
    /// Represents the basic infrastructure for a HART Bus Mapping model.
    /// </summary>
    public abstract class HartBusMappingModel : BusMappingModelBase
    {
        /// <summary>
        /// These two lists are created once per model and handed to every job built by
        /// CreateBusMappingJob.
        /// </summary>
        private readonly HartCommandList<HartCommand> _hartCommands;
        private readonly HartErrorCodeList _errorResponseCodes;
        private string _deviceStatusParameterId;

        /// <summary>
        /// Initializes a new instance of the HartBusMappingModel class.
        /// </summary>
        protected HartBusMappingModel()
        {
            _hartCommands = new HartCommandList<HartCommand>();
            _errorResponseCodes = new HartErrorCodeList();
        }

        /// <summary>
        /// Gets the list of HART commands supported by the HART bus mapping model.
        /// </summary>
        protected HartCommandList<HartCommand> HartCommands => _hartCommands;

        /// <summary>
        /// Gets the list of error response codes defined by the Hart bus mapping model.
        /// </summary>
        /// <value>The error response codes.</value>
        protected HartErrorCodeList ErrorResponseCodes => _errorResponseCodes;

        /// <summary>
        /// Specifies the parameter to save the extracted device status.
        /// </summary>
        /// <param name="deviceStatusParameterId">Parameter Id for device status.</param>
        protected void SetDeviceStatusParameter(string deviceStatusParameterId)
        {
            // Read only when a job is created, so set this before jobs are created; jobs created
            // earlier keep the old id, which may be null.
            _deviceStatusParameterId = deviceStatusParameterId;
        }

        /// <summary>
        /// Creates the HART Bus Mapping context.
        /// </summary>
        /// <param name="basicInitData">Basic initialization data for a Bus Mapping Job.</param>
        /// <returns>Bus Mapping context.</returns>
        public override BusMappingJobBase CreateBusMappingJob(BusMappingJobBasicInitData basicInitData)
        {
            // The model's own command and error-code lists are passed in, together with the device
            // status id as it stands at this moment.
            return new HartBusMappingJob(basicInitData, _hartCommands, _errorResponseCodes) {
                DeviceStatusParameterId = _deviceStatusParameterId
            };
        }

        /// <summary>
        /// Create Bus Mapping Logger object or return the Existing Bus Mapping Logger object.
        /// </summary>
        /// <param name="dtmRootPath">The path of DTM Folder</param>
        /// <param name="dtmSystemTag">The Unique dtm system tag of the DTM's currently used in DTM Manager.</param>
        /// <returns>IBusMappingLogger object</returns>
        public override IBusMappingLogger CreateBusMappingLogger(string dtmRootPath, Guid dtmSystemTag)
        {
            // Created on the first call only; later calls return that logger and ignore their
            // dtmRootPath and dtmSystemTag.
            return BusMappingLogger ?? (BusMappingLogger = new HartBusMappingLogger(dtmRootPath, dtmSystemTag));
        }
    }
}
