// Stands in for the DTM user interface that the FDT frame hosts (not the WPF UI): it sends the UI messages that
// the pages send, carried by data contract as the frame's UI messaging carries them, and gives back the answers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Fdt;
using Fdt.Dtm;
using Fdt.Dtm.CommonComponent.Infrastructure.Runtime;
using Fdt.Dtm.CommonComponent.Contract.UserInterface;
using SydaRio.DtmManager.DtmUiMessages;
using SydaRio.DtmManager.Gui;
using SydaRio.DtmManager.ParameterExposure;

namespace Frame
{
    public class UiSession
    {
        public const int OfflineFunction = 5, OnlineFunction = 6;
        private const string PageId = "Frame";
        private readonly IUserInterfaceConnector _connector;

        public UiSession(IDeviceModel deviceModel, int functionId)
        {
            _connector = deviceModel.UserInterfaceConnector;
            FunctionId = functionId;
            InvokeId = Guid.NewGuid();
            _connector.RegisterUserInterface(functionId, InvokeId);
            var initialize = new InitializeDtmUiRequest(InvokeId) { OperationMode = OperationMode.BlockMode, CultureName = CultureInfo.CurrentUICulture.Name };
            Send(initialize, new RegisterPageRequest(InvokeId) { PageId = PageId });
        }

        public int FunctionId { get; }
        public Guid InvokeId { get; }

        /// <summary>The online UI reads the device, the offline UI the DTM's dataset.</summary>
        public DataSource ReadSource => FunctionId == OnlineFunction ? DataSource.FromDevice : DataSource.FromDataSet;

        public List<DtmResponseMessage> Send(params DtmRequestMessage[] requests)
        {
            var knownTypes = _connector.KnownMessageTypes.ToList();
            var sent = Carry(new FdtList<DtmRequestMessage>(requests), knownTypes);
            var responses = _connector.EndProcessMessages(_connector.BeginProcessMessages(sent, null, null, null));
            return Carry(new FdtList<DtmResponseMessage>(responses), knownTypes).ToList();
        }

        public Dictionary<string, ParameterUiInfo> Get(DataSource source, IEnumerable<string> ids)
        {
            var request = new GetControlDataRequest(InvokeId) { PageId = PageId, DataSource = source };
            foreach (string id in ids)
                request.ParameterLookings.Add(new ParameterLookingInfo { ParameterId = id });
            var response = Expect<GetControlDataResponse>(Send(request));
            return response.ParameterInfos.ToDictionary(info => info.Key.ParameterId, info => info.Value);
        }

        /// <summary>Sets a value typed as the parameter's own value, given as text, and answers the parameter's state after it.</summary>
        public ParameterUiInfo Set(string id, string text)
        {
            object current = Get(DataSource.FromDataSet, new[] { id })[id].SerializedValue.Deserialize<object>();
            var value = new ParameterUiInfo();
            value.SerializedValue.Serialize(Parse(text, current));
            var request = new SetControlDataRequest(InvokeId) { PageId = PageId, ParameterLooking = new ParameterLookingInfo { ParameterId = id }, Value = value };
            Send(request);
            return Get(DataSource.FromDataSet, new[] { id })[id];
        }

        public ApplyChangesResponse Apply()
        {
            return Expect<ApplyChangesResponse>(Send(new ApplyChangesRequest(InvokeId) { PageId = PageId, Apply = true }));
        }

        public InitializeUploadResponse InitialUpload(IEnumerable<string> ids)
        {
            var request = new InitializeUploadRequest(InvokeId);
            request.PageParametersMappings[PageId] = ids.Select(id => new ParameterLookingInfo { ParameterId = id }).ToList();
            return Expect<InitializeUploadResponse>(Send(request));
        }

        public void Close()
        {
            Send(new UnregisterPageRequest(InvokeId) { PageId = PageId });
            _connector.UnregisterUserInterface(InvokeId);
        }

        public static T Expect<T>(IEnumerable<DtmResponseMessage> responses) where T : DtmResponseMessage
        {
            var list = responses.ToList();
            T found = list.OfType<T>().FirstOrDefault();
            if (found == null)
            {
                var error = list.OfType<ErrorResponse>().FirstOrDefault();
                throw new InvalidOperationException(error != null ? error.ErrorDescription : "No " + typeof(T).Name + " came back.");
            }
            return found;
        }

        /// <summary>Text in the type of the parameter's current value.</summary>
        public static object Parse(string text, object current)
        {
            switch (current)
            {
                case DateTime _:
                    return DateTime.Parse(text, CultureInfo.InvariantCulture);
                case null:
                    return text;
                default:
                    return Convert.ChangeType(text, current.GetType(), CultureInfo.InvariantCulture);
            }
        }

        private static T Carry<T>(T message, IEnumerable<Type> knownTypes)
        {
            var serializer = new DataContractSerializer(typeof(T), knownTypes);
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, message);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }
    }
}
