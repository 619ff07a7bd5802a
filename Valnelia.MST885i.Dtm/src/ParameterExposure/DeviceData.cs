/*
 * Exposes the device's data set through the shared device-data base. The constructor hands over
 * the device model and selects synchronous operations. The data-info, read and write overrides
 * each pass their operation, cancellation token, requests and progress callback unchanged to the
 * base, so the behaviour is entirely the base's.
 */
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Infrastructure;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Dtm.DataAccess;
using Fdt.Dtm.Infrastructure.Proxies;
using Fdt.Dtm.Infrastructure.Proxies.ParameterExposure;
using SydaRio.DtmManager.FdtIntegration;
using SydaRio.DtmManager.ParameterExposure;
using SydaRio.DtmManager.Parameter;

namespace Valnelia.MST885i.Dtm.ParameterExposure
{
    public class DeviceData : DeviceDataBase
    {
        /// <summary>
        /// Every operation of this object uses the synchronous execution type fixed here.
        /// </summary>
        public DeviceData(DeviceModelBase deviceModel)
            : base(deviceModel, DtmOperationExecutionType.Synchronous)
        {
        }

        #region override mandatory methods
        protected override void GetDataInfo(ManualDtmOperation<DataInfo> operation, DtmOperationCancellationToken cancellationToken, Fdt.ProgressCallback progress)
        {
            base.GetDataInfo(operation, cancellationToken, progress);
        }

        /// <summary>
        /// Results come back as a list of ResponseInfo on the operation. Any device-specific
        /// handling would have to wrap this base call.
        /// </summary>
        protected override void Read(ManualDtmOperation<Fdt.FdtList<ResponseInfo>> operation, DtmOperationCancellationToken cancellationToken, Fdt.FdtList<ReadRequest> readRequests, Fdt.ProgressCallback<Fdt.FdtList<ResponseInfo>> progressCallback)
        {
            base.Read(operation, cancellationToken, readRequests, progressCallback);
        }

        /// <summary>
        /// The write requests and their responses go through the base untouched; nothing is checked
        /// or changed here first.
        /// </summary>
        protected override void Write(ManualDtmOperation<Fdt.FdtList<ResponseInfo>> operation, DtmOperationCancellationToken cancellationToken, Fdt.FdtList<WriteRequest> writeRequests, Fdt.ProgressCallback<Fdt.FdtList<ResponseInfo>> progressCallback)
        {
            base.Write(operation, cancellationToken, writeRequests, progressCallback);
        }
        #endregion
    }
}
