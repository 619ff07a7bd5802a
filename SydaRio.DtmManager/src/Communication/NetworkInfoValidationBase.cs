/*
 * Runs network info validation as a DTM operation: BeginValidateNetworkInfo wraps the abstract
 * ValidateNetworkInfo in a ManualDtmOperation<bool>, starts it in a fixed operation group with the
 * execution type chosen at construction, and returns the operation itself as the IAsyncResult.
 * That result is what CancelValidateNetworkInfo and EndValidateNetworkInfo expect back.
 */
using System;
using Fdt;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Dtm.Network;
using SydaRio.DtmManager.FdtIntegration;

namespace SydaRio.DtmManager.Communication
{
    public abstract class NetworkInfoValidationBase : INetworkInfoValidation
    {
        private const string NetworkInfoValidationGroup = "NetworkInfoValidationGroup";
        private readonly DeviceModelBase _deviceModel;
        private readonly DtmOperationExecutionType _operationExecutionType;

        protected NetworkInfoValidationBase(DeviceModelBase deviceModel, DtmOperationExecutionType operationExecutionType)
        {
            _deviceModel = deviceModel;
            _operationExecutionType = operationExecutionType;
        }

        protected DeviceModelBase DeviceModel
        {
            get { return _deviceModel; }
        }

        public IAsyncResult BeginValidateNetworkInfo(NetworkDataInfo networkInfo, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            // The lambda captures networkInfo and progress, so the subclass gets them together
            // with the operation and its cancellation token when the operation runs.
            var operation = new ManualDtmOperation<bool>("ValidateNetworkInfo", (operation1, token) => ValidateNetworkInfo(operation1, token, progress, networkInfo), callback, asyncState);
            // Every validation from this class is started in the same named group.
            _deviceModel.DtmComponent.DtmOperation.Start(NetworkInfoValidationGroup, operation, _operationExecutionType);
            return operation;
        }

        public void CancelValidateNetworkInfo(IAsyncResult asyncResult)
        {
            var manualDtmOperation = asyncResult as ManualDtmOperation;
            // Any result that did not come from BeginValidateNetworkInfo is rejected with
            // ArgumentException before Cancel is called.
            if (!(asyncResult is ManualDtmOperation))
                throw new ArgumentException(string.Format("The argument 'asyncResult' should implements interface '{0}'", typeof(ManualDtmOperation).AssemblyQualifiedName), "asyncResult");
            manualDtmOperation.Cancel();
        }

        public bool EndValidateNetworkInfo(IAsyncResult asyncResult)
        {
            // Returns the bool result of the validation, as reported through the operation started
            // in BeginValidateNetworkInfo.
            return DtmOperation<bool>.End(asyncResult);
        }

        protected abstract void ValidateNetworkInfo(ManualDtmOperation<bool> operation, DtmOperationCancellationToken token, ProgressCallback progressCallback, NetworkDataInfo networkDataInfo);
    }
}
