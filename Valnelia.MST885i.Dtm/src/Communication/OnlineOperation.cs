/*
 * Moves parameter values between the device and the DTM's offline data, and reads the device
 * status byte. Each operation reports its outcome through the ManualDtmOperation rather than by
 * throwing. Reading fills a PhysicalDevice working copy of the online dataset through one
 * communication job. It then copies readable, not-insecure online values into an offline working
 * copy, which is committed and saved only if all values are valid. Writing runs the other way:
 * offline values go into an online working copy, which must validate and commit before a second
 * job sends them, after which any parameter flagged insecure is reported. Both directions convert
 * values through CopyValue, and the status read keeps the last status so that only changes are
 * reported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Fdt;
using Fdt.Communication;
using Fdt.Communication.Hart;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Frame.AuditTrail;
using SydaRio.DtmManager.Communication;
using SydaRio.DtmManager.DtmUiMessages;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter;
using SydaRio.DtmManager.Parameter.Exceptions;
using SydaRio.DtmManager.Parameter.Rules;
using SydaRio.DtmManager.Parameter.Types;
using Valnelia.MST885i.Dtm.Shared.HartObjects;

namespace Valnelia.MST885i.Dtm.Communication
{
    /// <summary>
    /// Upload, download and device status. Upload reads the online dataset from the device and
    /// takes the values into the offline dataset (the DTM's data); download writes the offline
    /// values to the device. Offline and online parameters pair by name.
    /// </summary>
    public class OnlineOperation : OnlineOperationBase
    {
        /// <summary>
        /// The status last passed to OnDeviceStatusChanged; it stays null until the first
        /// successful status read, so that read always reports a change.
        /// </summary>
        private DeviceStatus _lastDeviceStatus;

        /// <summary>
        /// Each method below blocks on its communication job with EndExecute(BeginExecute(...)), so
        /// all the work happens inside the operation the base runs.
        /// </summary>
        public OnlineOperation(DeviceModel deviceModel)
            : base(deviceModel, DtmOperationExecutionType.Asynchronous)
        {
        }

        /// <summary>
        /// Every error, cancellation included, is caught, logged and set on the operation, so
        /// nothing is thrown to the caller.
        /// </summary>
        protected override void ReadDataFromDevice(ManualDtmOperation operation, DtmOperationCancellationToken token, ProgressCallback progressCallback)
        {
            try
            {
                // Cancellation is checked here and again after the job, so a cancel during the job
                // takes effect only once the job has ended.
                token.ThrowIfCancellationRequested();

                // The job stores the values it reads into this PhysicalDevice working copy of the
                // online dataset.
                IWorkingCopy deviceWorkingCopy = DeviceModel.OnlineDataset.CreateWorkingCopy(ValueSource.PhysicalDevice);
                var communicationJob = new CommunicationJob(DeviceModel, deviceWorkingCopy, DtmOperationExecutionType.Asynchronous, T("UploadParameters"));
                foreach (IParameter parameter in deviceWorkingCopy.ParameterAccess.AllParameters)
                {
                    // A parameter that has no IsReadable property counts as readable, because the
                    // default is true.
                    if (parameter.TryGetValue(PropertyIds.IsReadable, true))
                    {
                        communicationJob.AddReadRequest(new ParameterReadRequest { ParameterId = parameter.Id });
                    }
                }
                // This waits for the whole job; only the progress callback is passed, with no
                // completion callback or state.
                communicationJob.EndExecute(communicationJob.BeginExecute(null, progressCallback, null));

                token.ThrowIfCancellationRequested();

                // Only values the device delivered (not insecure) reach the DTM's data.
                IWorkingCopy offlineWorkingCopy = DeviceModel.OfflineDataset.CreateWorkingCopy(ValueSource.PhysicalDevice);
                // Parameters pair by Id. An offline parameter with no online counterpart, or whose
                // counterpart is unreadable or insecure, keeps its old value.
                foreach (IParameter offlineParameter in offlineWorkingCopy.ParameterAccess.AllParameters)
                {
                    IParameter onlineParameter = DeviceModel.OnlineDataset.ParameterAccess.GetParameter(offlineParameter.Id);
                    if (onlineParameter != null && onlineParameter.TryGetValue(PropertyIds.IsReadable, true) && !onlineParameter.TryGetValue(PropertyIds.IsInsecure, false))
                    {
                        CopyValue(onlineParameter, offlineParameter);
                    }
                }

                // Validity is checked once, after all copies are made, so one invalid value undoes
                // every copied value and nothing is saved.
                if (!offlineWorkingCopy.AllParametersValid())
                {
                    offlineWorkingCopy.UndoChanges();
                    throw new NotAllParametersValidException("The values read from the device are not all valid for the DTM's data.");
                }
                // The steps run in order: commit, persist the offline dataset, then notify the
                // open UIs, so the message goes out only after the data are stored.
                offlineWorkingCopy.CommitChanges();
                DeviceModel.SaveOfflineDatasetWithTransaction();
                DeviceModel.DtmComponent.Functions.SendUiFunctionEvent(new OfflineDataUpdateMessage());

                operation.SetCompleted();
            }
            catch (Exception ex)
            {
                DeviceModel.DtmComponent.Logger.LogError(this, ex, "Failed to read the data from the device.");
                operation.SetException(ex);
            }
        }

        /// <summary>
        /// Writing has two stages: offline values are first committed into the online dataset, then
        /// sent to the device, and only the parameters copied in the first stage are written.
        /// </summary>
        protected override void WriteDataToDevice(ManualDtmOperation operation, DtmOperationCancellationToken token, ProgressCallback progressCallback)
        {
            try
            {
                token.ThrowIfCancellationRequested();

                // The DTM's values go into the online dataset first (as DeviceDataBase does for
                // its writes), keeping the former values for the audit trail.
                IWorkingCopy dtmWorkingCopy = DeviceModel.OnlineDataset.CreateWorkingCopy(ValueSource.InstanceDataInterface);
                // Holds one entry per paired, writeable parameter with its value before the
                // overwrite, and it also decides which parameters the job writes.
                var originalValues = new List<ParameterDescription>();
                foreach (IParameter offlineParameter in DeviceModel.OfflineDataset.ParameterAccess.AllParameters)
                {
                    IParameter onlineParameter = dtmWorkingCopy.ParameterAccess.GetParameter(offlineParameter.Id);
                    // A parameter with no IsWriteable property is treated as writeable, because
                    // the default is true.
                    if (onlineParameter != null && onlineParameter.TryGetValue(PropertyIds.IsWriteable, true))
                    {
                        // This must run before CopyValue so that the description holds the former
                        // value, not the offline one.
                        originalValues.Add(CreateParameterDescription(onlineParameter));
                        CopyValue(offlineParameter, onlineParameter);
                    }
                }

                // If any value is invalid, every change is undone and the device is never
                // contacted.
                if (!dtmWorkingCopy.AllParametersValid())
                {
                    dtmWorkingCopy.UndoChanges();
                    throw new NotAllParametersValidException("Can't write data to device, not all the data are valid.");
                }
                dtmWorkingCopy.CommitChanges();

                IWorkingCopy deviceWorkingCopy = DeviceModel.OnlineDataset.CreateWorkingCopy(ValueSource.PhysicalDevice);
                var communicationJob = new CommunicationJob(DeviceModel, deviceWorkingCopy, DtmOperationExecutionType.Asynchronous, T("DownloadParameters"));
                foreach (ParameterDescription originalValue in originalValues)
                {
                    // Name holds the parameter Id, because CreateParameterDescription passes
                    // parameter.Id as the first argument.
                    communicationJob.AddWriteRequest(new ParameterWriteRequest { ParameterId = originalValue.Name, ParameterOriginalValue = originalValue });
                }
                communicationJob.EndExecute(communicationJob.BeginExecute(null, progressCallback, null));

                // A write the device refused leaves its parameter insecure.
                string[] failed = originalValues.Select(value => DeviceModel.OnlineDataset.ParameterAccess.GetParameter(value.Name))
                                                .Where(parameter => parameter.TryGetValue(PropertyIds.IsInsecure, false))
                                                .Select(parameter => parameter.Id).ToArray();
                // For example, if two of five written parameters are insecure afterwards, the
                // message lists both ids joined by ", " and the operation fails, although the
                // other three were written.
                if (failed.Length > 0)
                {
                    throw new FdtOperationFailedException("The device did not take these parameters: " + string.Join(", ", failed) + ".");
                }

                operation.SetCompleted();
            }
            catch (Exception ex)
            {
                DeviceModel.DtmComponent.Logger.LogError(this, ex, "Failed to write the data to the device.");
                operation.SetException(ex);
            }
        }

        /// <summary>
        /// Every HART response carries the field device status byte; command 0 is the one every
        /// device answers. A changed status is reported through DeviceStatusChanged.
        /// </summary>
        protected override void ReadDeviceStatus(ManualDtmOperation<DeviceStatus> operation, ProgressCallback progressCallback)
        {
            // Guid.Empty marks that no connection was obtained, so the finally block closes only a
            // connection that was actually opened.
            Guid communicationReference = Guid.Empty;
            try
            {
                CommunicationProviderBase provider = DeviceModel.CommunicationProvider;
                communicationReference = provider.EndGetConnection(provider.BeginGetConnection(null, null));

                // A fresh Guid string as Id pairs this request with its response; no
                // CommunicationData is sent.
                var request = new HartTransactionRequest(0) { Id = Guid.NewGuid().ToString() };
                // Only the first HART response counts; responses of any other type are ignored.
                HartTransactionResponse response = provider.EndCommunicationRequest(provider.BeginCommunicationRequest(new FdtList<TransactionRequest>(request), communicationReference, null, null, null))
                                                           .OfType<HartTransactionResponse>().FirstOrDefault();
                // A missing CommunicationStatus counts as 0. A nonzero one, ErrorInformation, a
                // missing Status or a missing device status byte makes the read fail.
                if (response == null || response.ErrorInformation != null || response.Status == null
                    || (response.Status.CommunicationStatus ?? 0) != 0 || !response.Status.DeviceStatus.HasValue)
                {
                    throw new FdtOperationFailedException("The device gave no valid answer to HART command 0.");
                }

                // Casting the int to byte keeps its low 8 bits.
                var statusByte = (byte)response.Status.DeviceStatus.Value;
                var deviceStatus = new DeviceStatus { StatusByte = statusByte, Descriptor = ((DeviceStatusEnum)statusByte).ToString() };
                // For example, reads that return 0x00, 0x00, 0x40 raise DeviceStatusChanged on the
                // first and third read only.
                if (_lastDeviceStatus == null || _lastDeviceStatus.StatusByte != statusByte)
                {
                    _lastDeviceStatus = deviceStatus;
                    OnDeviceStatusChanged(deviceStatus);
                }

                // The result is set on every successful read, whether the status changed or not.
                operation.SetResult(deviceStatus);
            }
            catch (Exception ex)
            {
                DeviceModel.DtmComponent.Logger.LogError(this, ex, "Failed to read the device status.");
                operation.SetException(ex);
            }
            finally
            {
                // The connection is closed even when the read failed; a close error is only
                // logged, so it does not replace the operation's result or exception.
                if (communicationReference != Guid.Empty)
                {
                    try
                    {
                        DeviceModel.CommunicationProvider.EndCloseConnection(DeviceModel.CommunicationProvider.BeginCloseConnection(communicationReference, null));
                    }
                    catch (Exception ex)
                    {
                        DeviceModel.DtmComponent.Logger.LogError(this, ex, "Failed to close the connection.");
                    }
                }
            }
        }

        /// <summary>
        /// Copies the value in the target's value type (the bus mapping stores integers and enum
        /// codes as they are extracted, e.g. uint for a byte parameter).
        /// </summary>
        private static void CopyValue(IParameter source, IParameter target)
        {
            object value = source.GetProperty<object>(PropertyIds.Value);
            Type type = target.GetPropertyType(PropertyIds.Value);
            // Null, values that are not IConvertible, and values already of the target type pass
            // through unchanged. For example, a uint 3 becomes (byte)3 for a byte parameter, while
            // a uint 300 throws OverflowException, which the callers' catch turns into a failed
            // operation.
            if (value is IConvertible && !type.IsInstanceOfType(value))
            {
                // InvariantCulture keeps conversions from text to numbers independent of the
                // user's locale.
                value = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            target.SetProperty(PropertyIds.Value, value);
        }

        /// <summary>
        /// A null value is described as an empty string. A parameter without a Label has an empty
        /// resource token translated instead.
        /// </summary>
        private ParameterDescription CreateParameterDescription(IParameter parameter)
        {
            object value = parameter.GetProperty<object>(PropertyIds.Value);
            string label = DeviceModel.ResourceProvider.TranslateToken(parameter.TryGetValue(PropertyIds.Label, new ResourceToken(string.Empty)));
            return new ParameterDescription(parameter.Id, value == null ? string.Empty : value.ToString(), label);
        }
    }
}
