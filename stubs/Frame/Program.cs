// Stands in for the FDT frame (not a real frame application): a console program that loads the MST885i DTM,
// initializes it with a new dataset or the one saved in the project file named on the command line, then
// reads commands from standard input, one a line, calls the DTM for each and prints what came back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Fdt;
using Fdt.Datatypes;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Contract.Topology;
using Fdt.Dtm.CommonComponent.Infrastructure.Runtime;
using Fdt.Dtm.Communication.BusMapping;
using Fdt.Dtm.DataAccess;
using Fdt.Dtm.Functions;
using Fdt.Dtm.Reporting;
using Fdt.Frame.Storage;
using SydaRio.DtmManager.DtmUiMessages;
using Valnelia.MST885i.Dtm.Shared.UiMessages;

namespace Frame
{
    public static class Program
    {
        private static FrameHost _host;
        private static IDeviceModel _dtm;
        private static UiSession _ui;
        private static string _projectFile;

        /// <summary>The frame shows no progress bar; the DTM still gets a callback to report to.</summary>
        public static readonly ProgressCallback NoProgress = (info, state) => { };

        public static int Main(string[] args)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.InvariantCulture;
            _projectFile = args.FirstOrDefault();
            bool saved = _projectFile != null && File.Exists(_projectFile);
            Dataset dataset = saved ? Dataset.Load(File.OpenRead(_projectFile)) : new Dataset();
            _host = new FrameHost(dataset);
            _dtm = _host.Start(saved ? DatasetState.Active : DatasetState.Create);
            Console.WriteLine("DTM started: " + (saved ? "dataset loaded from " + _projectFile : "new dataset"));

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#"))
                    continue;
                if (words[0] == "quit")
                    break;
                int logged = _host.Log.Count;
                try
                {
                    Run(words[0], words.Skip(1).ToArray());
                }
                catch (Exception ex)
                {
                    Console.WriteLine("failed: " + ex.GetBaseException().Message);
                }
                lock (_host.Log)
                    foreach (string entry in _host.Log.Skip(logged).Where(entry => entry.StartsWith("error")))
                        Console.Error.WriteLine("dtm " + entry);
            }
            _host.Release();
            Console.WriteLine("DTM released");
            return 0;
        }

        private static void Run(string command, string[] args)
        {
            switch (command)
            {
                case "functions":
                    foreach (FunctionItem item in _host.PublishedFunctions.FunctionItems)
                        Console.WriteLine("{0} {1} {2}", item.FunctionId, item.Label, item.Enabled ? "enabled" : "disabled");
                    break;
                case "open":
                    _ui = new UiSession(_dtm, int.Parse(args[0]));
                    Console.WriteLine("UI function {0} open", args[0]);
                    break;
                case "get":
                    Show(_ui.Get(_ui.ReadSource, args.Length > 0 ? args : ParameterIds()));
                    break;
                case "set":
                    Show(new Dictionary<string, ParameterUiInfo> { { args[0], _ui.Set(args[0], string.Join(" ", args.Skip(1))) } });
                    break;
                case "apply":
                    Console.WriteLine(_ui.Apply().Apply ? "applied" : "not applied");
                    break;
                case "upload-init":
                    _ui.InitialUpload(args.Length > 0 ? args : ParameterIds());
                    Show(_ui.Get(SydaRio.DtmManager.ParameterExposure.DataSource.FromDataSet, args.Length > 0 ? args : ParameterIds()));
                    break;
                case "close":
                    _ui.Close();
                    _ui = null;
                    Console.WriteLine("UI closed");
                    break;
                case "online":
                    Console.WriteLine(GoOnline(_host) ? "online" : "not connected");
                    break;
                case "offline":
                    GoOffline(_host);
                    Console.WriteLine("offline");
                    break;
                case "upload":
                    _dtm.OnlineOperations.EndReadDataFromDevice(_dtm.OnlineOperations.BeginReadDataFromDevice(NoProgress, null, null));
                    Console.WriteLine("uploaded");
                    break;
                case "download":
                    _dtm.OnlineOperations.EndWriteDataToDevice(_dtm.OnlineOperations.BeginWriteDataToDevice(NoProgress, null, null));
                    Console.WriteLine("downloaded");
                    break;
                case "status":
                    Dump(_dtm.OnlineOperations.EndReadDeviceStatus(_dtm.OnlineOperations.BeginReadDeviceStatus(NoProgress, null, null)), "");
                    break;
                case "command":
                    var request = new SendCommandRequest(_ui.InvokeId, byte.Parse(args[0], CultureInfo.InvariantCulture)) { CommandData = Hex(args.Skip(1)) };
                    var response = UiSession.Expect<SendCommandResponse>(_ui.Send(request));
                    Console.WriteLine("response code {0}, device status {1}, data {2}", response.ResponseCode, response.DeviceStatus,
                        BitConverter.ToString(response.CommandResponseData ?? new byte[0]));
                    break;
                case "instance":
                case "device":
                    RunData(command == "instance" ? (IData)_dtm.InstanceData : _dtm.DeviceData, args);
                    break;
                case "report":
                    // A frame lists the reports before it generates one.
                    ReportInfo reports = _dtm.Reporting.Reports;
                    Console.WriteLine(_dtm.Reporting.EndGenerateReport(_dtm.Reporting.BeginGenerateReport(int.Parse(args[0]), new Uri(Path.GetFullPath(args[1])), NoProgress, null, null)));
                    break;
                case "reports":
                    Dump(_dtm.Reporting.Reports, "");
                    break;
                case "scan":
                    Dump(_dtm.HardwareInformation.EndHardwareScan(_dtm.HardwareInformation.BeginHardwareScan(HartBasicInfo.ProtocolId, NoProgress, null, null)), "");
                    break;
                case "ports":
                    Dump(_dtm.Ports.EndGetPortInfo(_dtm.Ports.BeginGetPortInfo(null, null)), "");
                    break;
                case "network":
                    Dump(_dtm.NetworkData.ActiveProtocols, "");
                    Dump(_dtm.NetworkData.GetAddressInfo(HartBasicInfo.ProtocolId), "");
                    Dump(_dtm.NetworkData.GetNetworkDataInfo(HartBasicInfo.ProtocolId), "");
                    break;
                case "process":
                    Dump(_dtm.ProcessData.EndGetProcessData(_dtm.ProcessData.BeginGetProcessData(HartBasicInfo.ProtocolId, null, null)), "");
                    break;
                case "save":
                    using (var stream = File.Create(_projectFile ?? "project.dtm"))
                        ((Dataset)_host.Dataset).Save(stream);
                    Console.WriteLine("saved " + (_projectFile ?? "project.dtm"));
                    break;
                default:
                    Console.WriteLine("unknown command: " + command);
                    break;
            }
        }

        /// <summary>Starts communication as a frame does, and waits until the DTM is connected or gave up.</summary>
        public static bool GoOnline(FrameHost host)
        {
            host.DtmOnlineState = OnlineState.Connected;
            int seen = host.UiEvents.Count;
            host.Channel.DeviceTypeCheckResult = null;
            host.DeviceModel.CommunicationController.StartCommunication(ConnectMode.Online, DeviceTypeCheckMode.On);
            // The DTM tells the channel the result of its device type check, and its UI that it is connected.
            for (int i = 0; i < 1000 && host.Channel.DeviceTypeCheckResult != DeviceTypeCheckResult.Incorrect; i++)
            {
                lock (host.UiEvents)
                    if (host.UiEvents.Skip(seen).OfType<DtmGoConnectedOnlineEventData>().Any())
                        return true;
                Thread.Sleep(10);
            }
            GoOffline(host);
            return false;
        }

        /// <summary>Stops communication, and waits until the DTM has told its UI that it is offline.</summary>
        public static void GoOffline(FrameHost host)
        {
            int seen = host.UiEvents.Count;
            ICommunicationController controller = host.DeviceModel.CommunicationController;
            controller.EndStopCommunication(controller.BeginStopCommunication(NoProgress, null, null));
            for (int i = 0; i < 1000; i++)
            {
                lock (host.UiEvents)
                    if (host.UiEvents.Skip(seen).OfType<DtmGoOfflineEventData>().Any())
                        break;
                Thread.Sleep(10);
            }
            host.DtmOnlineState = OnlineState.Offline;
        }

        private static void RunData(IData data, string[] args)
        {
            switch (args[0])
            {
                case "info":
                    ShowItems(data.EndGetDataInfo(data.BeginGetDataInfo(NoProgress, null, null)).DeviceDataItems, "");
                    break;
                case "read":
                    var reads = new FdtList<ReadRequest>(args.Skip(1).Select(id => new ReadRequest(id)));
                    Dump(data.EndRead(data.BeginRead(reads, null, null, null)), "");
                    break;
                case "write":
                    var current = data.EndRead(data.BeginRead(new FdtList<ReadRequest>(new ReadRequest(args[1])), null, null, null)).Single().DataValue;
                    var write = new WriteRequest(args[1], ToDataValue(current, string.Join(" ", args.Skip(2))));
                    Dump(data.EndWrite(data.BeginWrite(new FdtList<WriteRequest>(write), null, null, null)), "");
                    break;
            }
        }

        /// <summary>A data value of the same kind as the current one, from text (an enumeration by its index).</summary>
        public static DataValue ToDataValue(DataValue current, string text)
        {
            var value = (DataValue)Activator.CreateInstance(current.GetType());
            var property = value.GetType().GetProperty("TypedValue");
            object typed = current is EnumValue ? new EnumEntry(uint.Parse(text, CultureInfo.InvariantCulture), null) : UiSession.Parse(text, property.GetValue(current));
            property.SetValue(value, typed);
            return value;
        }

        private static string[] ParameterIds()
        {
            var model = (SydaRio.DtmManager.FdtIntegration.DeviceModelBase)_dtm;
            var dataset = _ui.FunctionId == UiSession.OnlineFunction ? model.OnlineDataset : (SydaRio.DtmManager.Parameter.ParameterModelCore)model.OfflineDataset;
            return dataset.ParameterAccess.AllParameters.Select(p => p.Id).ToArray();
        }

        private static byte[] Hex(IEnumerable<string> bytes) => bytes.Select(b => byte.Parse(b, NumberStyles.HexNumber)).ToArray();

        private static void Show(Dictionary<string, ParameterUiInfo> infos)
        {
            foreach (var info in infos)
            {
                string state = info.Value.Valid == false ? "invalid: " + info.Value.ValidationError : info.Value.StateMessage;
                Console.WriteLine("{0} = {1} {2}{3}", info.Key, info.Value.SerializedValue.Deserialize<object>(), info.Value.Unit,
                    string.IsNullOrEmpty(state) ? "" : " (" + state + ")");
            }
        }

        private static void ShowItems(IEnumerable<DataItem> items, string indent)
        {
            foreach (DataItem item in items)
            {
                if (item is DataGroup group)
                {
                    Console.WriteLine("{0}{1} {2}", indent, group.Id, group.Label);
                    ShowItems(group.DataItems, indent + "  ");
                }
                else if (item is Data data)
                {
                    Console.WriteLine("{0}{1} {2} {3}{4}", indent, data.Id, data.DatatypeInfo.Datatype, data.IsReadable ? "r" : "", data.IsWritable ? "w" : "");
                }
            }
        }

        /// <summary>Prints the public properties of what the DTM answered, nested objects and lists indented.</summary>
        private static void Dump(object value, string indent)
        {
            if (value is IEnumerable list && !(value is string))
            {
                foreach (object item in list)
                    Dump(item, indent);
                return;
            }
            Console.WriteLine(indent + value.GetType().Name.Split('`')[0]);
            foreach (var property in value.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0 && p.Name != "TypedValue"))
            {
                object item = property.GetValue(value);
                if (item != null && !item.GetType().IsEnum && (item.GetType().Namespace ?? "").StartsWith("Fdt"))
                    Dump(item, indent + "  ");
                else
                    Console.WriteLine("{0}  {1} = {2}", indent, property.Name, item);
            }
        }
    }
}
