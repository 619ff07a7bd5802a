/*
 * Runs device uploads, downloads and status reads as asynchronous DTM operations and leaves the
 * device-specific transfer work to subclasses. Each Begin method wraps the subclass routine in a
 * ManualDtmOperation whose body first waits for the device model's dataset initialization. It
 * starts that operation in a shared group with the execution type given at construction and
 * returns it as the IAsyncResult. The matching End method must receive that same object. For
 * uploads and downloads, End marks instance and device data as synchronized on success and writes
 * audit-trail start and end entries when the model supports them.
 */
using System;
using Fdt;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Dtm.DataAccess;
using Fdt.Frame.AuditTrail;
using SydaRio.DtmManager.FdtIntegration;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.ParameterExposure;
using SydaRio.DtmManager.ParameterExposure.AuditTrail;
using SydaRio.DtmManager.UserManagement;

namespace SydaRio.DtmManager.Communication
{
    public abstract class OnlineOperationBase : IOnlineOperation
    {
        /// <summary>
        /// Group name passed to every Start call in this class, so uploads, downloads and status
        /// reads all run in one operation group.
        /// </summary>
        private const string OnlineOperationGroup = "OnlineOperation";

        /// <summary>
        /// Used both as the operation name and as the audit-trail function name, so the start and
        /// end entries of one transfer carry the same name.
        /// </summary>
        private const string UploadOperationName = "ReadDataFromDevice";

        private const string DownloadOperationName = "WriteDataToDevice";

        protected DeviceModelBase DeviceModel
        {
            get { return _deviceModel; }
        }

        private readonly DeviceModelBase _deviceModel;

        /// <summary>
        /// Fixed at construction and passed unchanged to each Start call.
        /// </summary>
        private readonly DtmOperationExecutionType _operationExecutionType;

        public event DeviceStatusChangedEventHandler DeviceStatusChanged;

        /// <summary>
        /// Neither argument is checked; a null deviceModel fails only when an operation starts or
        /// SupportedTransfers reads the permission manager.
        /// </summary>
        protected OnlineOperationBase(DeviceModelBase deviceModel, DtmOperationExecutionType operationExecutionType)
        {
            _deviceModel = deviceModel;
            _operationExecutionType = operationExecutionType;
        }

        protected IOnlineOperationPermission OnlineOperationPermission
        {
            get { return DeviceModel.UserPermissionManager; }
        }

        public SupportedTransfer SupportedTransfers
        {
            get { return GetSupportedTransfers(); }
        }

        public IAsyncResult BeginReadDataFromDevice(ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            // The lambda captures progress, and DtmOperation runs it later as the operation body;
            // nothing of the subclass runs here.
            var uploadOperation = new ManualDtmOperation(UploadOperationName,
                                                         (operation, token) =>
                                                             {
                                                                 // Blocks until dataset initialization has finished,
                                                                 // so ReadDataFromDevice never works on a dataset
                                                                 // that is still being set up.
                                                                 DeviceModel.WaitForInitializingDataset();

                                                                 ReadDataFromDevice(operation, token, progress);
                                                             },
                                                         callback, asyncState);

            _deviceModel.DtmComponent.DtmOperation.Start(OnlineOperationGroup, uploadOperation,
                                                        _operationExecutionType);

            // Start entry is written only when IsSupportedAuditTrail is true; uploads pass false
            // as the online flag, and downloads pass true.
            SendStartFunctionNotification(UploadOperationName, T("UploadParameters"), false);

            // Callers must hand this exact object to Cancel and End, which cast it back to
            // ManualDtmOperation.
            return uploadOperation;
        }

        protected abstract void ReadDataFromDevice(ManualDtmOperation operation, DtmOperationCancellationToken token, ProgressCallback progressCallback);

        /// <summary>
        /// Any other IAsyncResult, null included, fails the cast and raises
        /// FdtInvalidReferenceException. End records a cancellation only if DtmOperation.End then
        /// throws FdtOperationCancelledException.
        /// </summary>
        public virtual void CancelReadDataFromDevice(IAsyncResult asyncResult)
        {
            var operation = asyncResult as ManualDtmOperation;

            if (operation == null)
                throw new FdtInvalidReferenceException("Invalid async result");

            operation.Cancel();
        }

