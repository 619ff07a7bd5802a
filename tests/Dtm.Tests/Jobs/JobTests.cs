/*
 * Runs the DTM's functions end to end. FrameHost starts the DTM on a dataset, Program.GoOnline
 * connects it to a simulated device, and UiSession talks to the DTM's user interface the way its
 * pages would. Each test starts its own host, and the online tests go online first. The tests
 * cover defaults and saving, the function menu, offline and online parameters, HART command
 * pass-through, going online and offline, upload and download, instance and device data, reports,
 * the hardware scan, ports and network data, release, and a UI request no handler takes.
 */
using System;
using System.IO;
using System.Linq;
using Fdt;
using Fdt.Datatypes;
using Fdt.Dtm;
using Fdt.Dtm.DataAccess;
using Fdt.Dtm.Functions;
using Fdt.Dtm.Hart;
using Fdt.Dtm.IO;
using Fdt.Dtm.Network;
using Fdt.Dtm.Network.Hart;
using Fdt.Dtm.Communication.BusMapping;
using Fdt.Dtm.CommonComponent.Infrastructure.Runtime;
using Fdt.Frame.Storage;
using Frame;
using SydaRio.DtmManager.DtmUiMessages;
using SydaRio.DtmManager.ParameterExposure;
using Valnelia.MST885i.Dtm.Shared.UiMessages;
using Xunit;

namespace Dtm.Tests.Jobs
{
    /// <summary>The jobs of the DTM, each called the way the frame stand-in calls it.</summary>
    public class JobTests
    {
        /// <summary>
        /// Starts a host on the given dataset, or on a new empty one. A new instance uses
        /// DatasetState.Create; a reloaded project is passed in as Active.
        /// </summary>
        private static FrameHost Start(Dataset dataset = null, DatasetState state = DatasetState.Create)
        {
            var host = new FrameHost(dataset ?? new Dataset());
            host.Start(state);
            return host;
        }

        /// <summary>
        /// GoOnline answers false when connecting fails, and the assert stops the test there.
        /// </summary>
        private static FrameHost StartOnline()
        {
            FrameHost host = Start();
            Assert.True(Program.GoOnline(host));
            return host;
        }

        /// <summary>
        /// Reads one parameter from the session's source (the device online, the dataset offline).
        /// It deserializes the value as object, so asserts compare against its runtime type, such
        /// as string or float.
        /// </summary>
        private static object Value(UiSession ui, string id)
        {
            return ui.Get(ui.ReadSource, new[] { id })[id].SerializedValue.Deserialize<object>();
        }

        /// <summary>
        /// Reads one item through the Begin/End pair and fails the test on any item error.
        /// </summary>
        private static DataValue Read(IData data, string id)
        {
            ResponseInfo response = data.EndRead(data.BeginRead(new FdtList<ReadRequest>(new ReadRequest(id)), null, null, null)).Single();
            Assert.Null(response.ErrorInfo);
            return response.DataValue;
        }

        [Fact]
        public void NewInstanceGetsItsDefaultsAndASavedProjectLoadsAgain()
        {
            FrameHost host = Start();
            var ui = new UiSession(host.DeviceModel, UiSession.OfflineFunction);
            // A new instance gets the default tag TAG, and its instance data is saved right away
            // under its subset key.
            Assert.Equal("TAG", Value(ui, "DeviceTag"));
            Assert.True(host.Dataset.InstanceData.TryGetValue("{6609A565-5279-4B66-94B6-181FAEA8E56B}", out IDataSubset saved) && saved.ReadData().Length > 0);

            // Set only changes the UI's value. Apply commits it, and the answer's Apply flag is
            // expected to be true. The saved project then carries PT-7.
            ui.Set("DeviceTag", "PT-7");
            Assert.True(ui.Apply().Apply);
            var project = new MemoryStream();
            ((Dataset)host.Dataset).Save(project);
            project.Position = 0;

            // Reloading the saved project as Active brings back the applied tag, and the damping
            // unit text as well.
            FrameHost reloaded = Start(Dataset.Load(project), DatasetState.Active);
            var reloadedUi = new UiSession(reloaded.DeviceModel, UiSession.OfflineFunction);
            Assert.Equal("PT-7", Value(reloadedUi, "DeviceTag"));
            Assert.Equal("seconds", reloadedUi.Get(reloadedUi.ReadSource, new[] { "PrimaryVariableDamping" })["PrimaryVariableDamping"].Unit);
        }

