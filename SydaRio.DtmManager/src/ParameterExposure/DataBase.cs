/*
 * Exposes device parameters through the Fdt data-access contract (`IData`) and converts between
 * `IParameter` properties and Fdt data types in both directions. Each public Begin method wraps an
 * abstract hook in a `ManualDtmOperation` and starts it under `DataAccessGroupName` with the
 * execution type fixed at construction. Every hook first waits for the dataset to finish
 * initializing. The returned operation doubles as the `IAsyncResult` that the End and Cancel
 * methods cast back. The constructor subscribes to commits made by another instance, which can
 * trigger `LoadDataState`, and `Release` undoes that subscription.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Fdt;
using Fdt.Datatypes;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Dtm.DataAccess;
using Fdt.Frame.AuditTrail;
using Fdt.Frame.Storage;

using SydaRio.DtmManager.FdtIntegration;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter;
using SydaRio.DtmManager.Parameter.Types;
using SydaRio.DtmManager.UserManagement;
using SydaRio.DtmManager.Utils;

namespace SydaRio.DtmManager.ParameterExposure
{
   /// <summary>
   /// Derived classes supply the group name, the read, write and info hooks, the parameter model
   /// and the data-state persistence, while this class supplies the async plumbing and type
   /// mapping.
   /// </summary>
   public abstract class DataBase : IData
   {
      #region Members

      /// <summary>
      /// Property identifiers passed to `IParameter` lookups; every helper below reads through
      /// these constants, so changing one changes what all of them read.
      /// </summary>
      const ushort PropertyDescription = 2;
      const ushort PropertyLabel = 3;
      const ushort PropertyValueUnknown = 6;
      const ushort PropertyIsEditable = 8;
      const ushort PropertyIsReadable = 10;
      const ushort PropertyIsWritable = 11;
      const ushort PropertyValue = 17;
      const ushort PropertyEnumerationValues = 20;
      const ushort PropertyDisplayFormat = 23;

      /// <summary>
      /// Owns the commit-event subscription made in the constructor, so it must stay the same
      /// instance until `Release` unregisters from it.
      /// </summary>
      readonly DeviceModelBase _deviceModel;
      /// <summary>
      /// Passed unchanged to every `DtmOperation.Start` call, so all three operation kinds run with
      /// the same execution type.
      /// </summary>
      readonly DtmOperationExecutionType _operationExecutionType;

      #endregion Members

      #region Properties

      /// <summary>
      /// Every Begin method starts its operation in this group, so all data operations of one
      /// derived class share it.
      /// </summary>
      protected abstract string DataAccessGroupName { get; }

      #endregion Properties

      #region Methods

      /// <summary>
      /// Hooks run inside the started operation after `WaitForInitializingDataset` returns; they
      /// are expected to finish the operation they receive.
      /// </summary>
      protected abstract void GetDataInfo(ManualDtmOperation<DataInfo> operation, DtmOperationCancellationToken cancellationToken, ProgressCallback progressCallback);
      protected abstract void Read(ManualDtmOperation<FdtList<ResponseInfo>> operation, DtmOperationCancellationToken cancellationToken, FdtList<ReadRequest> readRequests, ProgressCallback<FdtList<ResponseInfo>> progressCallback);
      protected abstract void Write(ManualDtmOperation<FdtList<ResponseInfo>> operation, DtmOperationCancellationToken cancellationToken, FdtList<WriteRequest> writeRequests, ProgressCallback<FdtList<ResponseInfo>> progressCallback);
      protected abstract ParameterModelCore GetParameterModel();
      protected abstract bool IsDataStateSubset(string dataSubsetKey);
      protected abstract void LoadDataState();
      protected abstract void SaveDataState(OpenTransaction openTransaction);

      #endregion Methods

      #region Constructor

      /// <summary>
      /// `deviceModel` is checked before anything else, so a null argument fails before the event
      /// registration can run.
      /// </summary>
      protected DataBase(DeviceModelBase deviceModel, DtmOperationExecutionType operationExecutionType)
      {
         if (deviceModel == null)
            throw new ArgumentNullException("deviceModel");

         _deviceModel = deviceModel;
         _operationExecutionType = operationExecutionType;
         // This registration keeps the handler attached until `Release` is called, so each
         // instance needs one matching `Release`.
         _deviceModel.RegisterTransactionCommittedByAnotherInstanceEvent(OnTransactionCommittedByAnotherInstance);
      }

      #endregion Constructor

      #region Properties

      protected IParameterAccessPermission ParameterAccessPermission
      {
         // Read on each access rather than cached, so it always follows the device model's current
         // permission manager.
         get { return DeviceModel.UserPermissionManager; }
      }

      #endregion Properties

      #region IData Members

      /// <summary>
      /// Removes the handler added in the constructor; after this, commits by other instances no
      /// longer cause `LoadDataState`.
      /// </summary>
      public void Release()
      {
         _deviceModel.UnRegisterTransactionCommittedByAnotherInstanceEvent(OnTransactionCommittedByAnotherInstance);
      }

      public event DataInfoChangedEventHandler DataInfoChanged;

      /// <summary>
      /// The lambda does not run here; it runs when `DtmOperation` executes the operation. The
      /// operation object itself is returned so `EndGetDataInfo` and `CancelGetDataInfo` can
      /// recover it.
      /// </summary>
      public IAsyncResult BeginGetDataInfo(ProgressCallback progress, AsyncCallback callback, Object asyncState)
      {
         ManualDtmOperation<DataInfo> operation =
             new ManualDtmOperation<DataInfo>("GetDataInfo",
                             (DataInfoOperation, cancellationToken) =>
                             {
                                // Blocks inside the operation, not in the caller, until the
                                // dataset is initialized, so the hook never sees a partly loaded
                                // dataset.
                                DeviceModel.WaitForInitializingDataset();
                                GetDataInfo(DataInfoOperation, cancellationToken, progress);
                             },
                             callback,
                             asyncState);
         DeviceModel.DtmComponent.DtmOperation.Start(DataAccessGroupName, operation, _operationExecutionType);
         return operation;
      }

      public DataInfo EndGetDataInfo(IAsyncResult asyncResult)
      {
         // Delegates waiting and result retrieval to `ManualDtmOperation.End` for the operation
         // returned by `BeginGetDataInfo`.
         return ManualDtmOperation<DataInfo>.End(asyncResult);
      }

      public void CancelGetDataInfo(IAsyncResult asyncResult)
      {
         // Only results created by `BeginGetDataInfo` pass this cast; any other `IAsyncResult`
         // yields `ArgumentException`.
         ManualDtmOperation<DataInfo> dataInfoOperation = asyncResult as ManualDtmOperation<DataInfo>;
         if (dataInfoOperation == null)
            throw new ArgumentException("Could not interpret the async result.", "asyncResult");

         dataInfoOperation.Cancel();
      }

      /// <summary>
      /// Same pattern as `BeginGetDataInfo`; `readRequests` and `progress` are captured by the
      /// lambda and passed to `Read` when the operation executes.
      /// </summary>
      public IAsyncResult BeginRead(FdtList<ReadRequest> readRequests, ProgressCallback<FdtList<ResponseInfo>> progress, AsyncCallback callback, Object asyncState)
      {
         ManualDtmOperation<FdtList<ResponseInfo>> operation =
             new ManualDtmOperation<FdtList<ResponseInfo>>("Read",
                             (readOperation, cancellationToken) =>
                             {
                                DeviceModel.WaitForInitializingDataset();
                                Read(readOperation, cancellationToken, readRequests, progress);
                             },
                             callback,
                             asyncState);
         DeviceModel.DtmComponent.DtmOperation.Start(DataAccessGroupName, operation, _operationExecutionType);
         return operation;
      }

      public void CancelRead(IAsyncResult asyncResult)
      {
         // Read and write operations share the same generic type, so this cast accepts a result
         // from either `BeginRead` or `BeginWrite`.
         ManualDtmOperation<FdtList<ResponseInfo>> readOperation = asyncResult as ManualDtmOperation<FdtList<ResponseInfo>>;
         if (readOperation == null)
            throw new ArgumentException("Could not interpret the async result.", "asyncResult");

         readOperation.Cancel();
      }

      public FdtList<ResponseInfo> EndRead(IAsyncResult asyncResult)
      {
         return ManualDtmOperation<FdtList<ResponseInfo>>.End(asyncResult);
      }

      /// <summary>
      /// Captures `writeRequests` and `progress` for the deferred `Write` hook; the operation
      /// shares the group with reads, so both go through the same `Start` call.
      /// </summary>
      public IAsyncResult BeginWrite(FdtList<WriteRequest> writeRequests, ProgressCallback<FdtList<ResponseInfo>> progress, AsyncCallback callback, Object asyncState)
      {
         ManualDtmOperation<FdtList<ResponseInfo>> writeOperation =
             new ManualDtmOperation<FdtList<ResponseInfo>>("Write",
                             (operation, cancellationToken) =>
                             {
                                DeviceModel.WaitForInitializingDataset();
                                Write(operation, cancellationToken, writeRequests, progress);
                             },
                             callback,
                             asyncState);
         DeviceModel.DtmComponent.DtmOperation.Start(DataAccessGroupName, writeOperation, _operationExecutionType);
         return writeOperation;
      }

      public FdtList<ResponseInfo> EndWrite(IAsyncResult asyncResult)
      {
         return ManualDtmOperation<FdtList<ResponseInfo>>.End(asyncResult);
      }

      public void CancelWrite(IAsyncResult asyncResult)
      {
         // Accepts any `ManualDtmOperation` of `FdtList<ResponseInfo>`, which includes operations
         // started by `BeginRead`.
         ManualDtmOperation<FdtList<ResponseInfo>> writeOperation = asyncResult as ManualDtmOperation<FdtList<ResponseInfo>>;
         if (writeOperation == null)
            throw new ArgumentException("Could not interpret the async result.", "asyncResult");

         writeOperation.Cancel();
      }

      #endregion IData Members

      #region Private methods

      /// <summary>
      /// Raises `DataInfoChanged` with the DTM system tag as the first argument; it does nothing
      /// when no handler is attached.
      /// </summary>
      protected void InvokeDataInfoChanged(FdtList<IdReference> changedAccessbileData)
      {
         // Copying the event to a local keeps the null check and the call on the same delegate,
         // even if a handler is removed in between.
         var DataInfoChanged = this.DataInfoChanged;

         if (DataInfoChanged != null)
         {
            DataInfoChanged(DeviceModel.DtmComponent.RuntimeInformation.DtmSystemTag, changedAccessbileData);
         }
      }

      protected DeviceModelBase DeviceModel
      {
         get { return _deviceModel; }
      }

      /// <summary>
      /// Builds a string-typed enumeration description whose entries use each
      /// `EnumerationEntry.Value` as the index and its translated caption as text. A parameter
      /// without enumeration values yields an empty entry list rather than null. For example,
      /// entries {0,"Off"} and {1,"On"} become `EnumEntry(0u, …)` and `EnumEntry(1u, …)` in source
      /// order.
      /// </summary>
      protected EnumInfo CreateEnumInfo(IParameter enumerationParameter)
      {
         EnumInfo enumInfo = new EnumInfo()
         {
            Datatype = Datatype.String,
            Type = EnumType.Undefined,
            EnumEntries = new FdtList<EnumEntry>()
         };

         IEnumerable<EnumerationEntry> enumerationValues = enumerationParameter.TryGetValue<IEnumerable<EnumerationEntry>>(PropertyEnumerationValues, null);

         if (enumerationValues != null)
         {
            foreach (EnumerationEntry entry in enumerationValues)
            {
               EnumEntry enumEntry = new EnumEntry((uint)entry.Value, DeviceModel.TranslateToken(entry.Caption));
               enumInfo.EnumEntries.Add(enumEntry);
            }
         }

         return enumInfo;
      }

      /// <summary>
      /// Maps the CLR type of the Value property to an Fdt `Datatype`. The enumeration check comes
      /// first, so an int-valued parameter with enumeration values reports `Enumerator`, not `Int`.
      /// `short` widens to `Int` and `ushort` to `UInt`, matching `GetDataValue` and
      /// `IsMatchedDataType`. A parameter without a Value property, or with an unlisted type,
      /// returns a default `DatatypeInfo`.
      /// </summary>
      protected virtual DatatypeInfo GetDatatypeInfo(IParameter parameter)
      {
         DatatypeInfo datatypeInfo = new DatatypeInfo();

         if (parameter.HasProperty(PropertyValue))
         {
            Type valueType = parameter.GetPropertyType(PropertyValue);

            if (parameter.HasProperty(PropertyEnumerationValues))
            {
               datatypeInfo.Datatype = Datatype.Enumerator;
               datatypeInfo.Enumerator = CreateEnumInfo(parameter);
            }
            else if (valueType == typeof(bool))
               datatypeInfo.Datatype = Datatype.Boolean;
            else if (valueType == typeof(int))
               datatypeInfo.Datatype = Datatype.Int;
            else if (valueType == typeof(double))
               datatypeInfo.Datatype = Datatype.Double;
            else if (valueType == typeof(string))
               datatypeInfo.Datatype = Datatype.String;
            else if (valueType == typeof(float))
               datatypeInfo.Datatype = Datatype.Float;
            else if (valueType == typeof(byte))
               datatypeInfo.Datatype = Datatype.Byte;
            else if (valueType == typeof(long))
               datatypeInfo.Datatype = Datatype.Long;
            else if (valueType == typeof(uint))
               datatypeInfo.Datatype = Datatype.UInt;
            else if (valueType == typeof(ulong))
               datatypeInfo.Datatype = Datatype.ULong;
            else if (valueType == typeof(short))
               datatypeInfo.Datatype = Datatype.Int;
            else if (valueType == typeof(ushort))
               datatypeInfo.Datatype = Datatype.UInt;
            else if (valueType == typeof(DateTime))
               datatypeInfo.Datatype = Datatype.DateTime;
            else if (valueType == typeof(TimeSpan))
               datatypeInfo.Datatype = Datatype.TimeSpan;
            else if (valueType == typeof(byte[]))
               datatypeInfo.Datatype = Datatype.BinaryByteArray;
            else if (valueType == typeof(BitArray))
               datatypeInfo.Datatype = Datatype.BinaryBitArray;
         }

         return datatypeInfo;
      }

      /// <summary>
      /// Assembles an Fdt `Data` description. A missing label or description becomes an empty
      /// token, and a missing readable flag counts as readable. `IsChangeEnabled` reflects only the
      /// permission manager, not the editable flag that `IsParameterChangeable` also checks.
      /// </summary>
      protected virtual Data CreateData(IParameter parameter)
      {
         string name = DeviceModel.TranslateToken(parameter.TryGetValue<ResourceToken>(PropertyLabel, new ResourceToken(string.Empty)));
         string descriptor = DeviceModel.TranslateToken(parameter.TryGetValue<ResourceToken>(PropertyDescription, new ResourceToken(string.Empty)));
         bool isWritable = IsWritable(parameter);
         bool isReadable = parameter.TryGetValue<bool>(PropertyIsReadable, true);

         string displayFormat = string.Empty;
         if (parameter.HasProperty(PropertyDisplayFormat))
            displayFormat = parameter.GetProperty<string>(PropertyDisplayFormat);

         DatatypeInfo datatypeInfo = GetDatatypeInfo(parameter);

         // The parameter id is passed for both the first and second arguments, so the two
         // identifiers of the resulting `Data` are always equal.
         Data data = new Data(parameter.Id, parameter.Id, name, isReadable, isWritable, datatypeInfo);
         data.Descriptor = descriptor;
         data.DisplayFormat = displayFormat;
         data.IsChangeEnabled = ParameterAccessPermission.IsChangeable(parameter);
         return data;
      }

      /// <summary>
      /// Virtual so derived classes can override writability; the default treats a missing writable
      /// flag as writable.
      /// </summary>
      protected virtual bool IsWritable(IParameter parameter)
      {
         return parameter.TryGetValue<bool>(PropertyIsWritable, true);
      }

      /// <summary>
      /// Mirrors `GetDatatypeInfo` case by case and wraps the current value. It returns null when
      /// there is no Value property or its type is unlisted, so callers must handle a null
      /// `DataValue`. For example, a `ushort` value 42 becomes `UIntValue(42)`.
      /// </summary>
      protected virtual DataValue GetDataValue(IParameter parameter)
      {
         DataValue dataValue = null;

         if (parameter.HasProperty(PropertyValue))
         {
            Type valueType = parameter.GetPropertyType(PropertyValue);

            if (parameter.HasProperty(PropertyEnumerationValues))
               dataValue = new EnumValue(GetEnumEntryValue(parameter));
            else if (valueType == typeof(bool))
               dataValue = new BooleanValue(parameter.GetProperty<bool>(PropertyValue));
            else if (valueType == typeof(int))
               dataValue = new IntValue(parameter.GetProperty<int>(PropertyValue));
            else if (valueType == typeof(double))
               dataValue = new DoubleValue(parameter.GetProperty<double>(PropertyValue));
            else if (valueType == typeof(string))
               dataValue = new StringValue(parameter.GetProperty<string>(PropertyValue));
            else if (valueType == typeof(float))
               dataValue = new FloatValue(parameter.GetProperty<float>(PropertyValue));
            else if (valueType == typeof(byte))
               dataValue = new ByteValue(parameter.GetProperty<byte>(PropertyValue));
            else if (valueType == typeof(long))
               dataValue = new LongValue(parameter.GetProperty<long>(PropertyValue));
            else if (valueType == typeof(uint))
               dataValue = new UIntValue(parameter.GetProperty<uint>(PropertyValue));
            else if (valueType == typeof(ulong))
               dataValue = new ULongValue(parameter.GetProperty<ulong>(PropertyValue));
            else if (valueType == typeof(short))
               dataValue = new IntValue(parameter.GetProperty<short>(PropertyValue));
            else if (valueType == typeof(ushort))
               dataValue = new UIntValue(parameter.GetProperty<ushort>(PropertyValue));
            else if (valueType == typeof(DateTime))
               dataValue = new DateTimeValue(parameter.GetProperty<DateTime>(PropertyValue));
            else if (valueType == typeof(TimeSpan))
               dataValue = new TimeSpanValue(parameter.GetProperty<TimeSpan>(PropertyValue));
            else if (valueType == typeof(byte[]))
               dataValue = new BinaryByteArrayValue(parameter.GetProperty<byte[]>(PropertyValue));
            else if (valueType == typeof(BitArray))
               dataValue = new BinaryBitArrayValue(parameter.GetProperty<BitArray>(PropertyValue));
         }

         return dataValue;
      }

      /// <summary>
      /// Returns null when no enumeration entry is selected, so `GetDataValue` can produce an
      /// `EnumValue` wrapping null. A null caption becomes an empty string instead of being
      /// translated.
      /// </summary>
      protected EnumEntry GetEnumEntryValue(IParameter parameter)
      {
         if (parameter == null)
            throw new ArgumentNullException("parameter");

         EnumerationEntry selectedEntry = parameter.GetSelectedEnumerationEntry();
         if (selectedEntry == null)
            return null;

         // The entry's int value becomes the uint index; the same int is what `ConvertValue`
         // stores back, so reads and writes round-trip through this index.
         int index = selectedEntry.Value;
         string caption = selectedEntry.Caption != null ? DeviceModel.ResourceProvider.TranslateToken(selectedEntry.Caption) : string.Empty;
         return new EnumEntry((uint)index, caption);
      }

      /// <summary>
      /// Both conditions must hold: permission from the manager, and an editable flag that is
      /// present and true. A missing flag means not changeable, unlike `IsWritable`, whose missing
      /// flag means writable.
      /// </summary>
      protected bool IsParameterChangeable(IParameter parameter)
      {
         if (!ParameterAccessPermission.IsChangeable(parameter))
            return false;

         return parameter.HasProperty(PropertyIsEditable) && parameter.GetProperty<bool>(PropertyIsEditable);
      }

      /// <summary>
      /// Checks that an incoming value's wrapper type matches what `GetDataValue` would produce for
      /// this parameter. For example, a `short` parameter accepts only `IntValue`. Enumeration is
      /// detected with `IsEnumerationParameter`, and any type not listed returns false.
      /// </summary>
      protected bool IsMatchedDataType(IParameter parameter, DataValue dataValue)
      {
         if (parameter.IsEnumerationParameter())
            return dataValue is EnumValue;

         Type valueType = parameter.GetPropertyType(PropertyValue);

         if (valueType == typeof(bool))
            return dataValue is BooleanValue;
         if (valueType == typeof(int))
            return dataValue is IntValue;
         if (valueType == typeof(double))
            return dataValue is DoubleValue;
         if (valueType == typeof(string))
            return dataValue is StringValue;
         if (valueType == typeof(float))
            return dataValue is FloatValue;
         if (valueType == typeof(byte))
            return dataValue is ByteValue;
         if (valueType == typeof(long))
            return dataValue is LongValue;
         if (valueType == typeof(uint))
            return dataValue is UIntValue;
         if (valueType == typeof(ulong))
            return dataValue is ULongValue;
         if (valueType == typeof(short))
            return dataValue is IntValue;
         if (valueType == typeof(ushort))
            return dataValue is UIntValue;
         if (valueType == typeof(DateTime))
            return dataValue is DateTimeValue;
         if (valueType == typeof(TimeSpan))
            return dataValue is TimeSpanValue;
         if (valueType == typeof(byte[]))
            return dataValue is BinaryByteArrayValue;

         return valueType == typeof(BitArray) && dataValue is BinaryBitArrayValue;
      }

      /// <summary>
      /// For enumerations, the stored value is compared with the entry index as an int; for
      /// example, a stored 2 equals an `EnumEntry` with index 2. `object.Equals` on boxed values
      /// compares type as well as value, so the incoming value must carry the same CLR type as the
      /// stored one.
      /// </summary>
      protected bool IsValueEqual(IParameter parameter, DataValue dataValue)
      {
         bool isEqual;
         EnumEntry enumEntry = dataValue.Value as EnumEntry;

         if (enumEntry != null)
            isEqual = parameter.GetProperty<object>(PropertyValue).Equals((int)enumEntry.Index);
         else
            isEqual = parameter.GetProperty<object>(PropertyValue).Equals(dataValue.Value);

         return isEqual;
      }

      /// <summary>
      /// Writes through `ConvertValue`, so the stored value keeps the runtime type of the current
      /// value rather than the wrapper's type.
      /// </summary>
      protected void SetDataValue(IParameter parameter, DataValue dataValue)
      {
         object value = ConvertValue(parameter, dataValue);
         parameter.SetProperty<object>(PropertyValue, value);
      }

      /// <summary>
      /// An enumeration value is stored as its int index. Any other value is converted with
      /// `Convert.ChangeType` to the current value's runtime type; for example, `IntValue(7)`
      /// written to a `ushort` parameter stores `(ushort)7`. This needs a non-null current value,
      /// and a value out of range for the target type makes `ChangeType` throw `OverflowException`.
      /// </summary>
      private object ConvertValue(IParameter parameter, DataValue dataValue)
      {
         EnumEntry enumEntry = dataValue.Value as EnumEntry;
         if (enumEntry != null)
            return (int)enumEntry.Index;

         object currentValue = parameter.GetProperty<object>(PropertyValue);
         return Convert.ChangeType(dataValue.Value, currentValue.GetType());
      }

      /// <summary>
      /// Shorthand token builders for derived classes: `C` wraps a single string, while the
      /// one-argument `T` passes an empty module to the two-argument constructor.
      /// </summary>
      protected ResourceToken C(string constant)
      {
         return new ResourceToken(constant);
      }

      protected ResourceToken T(string token)
      {
         return new ResourceToken("", token);
      }

      protected ResourceToken T(string module, string token)
      {
         return new ResourceToken(module, token);
      }

      /// <summary>
      /// Builds descriptions in input order for the given ids. Ids that the parameter model does
      /// not resolve are skipped, so the result can be shorter than the input.
      /// </summary>
      protected FdtList<ParameterDescription> CreateParameterDescriptions(IEnumerable<IdReference> changedAccessbileData)
      {
         FdtList<ParameterDescription> parameterDescriptions = new FdtList<ParameterDescription>();
         ParameterModelCore parameterModel = GetParameterModel();

         foreach (IdReference idReference in changedAccessbileData)
         {
            IParameter parameter = parameterModel.ParameterAccess.GetParameter(idReference.Id);
            if (parameter != null)
            {
               ParameterDescription parameterDescription = CreateParameterDescription(parameter);
               parameterDescriptions.Add(parameterDescription);
            }
         }

         return parameterDescriptions;
      }

      /// <summary>
      /// Uses "?" as the value text when the value-unknown flag is set; otherwise it uses the
      /// `ToString` of the stored value. A missing label or description translates from an empty
      /// token.
      /// </summary>
      private ParameterDescription CreateParameterDescription(IParameter parameter)
      {
         string id = parameter.Id;
         string value = parameter.TryGetValue<bool>(PropertyValueUnknown, false) ? "?" : parameter.GetProperty<object>(PropertyValue).ToString();
         string name = DeviceModel.ResourceProvider.TranslateToken(parameter.TryGetValue<ResourceToken>(PropertyLabel, new ResourceToken(string.Empty)));
         string descriptor = DeviceModel.ResourceProvider.TranslateToken(parameter.TryGetValue<ResourceToken>(PropertyDescription, new ResourceToken(string.Empty)));

         return new ParameterDescription(id, value, name) { Descriptor = descriptor };
      }

      /// <summary>
      /// Another instance committed changes. State is reloaded only if some subset is in the
      /// private dictionary, was added or modified, and is claimed by `IsDataStateSubset`. Deleted
      /// subsets and other dictionaries are ignored.
      /// </summary>
      private void OnTransactionCommittedByAnotherInstance(FdtList<DataSubsetInfo> subsetsChanged)
      {
         bool reloadRequired = false;

         foreach (DataSubsetInfo subsetInfo in subsetsChanged)
         {
            if (subsetInfo.Dictionary == SubsetDictionary.Private &&
                (subsetInfo.ModificationAction == DataSubsetModificationAction.Added || subsetInfo.ModificationAction == DataSubsetModificationAction.Modified) &&
                IsDataStateSubset(subsetInfo.Key))
            {
               reloadRequired = true;
            }
         }

         // The flag collects matches first, so `LoadDataState` runs at most once per event even
         // when several subsets qualify.
         if (reloadRequired)
            LoadDataState();
      }

      #endregion Private methods
   }
}
