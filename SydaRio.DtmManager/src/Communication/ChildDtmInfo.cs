/*
 * Holds one child DTM's system tag, channel id and device address, and writes and reads them as a
 * binary record. Save writes, in order, the 16 tag bytes, a flag with an optional channel id, the
 * address's type name, a BinaryFormatter graph of the address's known types, and the address as a
 * DataContractHelper string. Load must read those same fields in the same order from the same
 * stream. ChildList calls both once per entry and creates instances through the constructor that
 * takes only ISafeKnownTypes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Fdt.Dtm.Network;
using SydaRio.DtmManager.Security;
using SydaRio.DtmManager.Utils;

namespace SydaRio.DtmManager.Communication
{
   /// <summary>
   /// Information about a child dtm
   /// </summary>
   /// <typeparam name="TDeviceAddress">Contains device address information</typeparam>
   public class ChildDtmInfo<TDeviceAddress> where TDeviceAddress : ProtocolDeviceAddress
   {
      #region ---------- Constants ----------

      /// <summary>
      /// Length of a Guid's byte array: it sizes the placeholder tag and makes Load read exactly
      /// the bytes that Save wrote with ToByteArray.
      /// </summary>
      private const int ByteCountOfGuid = 16;

      #endregion

      #region ---------- Private fields ----------

      private readonly ISafeKnownTypes _safeKnownTypes;

      #endregion

      #region ---------- Constructor ----------

      /// <summary>
      /// Builds a placeholder whose three values Load overwrites; ChildList.Load creates each entry
      /// through this constructor by way of Activator.
      /// </summary>
      public ChildDtmInfo(ISafeKnownTypes safeKnownTypes) :
         this(new Guid(new byte[ByteCountOfGuid]), string.Empty, default(TDeviceAddress), safeKnownTypes)
      {
      }

      public ChildDtmInfo(Guid systemTag, string channelId, TDeviceAddress deviceAddress, ISafeKnownTypes safeKnownTypes)
      {
         SystemTag = systemTag;
         ChannelId = channelId;
         DeviceAddress = deviceAddress;

         _safeKnownTypes = safeKnownTypes;
      }

      #endregion

      #region ---------- Public properties ----------

      /// <summary>
      /// Gets device address
      /// </summary>
      public TDeviceAddress DeviceAddress { get; set; }

      /// <summary>
      /// Gets or sets channel id.
      /// </summary>
      public string ChannelId { get; private set; }

      /// <summary>
      /// Gets or sets system tag
      /// </summary>
      public Guid SystemTag { get; private set; }

      #endregion

      #region ---------- Public methods ----------

      public virtual void Load(BinaryReader reader)
      {
         var byteArray = reader.ReadBytes(ByteCountOfGuid);
         SystemTag = new Guid(byteArray);

         var hasChannelId = reader.ReadBoolean();
         // A false flag restores null, so a null channel id and an empty one come back as
         // different values.
         ChannelId = hasChannelId ? reader.ReadString() : null;

         // Cleared first, so every early return below leaves the address at its default rather
         // than keeping a value from an earlier Load.
         DeviceAddress = default(TDeviceAddress);

         var deviceAddressType = reader.ReadString();

         if (string.IsNullOrEmpty(deviceAddressType))
         {
            return;
         }

         var formatter = new BinaryFormatter
         {
            AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple,
            Binder = new KnownTypesFormatterBinder()
         };

         // The formatter reads straight from the underlying stream, so that stream must be
         // positioned exactly where Save wrote the known-types graph; a graph that isn't a
         // sequence of types leaves the address at its default.
         if (!(formatter.Deserialize(reader.BaseStream) is IEnumerable<Type> knownTypes))
         {
            return;
         }

         var deviceAddressRuntimeType = Type.GetType(deviceAddressType);
         var serializedDeviceAddress = reader.ReadString();

         // A name that Type.GetType can't resolve gives null and does not stop here; only a
         // resolved type that is not assignable to TDeviceAddress leaves the address at its
         // default.
         if (deviceAddressRuntimeType != null && !typeof(TDeviceAddress).IsAssignableFrom(deviceAddressRuntimeType))
         {
            return;
         }

         DeviceAddress = DataContractHelper.Deserialize<TDeviceAddress>(deviceAddressRuntimeType, _safeKnownTypes, knownTypes, serializedDeviceAddress);
      }

      public virtual void Save(BinaryWriter writer)
      {
         writer.Write(SystemTag.ToByteArray());

         if (ChannelId == null)
         {
            writer.Write(false);
         }
         else
         {
            writer.Write(true);
            writer.Write(ChannelId);
         }

         // An empty type name marks a missing address, and Load's IsNullOrEmpty check treats it as
         // the end of the record.
         if (DeviceAddress == null)
         {
            writer.Write(string.Empty);
            return;
         }

         //Device address type
         writer.Write(FdtDatatypeHelper.GetFdtAssemblyQualifiedName(DeviceAddress.GetType()));

         var knownTypes = KnownTypesAnalyzer.GetKnownTypes(DeviceAddress);

         if (knownTypes == null)
         {
            return;
         }

         var formatter = new BinaryFormatter
         {
            AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple
         };

         formatter.Serialize(writer.BaseStream, knownTypes);

         writer.Write(DataContractHelper.Serialize(DeviceAddress, knownTypes));
      }

      /// <summary>
      /// SystemTag's setter is private, so outside construction and Load this is the only way to
      /// change the tag; ChildList.Map uses it.
      /// </summary>
      public void ChangeSystemTag(Guid dtmSystemTag)
      {
         SystemTag = dtmSystemTag;
      }

      #endregion
   }
}
