/*
 * Stores objects in the dataset's instance data under string keys, as a byte stream holding a
 * binary-formatted list of known types followed by the object's data contract XML. Saving builds
 * that stream, rewrites embedded Fdt.Datatypes version numbers to the FDT 2.0 number, and then
 * writes or adds the subset, optionally inside a transaction opened by DatasetTransactionScope.
 * Loading reads the subset, restores the type list through a restricted binder, checks it against
 * the safe known types, and only then reads the object. A missing key or a null object yields null
 * at each step, so loaders skip absent entries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Dtm.CommonComponent.Infrastructure;
using Fdt.Frame.Storage;
using SydaRio.DtmManager.FdtIntegration;
using SydaRio.DtmManager.Utils;

namespace SydaRio.DtmManager
{
    internal static class PersistHelper
    {
        /// <summary>
        /// Collects one stored object for each FDT communication-channel bus category of the active
        /// device type, keyed by protocol id. Categories with no stored data are left out, and a
        /// repeated ProtocolId would make Add throw.
        /// </summary>
        internal static IDictionary<Guid, T> LoadPersistentObjects<T>(
            DeviceModelBase deviceModel, string format) where T : class
        {
            IDtmRuntimeInformation runtimeInformation = deviceModel.DtmComponent.RuntimeInformation;
            IEnumerable<Fdt.BusCategory> busCategories =
                runtimeInformation.GetDeviceType(runtimeInformation.ActiveDeviceType).BusCategories;

            var busObjects = new Dictionary<Guid, T>();
            foreach (var busCategory in busCategories)
            {
                if (busCategory.CommunicationType == Fdt.BusCategory.CategoryType.FdtComChannel)
                {
                    // The key is the format string with the protocol GUID in "D" form (hyphenated,
                    // no braces) as its only argument. It is formatted invariantly, so the key is
                    // the same under any culture.
                    string busObjectKey = string.Format(
                        CultureInfo.InvariantCulture,
                        format,
                        busCategory.ProtocolId.ToString("D"));

                    T busObject = LoadPersistentObject<T>(deviceModel.DtmDataset, busObjectKey, deviceModel.SafeKnownTypes);

                    if (busObject != null)
                    {
                        busObjects.Add(busCategory.ProtocolId, busObject);
                    }
                }
            }

            return busObjects;
        }

        internal static void SavePersistentObject<T>(
            IDataset dataset, string key, T targetObject, OpenTransaction openTransaction)
            where T : class
        {
            // serialize IFdtExtensionData
            byte[] buffer = ConvertObjectToBytes(targetObject);

            SavePersistentData(dataset, key, buffer, openTransaction);
        }

        internal static T LoadPersistentObject<T>(IDataset dataset, string key, Security.ISafeKnownTypes safeKnownTypes)
            where T : class
        {
            // LoadPersistentData yields null for an absent key, and GetObjectFromBytes passes null
            // through, so a missing entry returns null rather than throwing.
            return GetObjectFromBytes<T>(LoadPersistentData(dataset, key), safeKnownTypes);
        }

        internal static byte[] LoadPersistentData(IDataset dataset, string key)
        {
            byte[] buffer = null;

            IDataSubset subset;
            if (dataset.InstanceData.TryGetValue(key, out subset))
            {
                buffer = subset.ReadData();
            }

            return buffer;
        }

        /// <summary>
        /// Runs persistAction inside a dataset transaction. Nothing runs if the lock is not
        /// granted, and the commit happens only after the action returns normally. The finally
        /// block closes the transaction with false whenever the lock result still reports a held
        /// lock, including when the action throws.
        /// </summary>
        internal static void DatasetTransactionScope(IDataset dataset, Action persistAction)
        {
            LockResult lockResult = null;

            try
            {
                lockResult = dataset.StartTransaction();

                if (!lockResult.IsLocked)
                {
                    return;
                }

                if (persistAction != null)
                {
                    persistAction.Invoke();
                    
                    dataset.CommitTransaction();
                }
            }
            finally
            {
                if ((lockResult != null) && lockResult.IsLocked)
                {
                    dataset.CloseTransaction(false);
                }
            }
        }

        internal static void SavePersistentData(
            IDataset dataset, string key, byte[] data, OpenTransaction openTransaction)
        {
            // The buffer is patched in place before the write, so any embedded Fdt.Datatypes name
            // is stored with the FDT 2.0 assembly version.
            FdtDatatypeHelper.FixFdtAssemblyNameToFdt20(data);

            // Overwrites the existing subset for the key, or otherwise adds a new one.
            Action persistAction = () =>
            {
                IDataSubsetDictionary dataSubsetDictionary = dataset.InstanceData;
                IDataSubset subset;
                if (dataSubsetDictionary.TryGetValue(key, out subset))
                {
                    subset.WriteData(data);
                }
                else
                {
                    dataSubsetDictionary.Add(key, data);
                }
            };

            // With any value other than Yes, the caller must already hold an open transaction.
            if (openTransaction == OpenTransaction.Yes)
            {
                DatasetTransactionScope(dataset, persistAction);
            }
            else
            {
                persistAction.Invoke();
            }
        }

        private static byte[] ConvertObjectToBytes<T>(T targetObject) where T : class
        {
            if (targetObject == null)
            {
                return null;
            }

            byte[] buffer;
            using (var memoryStream = new MemoryStream())
            {
                IEnumerable<Type> knownTypes = KnownTypesAnalyzer.GetKnownTypes(targetObject);

                // serialize IFdtExtensionData
                var serializer = new DataContractSerializer(targetObject.GetType(), knownTypes);

                // remeber types
                BinaryFormatter binaryFormatter = new BinaryFormatter { AssemblyFormat = FormatterAssemblyStyle.Simple };
                // The type list is written first and the XML second. GetObjectFromBytes reads both
                // from one stream in this order, so the two methods must change together.
                binaryFormatter.Serialize(memoryStream, knownTypes);

                serializer.WriteObject(memoryStream, targetObject);
                buffer = memoryStream.ToArray();
            }
            return buffer;
        }

        private static T GetObjectFromBytes<T>(byte[] data, Security.ISafeKnownTypes safeKnownTypes) where T : class
        {
            if (data == null)
            {
                return null;
            }

            T result;
            using (var memoryStream = new MemoryStream(data))
            {
                // remeber types
                BinaryFormatter binaryFormatter = new BinaryFormatter
                {
                    AssemblyFormat = FormatterAssemblyStyle.Simple,
                    Binder = new KnownTypesFormatterBinder()
                };

                // The binder admits only System.Type and its serialization holder, so this first
                // section can only come back as a list of types.
                object obj = binaryFormatter.Deserialize(memoryStream);
                var knownTypes = obj as IEnumerable<Type>;

                if (knownTypes == null)
                {
                    throw new Fdt.FdtOperationFailedException(
                        string.Format(
                            "Object returned by formatter.Deserialize(memoryStream) does not implement interface '{0}'",
                            typeof(IEnumerable<Type>).AssemblyQualifiedName));
                }

                // Every stored type must pass the safe-known-types check before the data contract
                // serializer is built with them; a single unknown type throws
                // InvalidOperationException.
                DataContractHelper.CheckKnowTypes(safeKnownTypes, knownTypes);

                // deserialize IFdtExtensionData
                var deserializer = new DataContractSerializer(typeof(T), knownTypes);
                result = (T)deserializer.ReadObject(memoryStream);
            }
            return result;
        }
    }
}