        public void EndReadDataFromDevice(IAsyncResult asyncResult)
        {
            try
            {
                // Rethrows a failure raised in the operation body, so the synchronization and
                // success entry below run only after a successful transfer.
                DtmOperation.End(asyncResult);

                // Both data states become NoDifference only here, after success; a cancelled or
                // failed transfer leaves them as they were.
                NotifyDeviceDataSynchronized();

                SendEndFunctionNotification(UploadOperationName, FunctionExecutionResultState.Success, T("UploadParameters"), false);
            }
            catch (FdtOperationCancelledException)
            {
                // The cancelled outcome is audited and then rethrown with its original stack, so
                // the caller still sees the cancellation.
                SendEndFunctionNotification(UploadOperationName, FunctionExecutionResultState.Cancelled,T("UploadParameters"),false);
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception is audited as a failure carrying its message and then
                // rethrown.
                SendFailedEndFunctionNotification(UploadOperationName, T("UploadParameters"), ex.Message, false);
                throw;
            }
        }

        /// <summary>
        /// Mirrors the upload path except for the operation name, the description token and an
        /// online flag of true.
        /// </summary>
        public IAsyncResult BeginWriteDataToDevice(ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            var downloadOperation = new ManualDtmOperation(DownloadOperationName,
                                                           (operation, token) =>
                                                               {
                                                                   // Same wait as for uploads: the write starts only
                                                                   // after dataset initialization has finished.
                                                                   DeviceModel.WaitForInitializingDataset();

                                                                   WriteDataToDevice(operation, token, progress);
                                                               },
                                                           callback, asyncState);

            _deviceModel.DtmComponent.DtmOperation.Start(OnlineOperationGroup, downloadOperation,
                                                        _operationExecutionType);

            SendStartFunctionNotification(DownloadOperationName, T("DownloadParameters"), true);

            return downloadOperation;
        }

        protected abstract void WriteDataToDevice(ManualDtmOperation operation, DtmOperationCancellationToken token, ProgressCallback progressCallback);

        public virtual void CancelWriteDataToDevice(IAsyncResult asyncResult)
        {
            var operation = asyncResult as ManualDtmOperation;

            if (operation == null)
                throw new FdtInvalidReferenceException("Invalid async result");

            operation.Cancel();
        }

        public void EndWriteDataToDevice(IAsyncResult asyncResult)
        {
            try
            {
                // On success the device and the DTM hold the same data, so both states are cleared
                // below.
                DtmOperation.End(asyncResult);

                NotifyDeviceDataSynchronized();

                SendEndFunctionNotification(DownloadOperationName,FunctionExecutionResultState.Success,T("DownloadParameters"),true);
            }
            catch (FdtOperationCancelledException)
            {
                SendEndFunctionNotification(DownloadOperationName,FunctionExecutionResultState.Cancelled, T("DownloadParameters"), true);
                throw;
            }
            catch (Exception ex)
            {
                // The failure entry records ex.Message before the exception propagates unchanged.
                SendFailedEndFunctionNotification(DownloadOperationName, T("DownloadParameters"), ex.Message,true);
                throw;
            }
        }

        /// <summary>
        /// Status reads write no audit-trail entries and change no data state, and the cancellation
        /// token is not passed to ReadDeviceStatus.
        /// </summary>
        public IAsyncResult BeginReadDeviceStatus(ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            var deviceStatusOperation = new ManualDtmOperation<DeviceStatus>("ReadDeviceStatus",
                                                                      (operation, token) =>
                                                                          {
                                                                              DeviceModel.WaitForInitializingDataset();

                                                                              ReadDeviceStatus(operation, progress);
                                                                          },
                                                                      callback, asyncState);

            _deviceModel.DtmComponent.DtmOperation.Start(OnlineOperationGroup, deviceStatusOperation,
                                                        _operationExecutionType);

            return deviceStatusOperation;
        }

        public DeviceStatus EndReadDeviceStatus(IAsyncResult asyncResult)
        {
            // Returns the DeviceStatus result of the operation; any exception from the body
            // reaches the caller with no notification.
            return DtmOperation<DeviceStatus>.End(asyncResult);
        }

