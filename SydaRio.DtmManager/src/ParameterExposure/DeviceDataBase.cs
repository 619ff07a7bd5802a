using SydaRio.DtmManager.Communication;
using SydaRio.DtmManager.FdtIntegration;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter;
using SydaRio.DtmManager.Parameter.Exceptions;
using SydaRio.DtmManager.Parameter.Groups;
using SydaRio.DtmManager.Parameter.Rules;
using SydaRio.DtmManager.Parameter.Types;
using SydaRio.DtmManager.Utils;
using Fdt;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Dtm.DataAccess;
using Fdt.Frame.AuditTrail;
using Fdt.Datatypes;
using Fdt.Frame.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using SydaRio.DtmManager.Parameter.ParameterAccess;

namespace SydaRio.DtmManager.ParameterExposure
{
    /// <summary>
    /// Provides base implementation for a device's data service.
    /// </summary>
    public abstract class DeviceDataBase : DataBase, IDeviceData
    {
        /// <summary>
        /// The group name is returned as the data access group name. Clients refer to it by this
        /// exact string.
        /// </summary>
        private const string DeviceDataGroup = "DeviceDataGroup";
        /// <summary>
        /// This is the persistence key for the modification state. It is also matched by
        /// IsDataStateSubset. Renaming it orphans data stored under the old key.
        /// </summary>
        private const string DeviceDatasetState = "DeviceDatasetState";

        private ModificationInDevice _modifiedInDevice;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceDataBase"/> class.
        /// </summary>
        /// <param name="deviceModel">The DeviceModel of this DTM instance.</param>
        /// <param name="operationExecutionType">Determines whether to consider the 'running' state of the device.</param>
        protected DeviceDataBase(DeviceModelBase deviceModel, DtmOperationExecutionType operationExecutionType)
            : base(deviceModel, operationExecutionType)
        {
            // This runs inside the base constructor, so derived-class constructor bodies have not
            // run yet when the stored state is loaded.
            Initialize();
        }

        #region Public methods