        [Fact]
        public void FunctionMenuEnablesTheOnlineParametersOnlyOnline()
        {
            FrameHost host = Start();
            // Function 5 is the offline parameter UI and 6 the online one, as in UiSession's
            // constants. Function 6 is enabled only after going online.
            Func<int, bool> enabled = id => host.PublishedFunctions.FunctionItems.Single(f => f.FunctionId == id).Enabled;
            Assert.True(enabled(5));
            Assert.False(enabled(6));

            Assert.True(Program.GoOnline(host));
            Assert.True(enabled(6));
        }

        [Fact]
        public void OfflineParametersRejectBadValuesAndApplyGoodOnes()
        {
            FrameHost host = Start();
            var ui = new UiSession(host.DeviceModel, UiSession.OfflineFunction);

            // Each bad value is rejected at once, because Set reads the parameter back.
            // TOO-LONG-TAG has 12 characters. 16777216 is 2^24, one above the 16777215 that is
            // accepted below.
            Assert.False(ui.Set("DeviceTag", "TOO-LONG-TAG").Valid);
            Assert.False(ui.Set("PrimaryVariableDamping", "-1").Valid);
            Assert.False(ui.Set("AssemblyNumber", "16777216").Valid);

            ui.Set("DeviceTag", "PT-8");
            ui.Set("PrimaryVariableDamping", "2.5");
            ui.Set("AssemblyNumber", "16777215");
            Assert.True(ui.Apply().Apply);
            var dataset = ((SydaRio.DtmManager.FdtIntegration.DeviceModelBase)host.DeviceModel).OfflineDataset;
            // After Apply, the offline dataset itself holds the new tag.
            Assert.Equal("PT-8", dataset.ParameterAccess.GetParameter("DeviceTag").GetProperty<string>(SydaRio.DtmManager.Parameter.Types.PropertyIds.Value));
        }

        [Fact]
        public void OnlineParametersReadTheDeviceAndWriteChangesToIt()
        {
            FrameHost host = StartOnline();
            var ui = new UiSession(host.DeviceModel, UiSession.OnlineFunction);
            var ids = ((SydaRio.DtmManager.FdtIntegration.DeviceModelBase)host.DeviceModel).OnlineDataset.ParameterAccess.AllParameters.Select(p => p.Id);
            // No parameter may come back unavailable; null counts as available. A failure message
            // names the id and its semantic error.
            Assert.All(ui.Get(ui.ReadSource, ids), read => Assert.True(read.Value.Available != false, read.Key + ": " + read.Value.SemanticError));
            // The simulated device starts with tag MST885I and primary variable 21.5.
            Assert.Equal("MST885I", Value(ui, "DeviceTag"));
            Assert.Equal(21.5f, Value(ui, "PrimaryVariable"));

            ui.Set("PrimaryVariableDamping", "3");
            Assert.True(ui.Apply().Apply);
            // Apply writes the change through to the device and leaves at least one audit trail
            // entry.
            Assert.Equal(3f, host.Device.Damping);
            Assert.NotEmpty(host.AuditTrailEntries);
        }

        [Fact]
        public void HartCommandsPassThroughTheOnlineUi()
        {
            FrameHost host = StartOnline();
            var ui = new UiSession(host.DeviceModel, UiSession.OnlineFunction);
            ui.InitialUpload(new[] { "PrimaryVariable" });

            // Command 40 carries 12.0f as four bytes, asking the device to fix its loop current at
            // 12 mA. Response code 0 is expected.
            var fix = UiSession.Expect<SendCommandResponse>(ui.Send(new SendCommandRequest(ui.InvokeId, 40) { CommandData = new byte[] { 0x41, 0x40, 0, 0 } }));
            Assert.Equal((byte)0, fix.ResponseCode);
            Assert.Equal(12f, host.Device.FixedCurrent);

            // Command 2 reads the current back in its first four bytes, and the device status is
            // expected to show the loop current as fixed.
            var read = UiSession.Expect<SendCommandResponse>(ui.Send(new SendCommandRequest(ui.InvokeId, 2)));
            Assert.Equal(new byte[] { 0x41, 0x40, 0, 0 }, read.CommandResponseData.Take(4));
            Assert.True(read.DeviceStatus.HasFlag(Valnelia.MST885i.Dtm.Shared.HartObjects.DeviceStatusEnum.LoopCurrentFixed));
        }