        protected abstract void ReadDeviceStatus(ManualDtmOperation<DeviceStatus> operation, ProgressCallback progressCallback);

        /// <summary>
        /// This method invokes the DeviceStatusChanged event handlers
        /// </summary>
        public void OnDeviceStatusChanged(DeviceStatus newDeviceStatus)
        {
            // Copying the delegate first means a handler removed between the check and the call
            // cannot leave a null to invoke.
            DeviceStatusChangedEventHandler handler = DeviceStatusChanged;
            // Handlers get the model's DtmSystemTag as the first argument, which tells them which
            // device the status belongs to.
            if (handler != null) 
                handler(_deviceModel.DtmSystemTag, newDeviceStatus);
        }

        private void NotifyDeviceDataSynchronized()
        {
            // The as-casts mean a model whose data objects are not of these base types is left
            // unchanged, and no error is raised.
            var instanceData = DeviceModel.InstanceData as InstanceDataBase;

            if (instanceData != null)
            {
                instanceData.SetInstanceDataState(ModificationInDtm.NoDifference);
            }

            var deviceData = DeviceModel.DeviceData as DeviceDataBase;

            if (deviceData != null)
            {
                deviceData.SetDeviceDataState(ModificationInDevice.NoDifference);
            }
        }

        private void SendEndFunctionNotification(string name, FunctionExecutionResultState executionResult, ResourceToken descriptionToken, bool isOnlineNotification)
        {
            // When the audit trail is unsupported, no entry is written and no error is raised.
            if (_deviceModel.IsSupportedAuditTrail())
            {
                var endFunctionSender = new FunctionEndAuditTrailSender(name, executionResult, _deviceModel.DtmComponent, _deviceModel.ResourceProvider, descriptionToken, isOnlineNotification);   
                endFunctionSender.SendAuditTrailNotification();
            }
        }

        private void SendFailedEndFunctionNotification(string name, ResourceToken descriptionToken, string errorMessage, bool isOnlineNotification)
        {
            if (_deviceModel.IsSupportedAuditTrail())
            {
                // FailureInfo carries the exception message into the failure entry.
                var endFunctionSender = new FunctionEndAuditTrailSender(name, FunctionExecutionResultState.Failure, _deviceModel.DtmComponent, _deviceModel.ResourceProvider, descriptionToken, isOnlineNotification)
                                            {
                                                FailureInfo = errorMessage
                                            };
                endFunctionSender.SendAuditTrailNotification();
            }
        }

        private void SendStartFunctionNotification(string name, ResourceToken descriptionToken, bool isOnlineNotification)
        {
            if (_deviceModel.IsSupportedAuditTrail())
            {
                var startFunctionSender = new FunctionStartAuditTrailSender(name, _deviceModel.DtmComponent, _deviceModel.ResourceProvider, descriptionToken, isOnlineNotification);
                startFunctionSender.SendAuditTrailNotification();
            }
        }
        
        /// <summary>
        /// Combines the two permission checks into four outcomes. For example, upload allowed and
        /// download denied returns OnlyUpload, and both denied returns None.
        /// </summary>
        protected virtual SupportedTransfer GetSupportedTransfers()
        {
            var onlineOperationPermission = OnlineOperationPermission;
            bool isUploadAllowed = onlineOperationPermission.CanPerformUpload();
            bool isDownloadAllowed = onlineOperationPermission.CanPerformDownload();

            if (isUploadAllowed && isDownloadAllowed)
                return SupportedTransfer.UploadDownload;

            if (isUploadAllowed)
                return SupportedTransfer.OnlyUpload;

            if (isDownloadAllowed)
                return SupportedTransfer.OnlyDownload;

            return SupportedTransfer.None;
        }
        
        /// <summary>
        /// C wraps a fixed string, while the T overloads build a module and token pair for resource
        /// lookup.
        /// </summary>
        protected ResourceToken C(string constant)
        {
            return new ResourceToken(constant);
        }

        protected ResourceToken T(string token)
        {
            // The same as T("", token), a token with an empty module.
            return new ResourceToken("", token);
        }

        protected ResourceToken T(string module, string token)
        {
            return new ResourceToken(module, token);
        }

    }
}
