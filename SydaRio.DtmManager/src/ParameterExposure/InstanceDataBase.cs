/*
 * Exposes the device model's offline parameters as FDT instance data. GetDataInfo builds a tree of
 * data groups, Read answers per-item read requests, and Write applies write requests to a working
 * copy inside one DTM dataset transaction. Write then commits the copy, saves the offline dataset,
 * raises DataValueChanged and sends an audit trail notification. Every successful write sets a
 * persisted "modified in DTM" flag. That flag is loaded in the constructor, saved through
 * SaveDataState, and its changes are reported through ModifiedInDtmChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Fdt;
using Fdt.Datatypes;
using Fdt.Dtm.DataAccess;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Frame.AuditTrail;
using Fdt.Frame.Storage;

using SydaRio.DtmManager.FdtIntegration;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter;
using SydaRio.DtmManager.Parameter.Groups;
using SydaRio.DtmManager.Parameter.ParameterAccess;
using SydaRio.DtmManager.Parameter.Rules;
using SydaRio.DtmManager.Parameter.Exceptions;
using SydaRio.DtmManager.Parameter.Types;
using SydaRio.DtmManager.ParameterExposure.AuditTrail;
using SydaRio.DtmManager.Utils;

namespace SydaRio.DtmManager.ParameterExposure
{
   public abstract class InstanceDataBase : DataBase, IInstanceData
   {
      #region private fields
      /// <summary>
      /// Returned as DataAccessGroupName, which is sealed so derived classes cannot change the
      /// group this data is published under.
      /// </summary>
      private const string InstanceDataGroup = "InstanceDataGroup";
      /// <summary>
      /// Key under which the modified-in-DTM flag is persisted in the DTM dataset;
      /// IsDataStateSubset matches subset keys against it.
      /// </summary>
      private const string InstanceDatasetState = "InstanceDatasetState";

      /// <summary>
      /// Backing field for ModifiedInDtm. LoadDataState writes it directly, so loading a saved
      /// value never raises ModifiedInDtmChanged.
      /// </summary>
      private ModificationInDtm _modifiedInDtm;
      #endregion

      #region public events
      public event ModifiedInDtmChangedEventHandler ModifiedInDtmChanged;
      public event DataInfoChangedEventHandler DataValueChanged;
      #endregion

      #region public properties
      public ModificationInDtm ModifiedInDtm
      {
         get
         {
            return _modifiedInDtm;
         }
         private set
         {
            // Assigning the current value is a no-op, so ModifiedInDtmChanged fires only on a real
            // transition and carries true only for Yes.
            if (_modifiedInDtm == value)
               return;

            _modifiedInDtm = value;
            InvokeModifiedInDtmChanged(_modifiedInDtm == ModificationInDtm.Yes);
         }
      }
      #endregion

      #region constructor
      protected InstanceDataBase(DeviceModelBase deviceModel, DtmOperationExecutionType operationExecutionType)
         : base(deviceModel, operationExecutionType)
      {
         // Restores the persisted flag only when the device model's dataset state is defined;
         // otherwise the field keeps its default value.
         Initialize();
      }
      #endregion

      #region public methods
      public void SetInstanceDataState(ModificationInDtm state)
      {
         ModifiedInDtm = state;
         // Uses OpenTransaction.Yes because no outer transaction is held here. Write, by contrast,
         // saves inside the transaction it already opened.
         SaveDataState(OpenTransaction.Yes);
      }
      #endregion

      #region overrides
      protected sealed override string DataAccessGroupName
      {
         get { return InstanceDataGroup; }
      }

      /// <summary>
      /// Builds the DataInfo tree with one DataGroup per root group of the offline dataset. A
      /// failure, including cancellation, is handed to the operation through SetException and is
      /// not thrown to the caller.
      /// </summary>
      protected override void GetDataInfo(ManualDtmOperation<DataInfo> operation,
                                          DtmOperationCancellationToken cancellationToken,
                                          ProgressCallback progressCallback)
      {
         int progress = 0;

         if (progressCallback != null)
            progressCallback(new ProgressInfo(progress));

         try
         {
            int iterationCount = 0;
            var deviceData = new DataInfo { DeviceDataItems = new FdtList<DataItem>() };
            var groups = DeviceModel.OfflineDataset.GroupAccess.GetRootGroups().ToList();

            foreach (IParameterGroup parameterGroup in groups)
            {
               cancellationToken.ThrowIfCancellationRequested();
               deviceData.DeviceDataItems.Add(CreateDataGroup(parameterGroup));

               ++iterationCount;

               if (progressCallback != null)
               {
                  // Integer percentage of groups processed. With 3 groups this reports 33, 66 and
                  // then 100. With no groups the loop never runs, so there is no division by zero
                  // and only 0 and then 100 are reported.
                  progress = iterationCount * 100 / groups.Count;
                  progressCallback(new ProgressInfo(progress));
               }
            }

            if (progressCallback != null)
            {
               progress = 100;
               progressCallback(new ProgressInfo(progress));
            }

            operation.SetResult(deviceData);
         }
         catch (Exception ex)
         {
            operation.SetException(ex);
         }
      }

      /// <summary>
      /// Reads every request from the offline dataset. Per-item problems come back as Bad responses
      /// from ReadParameter, so only cancellation or an unexpected failure makes the whole
      /// operation fail.
      /// </summary>
      protected override void Read(ManualDtmOperation<FdtList<ResponseInfo>> operation,
                                   DtmOperationCancellationToken cancellationToken,
                                   FdtList<ReadRequest> readRequests,
                                   ProgressCallback<FdtList<ResponseInfo>> progressCallback)
      {
         try
         {
            var progress = 0;

            if (progressCallback != null)
               progressCallback(new ProgressInfo<FdtList<ResponseInfo>>(progress));

            var responseInfos = new FdtList<ResponseInfo>();
            var iterationCount = 0;

            foreach (ReadRequest readRequest in readRequests)
            {
               cancellationToken.ThrowIfCancellationRequested();

               var responseInfo = ReadParameter(DeviceModel.OfflineDataset, readRequest);
               responseInfos.Add(responseInfo);

               if (progressCallback != null)
               {
                  // The counter only advances when a callback exists, because it is used for
                  // nothing but the progress percentage.
                  ++iterationCount;
                  progress = iterationCount * 100 / readRequests.Count;

                  progressCallback(new ProgressInfo<FdtList<ResponseInfo>>(progress));
               }
            }

            if (progressCallback != null)
            {
               progress = 100;
               progressCallback(new ProgressInfo<FdtList<ResponseInfo>>(progress));
            }

            operation.SetResult(responseInfos);
         }
         catch (Exception ex)
         {
            DeviceModel.DtmComponent.Logger.LogError(this, ex, "Failed to read instance data.");
            operation.SetException(ex);
         }
      }

      /// <summary>
      /// Applies all write requests as one unit. The dataset lock must be obtained first, and the
      /// changes are committed only when every parameter in the working copy is valid and at least
      /// one request succeeded.
      /// </summary>
      protected override void Write(ManualDtmOperation<FdtList<ResponseInfo>> operation,
                                    DtmOperationCancellationToken cancellationToken,
                                    FdtList<WriteRequest> writeRequests,
                                    ProgressCallback<FdtList<ResponseInfo>> progressCallback)
      {
         LockResult lockResult = null;

         try
         {
            lockResult = DeviceModel.DtmDataset.StartTransaction();

            // The lock is checked before any parameter is touched. When another instance holds it,
            // the catch block sees IsLocked false and does not close a transaction it never
            // opened.
            if (!lockResult.IsLocked)
               throw new FdtLockDatasetException("The DTM dataset is locked by another instance.");

            var responseInfos = new FdtList<ResponseInfo>();
            int progress = 0;

            if (progressCallback != null)
               progressCallback(new ProgressInfo<FdtList<ResponseInfo>>(progress));

            // NOTE: we need to capture the parameter description values before changing the parameter values;
            // see block marked AUDIT TRAIL for more details
            IWorkingCopy workingCopy = CreateWorkingCopyForWrite();
            int writeRequestCount = 0;

            foreach (WriteRequest writeRequest in writeRequests)
            {
               cancellationToken.ThrowIfCancellationRequested();

               // Per-request failures such as an unknown id, a read-only parameter, a wrong type
               // or an unchanged value do not stop the loop. They are recorded as error responses.
               var responseInfo = WriteParameter(workingCopy, writeRequest);
               responseInfos.Add(responseInfo);

               if (progressCallback != null)
               {
                  ++writeRequestCount;
                  progress = writeRequestCount * 100 / writeRequests.Count;

                  progressCallback(new ProgressInfo<FdtList<ResponseInfo>>(progress));
               }
            }

            // Checked on the whole working copy after all requests are applied. Throwing here
            // skips CommitChanges and the save, so none of the requested values reach the dataset,
            // even those that got successful responses.
            if (!workingCopy.AllParametersValid())
            {
               throw new NotAllParametersValidException("Can't write data to Dataset, not all the data are valid.");
            }

            // Only responses without ErrorInfo count as changes. Because WriteParameter reports an
            // unchanged value as an error, rewriting the same value raises no events, does not set
            // the modified flag and sends no audit notification.
            var changedAccessibleDataList = GetChangedAccessibleDataList(responseInfos);

            if (changedAccessibleDataList.Any())
            {
               // AUDIT TRAIL - prepares audit trail information
               FdtList<ParameterDescription> parameterDescriptions = CreateParameterDescriptions(changedAccessibleDataList);

               // Using CommitChanges() to have validity of virtual parameters updated 
               // before writing to the dataset and not after
               // ATTENTION: all changes will be committed, so only write the requested parameters!!!
               workingCopy.CommitChanges();

               // write all the predecessor data in a transaction to the dataset - FDT 2.0 specifies
               // that the write is to be performed as a composite
               DeviceModel.SaveOfflineDatasetWithoutTransaction();

               // Send parameter changed events
               InvokeDataValueChanged(changedAccessibleDataList);

               // Set modified in dtm for Instance Data
               ModifiedInDtm = ModificationInDtm.Yes;
               // Saved with OpenTransaction.No so the flag is persisted inside the transaction
               // opened above and committed with the parameter data.
               SaveDataState(OpenTransaction.No);

               // The audit notification is sent only after this commit, so it is never sent for
               // changes that fail to persist.
               DeviceModel.DtmDataset.CommitTransaction();

               // AUDIT TRAIL - sends the notification
               if (DeviceModel.IsSupportedAuditTrail())
                  SendParameterChangedNotification(parameterDescriptions.ToList());
            }

            if (progressCallback != null)
            {
               progress = 100;
               progressCallback(new ProgressInfo<FdtList<ResponseInfo>>(progress));
            }

            // The transaction is closed whether or not anything was committed. When no request
            // changed a value, this simply releases the lock.
            if (lockResult.IsLocked)
               DeviceModel.DtmDataset.CloseTransaction(false);

            operation.SetResult(responseInfos);
         }
         catch (Exception ex)
         {
            DeviceModel.DtmComponent.Logger.LogError(this, ex, "Failed to write instance data.");

            // lockResult is null if StartTransaction itself threw; the transaction is closed only
            // when a lock was actually taken.
            if (lockResult != null && lockResult.IsLocked)
               DeviceModel.DtmDataset.CloseTransaction(false);

            operation.SetException(ex);
         }
      }

      /// <summary>
      /// Virtual so derived classes can supply a different working copy. The default one is created
      /// from the offline dataset with ValueSource.InstanceDataInterface as its source.
      /// </summary>
      protected virtual IWorkingCopy CreateWorkingCopyForWrite()
      {
         return DeviceModel.OfflineDataset.CreateWorkingCopy(ValueSource.InstanceDataInterface);
      }

      protected override ParameterModelCore GetParameterModel()
      {
         return DeviceModel.OfflineDataset;
      }

      /// <summary>
      /// Recursively converts a parameter group into a DataGroup whose items are its own parameters
      /// followed by its child groups. The label is translated through the device model.
      /// </summary>
      protected virtual DataGroup CreateDataGroup(IParameterGroup parameterGroup)
      {
         string id = parameterGroup.Id;
         string label = DeviceModel.TranslateToken(parameterGroup.Label);

         var dataItems = new FdtList<DataItem>();

         foreach (string parameterId in parameterGroup.ParameterIds)
         {
            var parameter = parameterGroup.ParameterAccess.GetParameter(parameterId);

            // A parameter is listed only if it is visible and this group is its primary group. A
            // parameter referenced by several groups therefore appears once, and unknown ids are
            // skipped silently.
            if (parameter != null && ParameterAccessPermission.IsVisible(parameter) && parameter.PrimaryGroup == parameterGroup.Id)
            {
               Data data = CreateData(parameter);
               dataItems.Add(data);
            }
         }

         // Child groups are read from this group's own GroupAccess, so each level of the tree is
         // built by a recursive call.
         foreach (IParameterGroup childGroup in parameterGroup.GroupAccess.GetRootGroups())
         {
            DataGroup dataGroup = CreateDataGroup(childGroup);

            if (dataGroup != null)
               dataItems.Add(dataGroup);
         }

         return new DataGroup(id, label, dataItems);
      }

      protected override bool IsWritable(IParameter parameter)
      {
         return parameter.TryGetValue<bool>(8, true);
      }

      /// <summary>
      /// Never throws. A missing parameter and a null value both give a Bad response with
      /// DataIdNotFound, an exception gives GeneralError with its message, and a value found keeps
      /// UncertainLastUseableValue quality.
      /// </summary>
      protected virtual ResponseInfo ReadParameter(IParameterModel parameterModel, ReadRequest readRequest)
      {
         var utcNow = DateTime.Now;
         ResponseInfo responseInfo;

         try
         {
            var parameter = parameterModel.ParameterAccess.GetParameter(readRequest.DataId);

            // The default quality is created before the parameter lookup. The failure branches
            // below then only downgrade it to Bad on the same response object.
            var quality = new QualityInfo(QualityIndicator.UncertainLastUseableValue) { LimitState = LimitState.None };
            responseInfo = new ResponseInfo(readRequest.DataId, utcNow, quality);

            if (parameter != null)
            {
               DataValue dataValue = GetDataValue(parameter);

               if (dataValue != null)
               {
                  responseInfo.DataValue = dataValue;
               }
               else
               {
                  string descriptor = string.Format("Can't get value of parameter {0}.", readRequest.DataId);

                  responseInfo.DataValue = null;
                  responseInfo.Quality.QualityIndicator = QualityIndicator.Bad;
                  responseInfo.ErrorInfo = new DataAccessErrorInfo(DataAccessError.DataIdNotFound)
                  {
                     Descriptor = descriptor
                  };
               }
            }
            else
            {
               string descriptor = string.Format("Can't get parameter {0}.", readRequest.DataId);

               responseInfo.DataValue = null;
               responseInfo.Quality.QualityIndicator = QualityIndicator.Bad;
               responseInfo.ErrorInfo = new DataAccessErrorInfo(DataAccessError.DataIdNotFound)
               {
                  Descriptor = descriptor
               };
            }
         }
         catch (Exception ex)
         {
            var quality = new QualityInfo(QualityIndicator.Bad) { LimitState = LimitState.None };
            responseInfo = new ResponseInfo(readRequest.DataId, utcNow, quality)
            {
               DataValue = null,
               ErrorInfo = new DataAccessErrorInfo(DataAccessError.GeneralError)
               {
                  Descriptor = ex.Message
               }
            };
         }

         return responseInfo;
      }

      /// <summary>
      /// Checks run in a fixed order: changeability, data type match, equality with the current
      /// value, and only then SetDataValue on the working copy. The first failing check decides the
      /// error code, and on success the response echoes the requested value.
      /// </summary>
      protected virtual ResponseInfo WriteParameter(IWorkingCopy workingCopy, WriteRequest writeRequest)
      {
         ResponseInfo responseInfo;
         var dataId = writeRequest.DataId;
         var utcNow = DateTime.Now;

         try
         {
            var quality = new QualityInfo(QualityIndicator.UncertainLastUseableValue) { LimitState = LimitState.None };
            responseInfo = new ResponseInfo(dataId, utcNow, quality);

            var parameter = workingCopy.ParameterAccess.GetParameter(writeRequest.DataId);

            if (parameter != null)
            {
               if (!IsParameterChangeable(parameter))
               {
                  string descriptor = string.Format("Parameter {0} is not changeable.", parameter.Id);

                  responseInfo.DataValue = null;
                  responseInfo.Quality.QualityIndicator = QualityIndicator.Bad;
                  responseInfo.ErrorInfo = new DataAccessErrorInfo(DataAccessError.NonvolatileMemoryDatasetNotWriteable) { Descriptor = descriptor };
               }
               else if (!IsMatchedDataType(parameter, writeRequest.DataValue))
               {
                  string descriptor = string.Format("Data type of {0} is not matched with the datatype of write request Data value.", parameter.Id);

                  responseInfo.DataValue = null;
                  responseInfo.Quality.QualityIndicator = QualityIndicator.Bad;
                  responseInfo.ErrorInfo = new DataAccessErrorInfo(DataAccessError.FormatError) { Descriptor = descriptor };
               }
               else if (IsValueEqual(parameter, writeRequest.DataValue))
               {
                  string descriptor = string.Format("Parameter value of {0} is equal to write request Data value.", parameter.Id);

                  responseInfo.DataValue = null;
                  responseInfo.Quality.QualityIndicator = QualityIndicator.Bad;
                  responseInfo.ErrorInfo = new DataAccessErrorInfo(DataAccessError.GeneralError) { Descriptor = descriptor };
               }
               else
               {
                  SetDataValue(parameter, writeRequest.DataValue);
                  responseInfo.DataValue = writeRequest.DataValue;
               }
            }
            else
            {
               string descriptor = string.Format("Can't get parameter {0}.", writeRequest.DataId);

               responseInfo.DataValue = null;
               responseInfo.Quality.QualityIndicator = QualityIndicator.Bad;
               responseInfo.ErrorInfo = new DataAccessErrorInfo(DataAccessError.DataIdNotFound) { Descriptor = descriptor };
            }
         }
         catch (Exception ex)
         {
            // Any exception, including one from SetDataValue, is reported as a FormatError
            // carrying the exception message instead of failing the whole write.
            var quality = new QualityInfo(QualityIndicator.Bad) { LimitState = LimitState.None };
            responseInfo = new ResponseInfo(dataId, utcNow, quality)
            {
               DataValue = null,
               ErrorInfo = new DataAccessErrorInfo(DataAccessError.FormatError) { Descriptor = ex.Message }
            };
         }

         return responseInfo;
      }
      #endregion

      #region invoke event methods
      protected void InvokeModifiedInDtmChanged(bool modifiedInDtm)
      {
         // The delegate is copied to a local so that an unsubscribe between the null check and the
         // call cannot cause a null invocation.
         var handler = ModifiedInDtmChanged;

         if (handler != null)
            handler(DeviceModel.DtmComponent.RuntimeInformation.DtmSystemTag, modifiedInDtm);
      }

      protected void InvokeDataValueChanged(FdtList<IdReference> changedAccessbileData)
      {
         var handler = DataValueChanged;

         // Handlers receive the DTM system tag as sender together with the ids whose values
         // changed.
         if (handler != null)
            handler(DeviceModel.DtmComponent.RuntimeInformation.DtmSystemTag, changedAccessbileData);
      }
      #endregion

      #region helper methods
      void Initialize()
      {
         if (DeviceModel.DatasetState != DatasetState.Undefined)
            LoadDataState();
      }

      /// <summary>
      /// A response counts as an error when ErrorInfo is set, regardless of its quality indicator.
      /// </summary>
      bool IsErrorResponse(ResponseInfo responseInfo)
      {
         return responseInfo.ErrorInfo != null;
      }

      FdtList<IdReference> GetChangedAccessibleDataList(IEnumerable<ResponseInfo> responseInfos)
      {
         var changedAccessibleDataList = new FdtList<IdReference>();

         foreach (var responseInfo in responseInfos)
         {
            if (!IsErrorResponse(responseInfo))
               changedAccessibleDataList.Add(new IdReference(responseInfo.DataId));
         }

         return changedAccessibleDataList;
      }

      /// <summary>
      /// Pairs a fresh working copy of the offline dataset, which holds the committed values, with
      /// the descriptions captured before the change, so the sender can report both.
      /// </summary>
      void SendParameterChangedNotification(IList<ParameterDescription> originalParameterDescriptions)
      {
         var senderObject = new ParameterChangedAuditTrailSender(
            DeviceModel.OfflineDataset.CreateWorkingCopy(),
            originalParameterDescriptions,
            DeviceModel.DtmComponent,
            DeviceModel.ResourceProvider,
            C("Write instance data"),
            false);

         senderObject.SendAuditTrailNotification();
      }
      #endregion

      #region overrides to persist and retrieve dirty flag
      protected override bool IsDataStateSubset(string dataSubsetKey)
      {
         // Substring match, so any subset key containing the state key is treated as the instance
         // data state.
         return dataSubsetKey.Contains(InstanceDatasetState);
      }

      protected override void LoadDataState()
      {
         // A null result leaves the current flag value untouched, which covers a dataset where the
         // flag was never saved.
         byte[] modifiedInDtmBytes = PersistHelper.LoadPersistentData(DeviceModel.DtmDataset, InstanceDatasetState);

         if (modifiedInDtmBytes != null)
            _modifiedInDtm = (ModificationInDtm) BitConverter.ToInt32(modifiedInDtmBytes, 0);
      }

      protected override void SaveDataState(OpenTransaction openTransaction)
      {
         // The enum is stored as its Int32 value in four bytes. This is the format LoadDataState
         // expects.
         byte[] modifiedInDtmBytes = BitConverter.GetBytes((Int32) ModifiedInDtm);
         PersistHelper.SavePersistentData(DeviceModel.DtmDataset, InstanceDatasetState, modifiedInDtmBytes, openTransaction);
      }
      #endregion
   }
}