        [Fact]
        public void GoingOnlineAndOfflineTellsTheUiAndChecksTheDeviceType()
        {
            FrameHost host = StartOnline();
            Assert.Contains(host.UiEvents, e => e is DtmGoOnlineEventData);
            Assert.Contains(host.UiEvents, e => e is DtmGoConnectedOnlineEventData);
            Assert.Equal(Fdt.Dtm.CommonComponent.Contract.Topology.DeviceTypeCheckResult.Correct, host.Channel.DeviceTypeCheckResult);
            Program.GoOffline(host);
            Assert.Contains(host.UiEvents, e => e is DtmGoOfflineEventData);
            Assert.False(host.Channel.IsConnected);

            FrameHost other = Start();
            // With device type 0x11, the type check answers Incorrect, GoOnline fails and the
            // channel stays disconnected.
            other.Device.DeviceType = 0x11;
            Assert.False(Program.GoOnline(other));
            Assert.Equal(Fdt.Dtm.CommonComponent.Contract.Topology.DeviceTypeCheckResult.Incorrect, other.Channel.DeviceTypeCheckResult);
            Assert.False(other.Channel.IsConnected);
        }

        [Fact]
        public void UploadDownloadAndDeviceStatus()
        {
            FrameHost host = StartOnline();
            IOnlineOperation operations = host.DeviceModel.OnlineOperations;
            host.Device.Tag = "UPLOADED";
            // Reading from the device copies its tag into the offline dataset, so the offline UI
            // shows UPLOADED.
            operations.EndReadDataFromDevice(operations.BeginReadDataFromDevice(Program.NoProgress, null, null));
            Assert.Equal("UPLOADED", Value(new UiSession(host.DeviceModel, UiSession.OfflineFunction), "DeviceTag"));

            host.Device.Tag = "CHANGED";
            host.Device.Status = 0;
            // The download writes the dataset's tag back over the device's, replacing CHANGED.
            operations.EndWriteDataToDevice(operations.BeginWriteDataToDevice(Program.NoProgress, null, null));
            Assert.Equal("UPLOADED", host.Device.Tag);

            DeviceStatus status = operations.EndReadDeviceStatus(operations.BeginReadDeviceStatus(Program.NoProgress, null, null));
            // Status was cleared before the download and is expected to read 0x40 afterwards, the
            // HART configuration-changed bit.
            Assert.Equal(0x40, status.StatusByte);
        }

        [Fact]
        public void InstanceDataIsDescribedReadAndWritten()
        {
            FrameHost host = Start();
            IInstanceData data = host.DeviceModel.InstanceData;
            DataInfo info = data.EndGetDataInfo(data.BeginGetDataInfo(Program.NoProgress, null, null));
            Assert.Contains(info.DeviceDataItems.OfType<DataGroup>().SelectMany(g => g.DataItems), item => item.Id == "DeviceTag");

            var write = new WriteRequest("DeviceTag", Program.ToDataValue(Read(data, "DeviceTag"), "NEWTAG"));
            Assert.Null(data.EndWrite(data.BeginWrite(new FdtList<WriteRequest>(write), null, null, null)).Single().ErrorInfo);
            // The write goes to the instance data, so reading it back gives the new tag without
            // any device.
            Assert.Equal("NEWTAG", ((StringValue)Read(data, "DeviceTag")).TypedValue);
        }

        [Fact]
        public void DeviceDataIsReadFromAndWrittenToTheDevice()
        {
            FrameHost host = StartOnline();
            IDeviceData data = host.DeviceModel.DeviceData;
            Assert.Equal("MST885I", ((StringValue)Read(data, "DeviceTag")).TypedValue);

            var write = new WriteRequest("DeviceTag", new StringValue("DEVTAG"));
            Assert.Null(data.EndWrite(data.BeginWrite(new FdtList<WriteRequest>(write), null, null, null)).Single().ErrorInfo);
            // A device data write reaches the device. It also records DeviceDatasetState in the
            // instance data as the int of ModificationInDevice.True, read back with
            // BitConverter.ToInt32.
            Assert.Equal("DEVTAG", host.Device.Tag);
            Assert.True(host.Dataset.InstanceData.TryGetValue("DeviceDatasetState", out IDataSubset state));
            Assert.Equal((int)ModificationInDevice.True, BitConverter.ToInt32(state.ReadData(), 0));
        }

