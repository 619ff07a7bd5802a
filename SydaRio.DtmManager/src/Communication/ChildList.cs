/*
 * Keeps a dataset's child DTM entries in memory and persists them as one blob under the key
 * "ChildList" through PersistHelper. The blob is an Int32 count followed by each entry's own Save
 * output, and Load clears the list and reads the blob back the same way. The constructor
 * subscribes to the dataset's TransactionCommitted event, and Release or Dispose unsubscribes.
 * While subscribed, any commit that adds or modifies a device subset whose key contains
 * "ChildList" reloads the list, which replaces entries that have not been saved yet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fdt;
using Fdt.Dtm.Network;
using Fdt.Frame;
using Fdt.Frame.Storage;
using SydaRio.DtmManager.FdtIntegration;
using SydaRio.DtmManager.Security;
using SydaRio.DtmManager.Utils;

namespace SydaRio.DtmManager.Communication
{
   public class ChildList<TDeviceAddress, TChildDtmInfo> : IDisposable where TDeviceAddress : ProtocolDeviceAddress
      where TChildDtmInfo : ChildDtmInfo<TDeviceAddress>
   {
      #region ---------- Constants ----------

      private const string ChildDtmInfoList = "ChildList";

      #endregion

      #region ---------- Private fields ----------

      private readonly IDataset _dataset;
      private readonly ISafeKnownTypes _safeKnownTypes;
      private readonly List<TChildDtmInfo> _childDtms;

      #endregion

      #region ---------- Constructor ----------

      public ChildList(IDataset dataset, ISafeKnownTypes safeKnownTypes)
      {
         if (dataset == null)
         {
            throw new ArgumentNullException(nameof(dataset));
         }

         _dataset = dataset;
         _safeKnownTypes = safeKnownTypes;
         _childDtms = new List<TChildDtmInfo>();

         // The dataset keeps a reference to this handler until Release removes it.
         _dataset.TransactionCommitted += OnTransactionCommitted;
      }

      #endregion

      #region ---------- Public methods ----------

      public void Release()
      {
         _dataset.TransactionCommitted -= OnTransactionCommitted;
      }

      public void Load()
      {
         // Cleared before reading, so a dataset with no stored data yields an empty list; an
         // exception while reading propagates after both streams are disposed and keeps only the
         // entries read before it.
         _childDtms.Clear();

         //Start load
         var data = PersistHelper.LoadPersistentData(_dataset, ChildDtmInfoList);

         if (data != null)
         {
            MemoryStream stream = null;
            BinaryReader dataStream = null;

            try
            {
               stream = new MemoryStream(data, false);
               dataStream = new BinaryReader(stream);

               var count = dataStream.ReadInt32();

               for (var i = 0; i < count; i++)
               {
                  // TChildDtmInfo needs a public constructor taking ISafeKnownTypes, as
                  // ChildDtmInfo has, or Activator throws.
                  var tInfo = (TChildDtmInfo) Activator.CreateInstance(typeof(TChildDtmInfo), _safeKnownTypes);
                  tInfo.Load(dataStream);
                  _childDtms.Add(tInfo);
               }
            }
            finally
            {
               if (dataStream != null) dataStream.Dispose();
               if (stream != null) stream.Dispose();
            }
         }
      }

      public void SaveWithTransaction()
      {
         Save(OpenTransaction.Yes);
      }

      public void SaveWithoutTransaction()
      {
         Save(OpenTransaction.No);
      }

      public void Add(TChildDtmInfo childDtmInfo)
      {
         if (childDtmInfo == null)
         {
            throw new ArgumentNullException(nameof(childDtmInfo));
         }

         // Add keeps system tags unique: a second entry with a tag already in the list throws
         // instead of being added.
         if (Any(item => item.SystemTag == childDtmInfo.SystemTag))
         {
            throw new FdtOperationFailedException("ChildDtmInfo with same system tag already exists.");
         }

         _childDtms.Add(childDtmInfo);
      }

      public TChildDtmInfo GetChildDtmInfo(Guid dtmSystemTag)
      {
         foreach (var childDtmInfo in _childDtms)
         {
            if (childDtmInfo.SystemTag == dtmSystemTag)
            {
               return childDtmInfo;
            }
         }

         return null;
      }

      public IEnumerable<TChildDtmInfo> GetChildDtmInfos()
      {
         // Returns the internal list itself, not a copy, so callers see later changes, and an Add
         // or Remove during their enumeration makes that enumeration throw.
         return _childDtms;
      }

      public void Remove(Guid dtmSystemTag)
      {
         var childDtmInfo = _childDtms.FirstOrDefault(it => it.SystemTag == dtmSystemTag);
         // Removes only the first entry with the tag; an unknown tag changes nothing.
         if (childDtmInfo != null) _childDtms.Remove(childDtmInfo);
      }

      public bool Any(Func<TChildDtmInfo, bool> func)
      {
         return _childDtms.Any(func);
      }

      /// <summary>
      /// Rewrites tags in the order the changes are listed and skips changes that match no entry.
      /// Example: changes A to B, then B to C, turn an entry tagged A into B on the first pass and
      /// into C on the second.
      /// </summary>
      public void Map(FdtList<ChangedTopologyNodes> newChildTopology)
      {
         if (newChildTopology == null)
         {
            throw new ArgumentNullException(nameof(newChildTopology));
         }

         foreach (var changedTopologyNode in newChildTopology)
         {
            var matchingChildDtm = _childDtms.FirstOrDefault(it =>
               it.SystemTag == changedTopologyNode.OldTopologyNode.DtmSystemTag);

            matchingChildDtm?.ChangeSystemTag(changedTopologyNode.NewTopologyNode.DtmSystemTag);
         }
      }

      #endregion

      #region ---------- Private methods ----------

      private void Save(OpenTransaction openTransaction)
      {
         //Save
         byte[] data;

         MemoryStream stream = null;
         BinaryWriter dataStream = null;
         try
         {
            stream = new MemoryStream();
            dataStream = new BinaryWriter(stream);

            dataStream.Write(_childDtms.Count);
            foreach (var childInfo in _childDtms)
            {
               childInfo.Save(dataStream);
            }

            // Flush ensures everything written is in the MemoryStream before ToArray copies it.
            dataStream.Flush();
            data = stream.ToArray();
         }
         finally
         {
            if (dataStream != null) dataStream.Dispose();
            if (stream != null) stream.Dispose();
         }

         // Reached only if every entry serialized without throwing; whether a transaction is
         // opened comes from SaveWithTransaction or SaveWithoutTransaction.
         PersistHelper.SavePersistentData(_dataset, ChildDtmInfoList, data, openTransaction);
      }

      private void OnTransactionCommitted(FdtList<DataSubsetInfo> subsetsChanged)
      {
         if (subsetsChanged == null)
         {
            return;
         }

         // Any matching subset sets this flag, so Load runs at most once per commit however many
         // subsets match; removed subsets never trigger a reload.
         var childListSubset = false;

         foreach (DataSubsetInfo subset in subsetsChanged)
         {
            //Device Subset
            if (subset.Dictionary != SubsetDictionary.DeviceSubsets)
            {
               continue;
            }

            //New or modified?
            if (((subset.ModificationAction == DataSubsetModificationAction.Added) ||
                 (subset.ModificationAction == DataSubsetModificationAction.Modified)) &&
                subset.Key.Contains(ChildDtmInfoList))
            {
               childListSubset = true;
            }
         }

         if (childListSubset)
         {
            Load();
         }
      }

      #endregion

      public void Dispose()
      {
         Release();
      }
   }
}