        /// <summary>
        /// Sets the device data state.
        /// </summary>
        /// <param name="state">Device modified state.</param>
        public void SetDeviceDataState(ModificationInDevice state)
        {
            ModifiedInDevice = state;
            // The state is saved with OpenTransaction.Yes because, unlike the path from WriteData,
            // no transaction is open here.
            SaveDataState(OpenTransaction.Yes);
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the modified state of the device.
        /// </summary>
        public ModificationInDevice ModifiedInDevice
        {
            get
            {
                return _modifiedInDevice;
            }

            private set
            {
                if (_modifiedInDevice == value)
                {
                    return;
                }

                // The event is raised only on an actual change, so setting the same state twice
                // notifies nobody. LoadDataState assigns the field directly, so restoring a stored
                // state never raises the event.
                _modifiedInDevice = value;
                InvokeModifiedInDeviceChanged(_modifiedInDevice == ModificationInDevice.True);
            }
        }

        #endregion

        #region Public events

        /// <inheritdoc />
        public event ModifiedInDeviceChangedEventHandler ModifiedInDeviceChanged;

        #endregion

        #region Protected override methods

        /// <summary>
        /// Gets the name of the data access group.
        /// </summary>
        protected sealed override string DataAccessGroupName
        {
            get
            {
                return DeviceDataGroup;
            }
        }

        #endregion

        #region Protected methods

        protected override void GetDataInfo(ManualDtmOperation<DataInfo> operation, DtmOperationCancellationToken cancellationToken, ProgressCallback progressCallback)
        {
            // Report the progress.
            int percentComplete = 0;
            if (progressCallback != null)
            {
                progressCallback.Invoke(new ProgressInfo(percentComplete), null);
            }

            int finishedGroupCount = 0;

            DataInfo dataInfo = new DataInfo()
                {
                    DeviceDataItems = new FdtList<DataItem>()
                };

            // Get all root groups.
            List<IParameterGroup> rootGroups = DeviceModel.OnlineDataset.GroupAccess.GetRootGroups().ToList();
            foreach (var group in rootGroups)
            {
                // Cancellation is checked between root groups. Groups already built are discarded
                // along with the result.
                cancellationToken.ThrowIfCancellationRequested();

                DataGroup dataGroup = CreateDataGroup(group);
                dataInfo.DeviceDataItems.Add(dataGroup);

                // Report the progressing integer percentage of operation (0 to 100).
                if (progressCallback != null)
                {
                    finishedGroupCount += 1;
                    // This is integer percentage by group count. For example, with 3 root groups
                    // it reports 33, 66 and 100. If there are no root groups, the loop body never
                    // runs, so no division by zero can occur. The counter only advances when a
                    // callback exists, because it is used for nothing else.
                    percentComplete = finishedGroupCount * 100 / rootGroups.Count;
                    progressCallback.Invoke(new ProgressInfo(percentComplete), null);
                }
            }

            // Report the progress.
            if (progressCallback != null)
            {
                percentComplete = 100;
                progressCallback.Invoke(new ProgressInfo(percentComplete), null);
            }

            operation.SetResult(dataInfo);
        }

        protected override void Read(ManualDtmOperation<FdtList<ResponseInfo>> operation, DtmOperationCancellationToken cancellationToken, FdtList<ReadRequest> readRequests, ProgressCallback<FdtList<ResponseInfo>> progressCallback)
        {
            // All failures, including cancellation, are logged and reported through the operation
            // instead of being thrown to the caller.
            try
            {
                // Report the progress.
                int percentComplete = 0;
                if (progressCallback != null)
                {
                    progressCallback.Invoke(new ProgressInfo<FdtList<ResponseInfo>>(percentComplete), null);
                }

                // Cancellation is checked once before the device read starts. It is not checked
                // while the read runs.
                cancellationToken.ThrowIfCancellationRequested();

                // Get the device data.     
                FdtList<ResponseInfo> responseInfos = ReadData(readRequests, progressCallback);

                // Report the progress.
                if (progressCallback != null)
                {
                    percentComplete = 100;
                    progressCallback.Invoke(new ProgressInfo<FdtList<ResponseInfo>>(percentComplete), null);
                }

                operation.SetResult(responseInfos);
            }
            catch (Exception ex)
            {
                DeviceModel.DtmComponent.Logger.LogError(this, ex, "Failed to read device data.");
                operation.SetException(ex);
            }
        }

        protected override void Write(ManualDtmOperation<FdtList<ResponseInfo>> operation, DtmOperationCancellationToken cancellationToken, FdtList<WriteRequest> writeRequests, ProgressCallback<FdtList<ResponseInfo>> progressCallback)
        {
            LockResult lockResult = null;
            try
            {
                // Transaction begins when we begin to write parameters.
                lockResult = DeviceModel.DtmDataset.StartTransaction();
                // Nothing is written unless this instance holds the dataset lock. The exception is
                // handled by the catch below, where the lock check skips closing a transaction
                // that was never obtained.
                if (!lockResult.IsLocked)
                {
                    throw new FdtLockDatasetException("The DTM dataset is locked by another instance.");
                }

                // Report the progress.
                int percentComplete = 0;
                if (progressCallback != null)
                {
                    progressCallback.Invoke(new ProgressInfo<FdtList<ResponseInfo>>(percentComplete), null);
                }

                // Cancellation is checked only before writing starts. Once WriteData begins, it
                // runs to the end.
                cancellationToken.ThrowIfCancellationRequested();

                FdtList<ResponseInfo> responseInfos = WriteData(writeRequests, progressCallback);

                // Report the progress.
                if (progressCallback != null)
                {
                    percentComplete = 100;
                    progressCallback.Invoke(new ProgressInfo<FdtList<ResponseInfo>>(percentComplete), null);
                }

                // Transaction ends when we finish writing parameters.
                if (lockResult.IsLocked)
                {
                    DeviceModel.DtmDataset.CloseTransaction(true);
                }

                operation.SetResult(responseInfos);
            }
            catch (Exception ex)
            {
                DeviceModel.DtmComponent.Logger.LogError(this, ex, "Failed to write device data.");

                // Transaction rolls back in case of exception. When method 'CloseTransaction' is
                // called with the parameter 'commitChanges' set to false, rollback will occur.
                if (lockResult != null && lockResult.IsLocked)
                {
                    DeviceModel.DtmDataset.CloseTransaction(false);
                }

                operation.SetException(ex);
            }
        }

        /// <inheritdoc />
        protected override ParameterModelCore GetParameterModel()
        {
            return DeviceModel.OnlineDataset;
        }

        /// <summary>
        /// Creates a data group
        /// </summary>
        /// <param name="parameterGroup">The ParameterGroup which is the source of this group of data.</param>
        /// <returns>A data group.</returns>
        protected DataGroup CreateDataGroup(IParameterGroup parameterGroup)
        {
            // The cast assumes every group also implements IParameterGroupWorkingCopyCreator. A
            // group that does not throws InvalidCastException.
            IParameterGroupWorkingCopy workingCopy = ((IParameterGroupWorkingCopyCreator)parameterGroup).CreateGroupWorkingCopy(ValueSource.DeviceDataInterface);

            // Prepare to create the data group.
            string groupIdentifier = parameterGroup.Id;
            string groupLabel = DeviceModel.TranslateToken(parameterGroup.Label);
            FdtList<DataItem> dataItems = new FdtList<DataItem>();

            // Add all top-level parameters of this parameter group.
            foreach (string parameterId in parameterGroup.ParameterIds)
            {
                IParameter parameter = workingCopy.ParameterAccess.GetParameter(parameterId);
                // A parameter listed in several groups is exposed only under its primary group, so
                // it appears once in the tree. Parameters that are hidden or unknown to the
                // working copy are left out.
                if (parameter != null && ParameterAccessPermission.IsVisible(parameter) && parameter.PrimaryGroup == parameterGroup.Id)
                {
                    Data data = CreateData(parameter);
                    dataItems.Add(data);
                }
            }

            // Add all sub-groups by creating sub DataGroups recursively.
            foreach (IParameterGroup subParameterGroup in parameterGroup.GroupAccess.GetRootGroups())
            {
                DataGroup subDataGroup = CreateDataGroup(subParameterGroup);
                if (subDataGroup != null)
                {
                    dataItems.Add(subDataGroup);
                }
            }

            // Create the DataGroup.
            DataGroup dataGroup = new DataGroup(groupIdentifier, groupLabel, dataItems);

            return dataGroup;
        }

        /// <summary>
        /// Reads the device data.
        /// </summary>
        /// <param name="readRequests">The read requests.</param>
        /// <param name="progressCallback">The progress reporter.</param>
        /// <returns>List of response infos.</returns>
        protected virtual FdtList<ResponseInfo> ReadData(FdtList<ReadRequest> readRequests, ProgressCallback<FdtList<ResponseInfo>> progressCallback)
        {
            // Read the DTM parameters from the device.
            ReadParametersFromDevice(readRequests, progressCallback);

            FdtList<ResponseInfo> responseInfos = new FdtList<ResponseInfo>();

            // Get the parameter for each read request from the parameter model and create a
            // response info for it.
            foreach (ReadRequest readRequest in readRequests)
            {
                string dataId = readRequest.DataId;
                IParameter parameter = DeviceModel.OnlineDataset.ParameterAccess.GetParameter(dataId);

                ResponseInfo responseInfo;
                if (parameter != null)
                {
                    // A parameter with no Accessible property is treated as accessible.
                    if (parameter.TryGetValue(PropertyIds.IsReadable, true))
                    {
                        responseInfo = ReadParameter(parameter);
                    }
                    else
                    {
                        string descriptor = string.Format("No access rights to parameter {0}.", readRequest.DataId);

                        responseInfo = new ResponseInfo()
                        {
                            DataValue = null,
                            Quality =
                            {
                                QualityIndicator = QualityIndicator.Bad
                            },

                            ErrorInfo = new DataAccessErrorInfo(DataAccessError.Permission)
                            {
                                Descriptor = descriptor
                            }
                        };
                    }
                }
                else
                {
                    string descriptor = string.Format("Can't get parameter {0}.", readRequest.DataId);

                    responseInfo = new ResponseInfo()
                    {
                        DataValue = null,
                        Quality =
                        {
                            QualityIndicator = QualityIndicator.Bad
                        },

                        ErrorInfo = new DataAccessErrorInfo(DataAccessError.DataId)
                        {
                            Descriptor = descriptor
                        }
                    };
                }

                responseInfos.Add(responseInfo);
            }

            return responseInfos;
        }

        /// <summary>
        /// Reads the device data from the device.
        /// </summary>
        /// <param name="readRequests">The read requests.</param>
        /// <param name="progressCallback">The progress reporter.</param>
        protected void ReadParametersFromDevice(FdtList<ReadRequest> readRequests, ProgressCallback<FdtList<ResponseInfo>> progressCallback)
        {
            // Create a working copy of the parameter model.
            IWorkingCopy deviceWorkingCopy = DeviceModel.OnlineDataset.CreateWorkingCopy(ValueSource.PhysicalDevice);

            // Create a communication job and add read requests for all requested data.
            // Only add the ids of existing parameters which are accessible.
            CommunicationJob communicationJob = new CommunicationJob(DeviceModel, deviceWorkingCopy, DtmOperationExecutionType.Asynchronous, null);
            foreach (ReadRequest readRequest in readRequests)
            {
                IParameter parameter = deviceWorkingCopy.ParameterAccess.GetParameter(readRequest.DataId);
                // The same accessibility filter as ReadData is applied here, so inaccessible or
                // unknown ids are never sent to the device. ReadData then answers them with
                // Permission or DataId errors.
                if (parameter != null && parameter.TryGetValue(PropertyIds.IsReadable, true))
                {
                    communicationJob.AddReadRequest(new ParameterReadRequest()
                    {
                        ParameterId = readRequest.DataId
                    });
                }
            }

            // Execute asynchronously the communications job.
            IAsyncResult asyncResult = communicationJob.BeginExecute(null, (progressinfo, asyncState) => ReadDataProgress(progressinfo, asyncState, progressCallback), null);
            // EndExecute waits for the job to finish. The read from the device is therefore
            // complete before ReadData builds its responses, even though the job runs
            // asynchronously.
            communicationJob.EndExecute(asyncResult);
        }

        /// <summary>
        /// Reads the specified DTM parameter.
        /// </summary>
        /// <param name="parameter">Parameter to be read.</param>
        /// <returns>Response information for the requested parameter.</returns>
        protected virtual ResponseInfo ReadParameter(IParameter parameter)
        {
            ResponseInfo responseInfo;
            DateTime timeStamp = DateTime.Now;
            try
            {
                // Check whether the DTM parameter was read from the device without errors.
                if (parameter.TryGetValue(PropertyIds.IsInsecure, false))
                {
                    QualityInfo qualityInfo = new QualityInfo(QualityIndicator.Bad)
                    {
                        LimitState = LimitState.None,
                    };

                    responseInfo = new ResponseInfo(parameter.Id, timeStamp, qualityInfo)
                    {
                        DataValue = null,
                        ErrorInfo = new DataAccessErrorInfo(DataAccessError.CommunicationError)
                        {
                            Descriptor = parameter.TryGetValue(PropertyIds.ErrorInfo, string.Empty),
                        },
                    };
                }
                else
                {
                    QualityInfo qualityInfo = new QualityInfo(QualityIndicator.Good)
                    {
                        LimitState = LimitState.None
                    };

                    responseInfo = new ResponseInfo(parameter.Id, timeStamp, qualityInfo);

                    // Get the data value of the parameter and assign it to the response info.
                    DataValue dataValue = GetDataValue(parameter);
                    // A null value from GetDataValue yields Good quality but carries an Unknown
                    // error, so it is counted as an error response.
                    if (dataValue != null)
                    {
                        responseInfo.DataValue = dataValue;
                    }
                    else
                    {
                        responseInfo.DataValue = null;
                        responseInfo.ErrorInfo = new DataAccessErrorInfo(DataAccessError.Unknown);
                    }
                }
            }
            catch (Exception ex)
            {
                QualityInfo qualityInfo = new QualityInfo(QualityIndicator.Bad)
                {
                    LimitState = LimitState.None,
                };

                responseInfo = new ResponseInfo(parameter.Id, timeStamp, qualityInfo)
                {
                    DataValue = null,
                    ErrorInfo = new DataAccessErrorInfo(DataAccessError.Unknown)
                    {
                        Descriptor = ex.Message,
                    },
                };
            }

            return responseInfo;
        }

        /// <summary>
        /// Writes the device data.
        /// </summary>
        /// <param name="writeRequests">The write requests.</param>
        /// <param name="progressCallback">The progress reporter.</param>
        /// <returns>List of response infos.</returns>
        protected virtual FdtList<ResponseInfo> WriteData(FdtList<WriteRequest> writeRequests, ProgressCallback<FdtList<ResponseInfo>> progressCallback)
        {
            IWorkingCopy dtmWorkingCopy = DeviceModel.OnlineDataset.CreateWorkingCopy(ValueSource.DeviceDataInterface);

            // Write data to the parameter working copy.
            FdtList<ResponseInfo> responseInfos = WriteParametersToDtm(dtmWorkingCopy, writeRequests);

            // Check whether all parameters are valid.
            // If we don't know whether all parameters are valid or when it turns out that not all parameters are valid, the parameter values
            // should not be downloaded to the device.
            if (!dtmWorkingCopy.AllParametersValid())
            {
                // Cannot write data to the device because not all parameters are valid.
                throw new NotAllParametersValidException("Can't write data to device, not all the data are valid.");
            }

            // Check whether some device parameters have changed and find them.
            FdtList<IdReference> changedAccessibleDataIds = GetChangedAccessibleDataList(responseInfos);
            // An empty list means every request failed or was rejected, including requests whose
            // value equalled the current one. In that case nothing is committed or downloaded, and
            // the modification state is left unchanged.
            if (changedAccessibleDataIds.Any())
            {
                // Convert from id list to parameter description list.
                FdtList<ParameterDescription> parameterDescriptions = CreateParameterDescriptions(changedAccessibleDataIds);

                // Save the changes in the parameter-DTM working copy.
                dtmWorkingCopy.CommitChanges();

                // Download parameters to physical device.
                WriteParametersToDevice(parameterDescriptions, C("Write Device Data"), progressCallback);

                // Modification occurred in the device downloaded by this DTM instance.
                ModifiedInDevice = ModificationInDevice.True;

                // Save the state of the dataset after the communication operation successfully finished.
                SaveDataState(OpenTransaction.No);
            }

            return responseInfos;
        }

        /// <summary>
        /// Writes the parameters to the DTM parameter model.
        /// </summary>
        /// <param name="workingCopy">DTM parameter working copy.</param>
        /// <param name="writeRequests">The write requests.</param>
        /// <returns>Response info list.</returns>
        protected FdtList<ResponseInfo> WriteParametersToDtm(IWorkingCopy workingCopy, IEnumerable<WriteRequest> writeRequests)
        {
            FdtList<ResponseInfo> responseInfos = new FdtList<ResponseInfo>();

            // Get the parameter for each write request from the parameter model and write the
            // specified value to the DTM parameter.
            foreach (WriteRequest writeRequest in writeRequests)
            {
                ResponseInfo responseInfo = WriteParameter(workingCopy, writeRequest);
                responseInfos.Add(responseInfo);
            }

            return responseInfos;
        }

        /// <summary>
        /// Writes the parameters to the device using the communication channel.
        /// </summary>
        /// <param name="parameterDescriptions">The parameter descriptions.</param>
        /// <param name="description">The previously with DeviceModelBase.RegisterDescription registered description.</param>
        /// <param name="progressCallback">The progress reporter.</param>
        protected void WriteParametersToDevice(FdtList<ParameterDescription> parameterDescriptions, ResourceToken description, ProgressCallback<FdtList<ResponseInfo>> progressCallback)
        {
            // Create a working copy of the parameter model.
            IWorkingCopy deviceWorkingCopy = DeviceModel.OnlineDataset.CreateWorkingCopy(ValueSource.PhysicalDevice);

            // Create a communication job and add write requests for all requested data.
            CommunicationJob communicationJob = new CommunicationJob(DeviceModel, deviceWorkingCopy, DtmOperationExecutionType.Asynchronous, description, null);
            foreach (ParameterDescription parameterDescription in parameterDescriptions)
            {
                IParameter parameter = deviceWorkingCopy.ParameterAccess.GetParameter(parameterDescription.Name);
                // Parameters without a Writeable property are treated as writeable. Read-only ones
                // are silently skipped here.
                if (parameter != null && parameter.TryGetValue(PropertyIds.IsWriteable, true))
                {
                    communicationJob.AddWriteRequest(new ParameterWriteRequest()
                    {
                        ParameterId = parameterDescription.Name,
                        ParameterOriginalValue = parameterDescription
                    });
                }
            }

            // Execute asynchronously the communications job.
            IAsyncResult asyncResult = communicationJob.BeginExecute(null, (progressinfo, asyncState) => WriteDataProgress(progressinfo, asyncState, progressCallback), null);
            // EndExecute waits for the download to finish, so callers continue only after the
            // device write has ended.
            communicationJob.EndExecute(asyncResult);
        }

        /// <summary>
        /// Writes the specified DTM parameter.
        /// </summary>
        /// <param name="workingCopy">Parameter working copy.</param>
        /// <param name="writeRequest">Write request.</param>
        /// <returns>Response information for the requested parameter.</returns>
        protected virtual ResponseInfo WriteParameter(IWorkingCopy workingCopy, WriteRequest writeRequest)
        {
            string dataId = writeRequest.DataId;
            DateTime timeStamp = DateTime.Now;
            ResponseInfo responseInfo;
            try
            {
                // Create the response info of Write operation.
                QualityInfo qualityInfo = new QualityInfo(QualityIndicator.Good)
                {
                    LimitState = LimitState.None,
                };

                responseInfo = new ResponseInfo(dataId, timeStamp, qualityInfo);

                IParameter parameter = workingCopy.ParameterAccess.GetParameter(writeRequest.DataId);
                if (parameter != null)
                {
                    // Check the required conditions by rules.
                    if (!ParameterAccessPermission.IsChangeable(parameter))
                    {
                        string descriptor = string.Format("Parameter {0} is not changeable.", parameter.Id);
                        responseInfo.DataValue = null;
                        responseInfo.Quality.QualityIndicator = QualityIndicator.Bad;
                        responseInfo.ErrorInfo = new DataAccessErrorInfo(DataAccessError.Permission)
                        {
                            Descriptor = descriptor,
                        };
                    }
                    else if (!IsMatchedDataType(parameter, writeRequest.DataValue))
                    {
                        string descriptor = string.Format("Data type of {0} is not matched with the datatype of write request Data value.", parameter.Id);
                        responseInfo.DataValue = null;
                        responseInfo.Quality.QualityIndicator = QualityIndicator.Bad;
                        responseInfo.ErrorInfo = new DataAccessErrorInfo(DataAccessError.Unknown)
                        {
                            Descriptor = descriptor,
                        };
                    }
                    else if (!parameter.TryGetValue(PropertyIds.IsWriteable, true))
                    {
                        string descriptor = string.Format("The Parameter {0} is read only.", parameter.Id);
                        responseInfo.DataValue = null;
                        responseInfo.Quality.QualityIndicator = QualityIndicator.Bad;
                        responseInfo.ErrorInfo = new DataAccessErrorInfo(DataAccessError.ReadOnly)
                        {
                            Descriptor = descriptor,
                        };
                    }
                    else if (parameter.GetProperty<object>(PropertyIds.Value).Equals(writeRequest.DataValue.Value))
                    {
                        string descriptor = string.Format("Parameter value of {0} is equal to write request Data value.", parameter.Id);
                        responseInfo.DataValue = null;
                        responseInfo.Quality.QualityIndicator = QualityIndicator.Bad;
                        responseInfo.ErrorInfo = new DataAccessErrorInfo(DataAccessError.ReadOnly)
                        {
                            Descriptor = descriptor,
                        };
                    }
                    else
                    {
                        // Assign the data value of write request to the parameter. 
                        SetDataValue(parameter, writeRequest.DataValue);

                        // Assign the data value of write request to the response info.                           
                        responseInfo.DataValue = writeRequest.DataValue;
                    }
                }
                else
                {
                    string descriptor = string.Format("Can't get parameter {0}.", writeRequest.DataId);

                    responseInfo.DataValue = null;
                    responseInfo.Quality.QualityIndicator = QualityIndicator.Bad;
                    responseInfo.ErrorInfo = new DataAccessErrorInfo(DataAccessError.DataId)
                    {
                        Descriptor = descriptor
                    };
                }
            }
            catch (Exception ex)
            {
                QualityInfo qualityInfo = new QualityInfo(QualityIndicator.Bad)
                {
                    LimitState = LimitState.None,
                };

                responseInfo = new ResponseInfo(dataId, timeStamp, qualityInfo)
                {
                    DataValue = null,
                    ErrorInfo = new DataAccessErrorInfo(DataAccessError.Unknown)
                    {
                        Descriptor = ex.Message,
                    },
                };
            }

            return responseInfo;
        }

        /// <summary>
        /// Invokes the <see cref="ModifiedInDeviceChanged"/> event handlers.
        /// </summary>
        /// <param name="modifiedInDevice">Device modified state.</param>
        protected void InvokeModifiedInDeviceChanged(bool modifiedInDevice)
        {
            // The handlers are copied to a local first, so that an unsubscribe between the null
            // check and the call cannot cause a NullReferenceException.
            ModifiedInDeviceChangedEventHandler handlers = ModifiedInDeviceChanged;
            if (handlers != null)
            {
                handlers(DeviceModel.DtmComponent.RuntimeInformation.DtmSystemTag, modifiedInDevice);
            }
        }

        #endregion

        #region Private methods

        private void Initialize()
        {
            // Load the dataset state only if dataset state is not Invalid.
            if (DeviceModel.DatasetState != DatasetState.Invalid)
            {
                // When the dataset state is Invalid, nothing is loaded and the modification state
                // keeps its default value.
                LoadDataState();
            }
        }

        private bool IsErrorResponse(ResponseInfo responseInfo)
        {
            // Any attached ErrorInfo counts as failure, whatever the quality indicator says.
            return (responseInfo.ErrorInfo != null);
        }

        private FdtList<IdReference> GetChangedAccessibleDataList(IEnumerable<ResponseInfo> responseInfos)
        {
            FdtList<IdReference> changedAccessibleDataIds = new FdtList<IdReference>();

            foreach (ResponseInfo responseInfo in responseInfos)
            {
                if (IsErrorResponse(responseInfo))
                {
                    // Skip this data id if it is an error response info.
                    continue;
                }

                // Only responses without ErrorInfo get here. These are exactly the requests whose
                // value WriteParameter applied to the working copy.
                changedAccessibleDataIds.Add(new IdReference(responseInfo.DataId));
            }

            return changedAccessibleDataIds;
        }

        private void ReadDataProgress(ProgressInfo progressinfo, object asyncState, ProgressCallback<FdtList<ResponseInfo>> progressCallback)
        {
            // Check method arguments.
            if (progressinfo != null && progressCallback != null)
            {
                // The job reports a non-generic ProgressInfo, so it is rewrapped into the generic
                // type the caller expects, keeping the percentage and the message.
                ProgressInfo<FdtList<ResponseInfo>> info = new ProgressInfo<FdtList<ResponseInfo>>(progressinfo.PercentComplete)
                {
                    Message = progressinfo.Message,
                };
                progressCallback(info, asyncState);
            }
        }

        private void WriteDataProgress(ProgressInfo progressinfo, object asyncState, ProgressCallback<FdtList<ResponseInfo>> progressCallback)
        {
            // Check method arguments.
            if (progressinfo != null && progressCallback != null)
            {
                ProgressInfo<FdtList<ResponseInfo>> info = new ProgressInfo<FdtList<ResponseInfo>>(progressinfo.PercentComplete)
                {
                    Message = progressinfo.Message,
                };
                progressCallback(info, asyncState);
            }
        }

        /// <inheritdoc />
        protected override bool IsDataStateSubset(string dataSubsetKey)
        {
            // A substring match is used, so any subset key that contains the state key counts as
            // this service's state.
            return dataSubsetKey.Contains(DeviceDatasetState);
        }

        /// <inheritdoc />
        protected override void LoadDataState()
        {
            byte[] deviceDatasetState = PersistHelper.LoadPersistentData(DeviceModel.DtmDataset, DeviceDatasetState);
            if (deviceDatasetState != null)
            {
                // Reads the first four bytes back as an int. This must stay paired with
                // SaveDataState, which stores the enum through BitConverter.GetBytes. Changing the
                // width or the encoding on either side makes previously stored state unreadable.
                // If nothing was stored, the field keeps its default.
                _modifiedInDevice = (ModificationInDevice)BitConverter.ToInt32(deviceDatasetState, 0);
            }
        }

        /// <inheritdoc />
        protected override void SaveDataState(OpenTransaction openTransaction)
        {
            byte[] deviceDatasetState = BitConverter.GetBytes((int)ModifiedInDevice);
            PersistHelper.SavePersistentData(DeviceModel.DtmDataset, DeviceDatasetState, deviceDatasetState, openTransaction);
        }

        #endregion
    }
}