        [Fact]
        public void ReportsAreWrittenAsHtmlWithTheParameterValues()
        {
            FrameHost host = StartOnline();
            var reporting = host.DeviceModel.Reporting;
            // Report 1 shows the offline values and report 2 the device's, as the asserts below
            // show.
            Assert.Equal(2, reporting.Reports.AvailableReports.Count);
            string directory = Path.Combine(Path.GetTempPath(), "DtmTests", Guid.NewGuid().ToString());
            Directory.CreateDirectory(directory);
            var ui = new UiSession(host.DeviceModel, UiSession.OfflineFunction);
            // The < and & in this value check that the report escapes HTML, so it must appear as
            // A&lt;B&amp;C.
            ui.Set("Descriptor", "A<B&C");
            Assert.True(ui.Apply().Apply);

            // The generated report's answer is combined with the directory given, so it is read as
            // a path within that directory.
            string offline = File.ReadAllText(Path.Combine(directory, reporting.EndGenerateReport(reporting.BeginGenerateReport(1, new Uri(directory), Program.NoProgress, null, null))));
            string online = File.ReadAllText(Path.Combine(directory, reporting.EndGenerateReport(reporting.BeginGenerateReport(2, new Uri(directory), Program.NoProgress, null, null))));

            Assert.Contains("<html", offline);
            // The offline report shows the dataset's tag, while the online report shows the
            // device's MST885I.
            Assert.Contains(">TAG<", offline);
            Assert.Contains(">A&lt;B&amp;C<", offline);
            Assert.Contains(">MST885I<", online);
        }

        [Fact]
        public void HardwareScanFindsTheDeviceAndItsIdentity()
        {
            FrameHost host = StartOnline();
            var scan = host.DeviceModel.HardwareInformation;
            // The cast to the HART form of scan info fails the test if the scan answers with
            // another protocol's info.
            var found = (DeviceScanInfo<HartDeviceScanInfo>)scan.EndHardwareScan(scan.BeginHardwareScan(HartBasicInfo.ProtocolId, Program.NoProgress, null, null));
            Assert.Equal(0x60, found.ProtocolSpecificScanInfo.ManufacturerId);
            Assert.Equal(0x85, found.ProtocolSpecificScanInfo.DeviceType);
            Assert.Equal((int)host.Device.DeviceId, found.ProtocolSpecificScanInfo.DeviceId);
        }

        [Fact]
        public void PortsNetworkAndProcessData()
        {
            FrameHost host = Start();
            IDeviceModel dtm = host.DeviceModel;
            // Ports, the single active HART protocol at polling address 0, and PrimaryVariable as
            // an IO signal are all available before going online.
            Assert.NotEmpty(dtm.Ports.EndGetPortInfo(dtm.Ports.BeginGetPortInfo(null, null)).Ports);
            Assert.Equal(HartBasicInfo.ProtocolId, dtm.NetworkData.ActiveProtocols.Single().ProtocolId);
            var address = (DeviceAddress<HartDeviceAddress>)dtm.NetworkData.GetAddressInfo(HartBasicInfo.ProtocolId).DeviceAddresses.Single();
            Assert.Equal(0, address.ProtocolSpecificDeviceAddress.PollingAddress);
            ProcessDataInfo process = dtm.ProcessData.EndGetProcessData(dtm.ProcessData.BeginGetProcessData(HartBasicInfo.ProtocolId, null, null));
            Assert.Contains(process.ProcessDataItems.OfType<IOSignalInfo>(), signal => signal.Id == "PrimaryVariable");
        }

        [Fact]
        public void ReleaseKeepsTheDatasetSaved()
        {
            FrameHost host = Start();
            var ui = new UiSession(host.DeviceModel, UiSession.OfflineFunction);
            ui.Set("DeviceTag", "KEPT");
            ui.Apply();
            ui.Close();
            // Release comes after Close and must leave the applied tag in the dataset, so saving
            // and reloading gives KEPT.
            host.Release();

            var project = new MemoryStream();
            ((Dataset)host.Dataset).Save(project);
            project.Position = 0;
            Assert.Equal("KEPT", Value(new UiSession(Start(Dataset.Load(project), DatasetState.Active).DeviceModel, UiSession.OfflineFunction), "DeviceTag"));
        }

        [Fact]
        public void UiRequestThatNoHandlerKnowsGetsAnErrorResponse()
        {
            FrameHost host = Start();
            var ui = new UiSession(host.DeviceModel, UiSession.OfflineFunction);
            // On this offline host no handler takes SendCommandRequest. Send does not throw;
            // exactly one ErrorResponse comes back, naming the request type.
            var error = ui.Send(new SendCommandRequest(ui.InvokeId, 2)).OfType<ErrorResponse>().Single();
            Assert.Contains("SendCommandRequest", error.ErrorDescription);
        }
    }
}
