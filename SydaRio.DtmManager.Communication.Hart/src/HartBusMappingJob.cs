/*
 * Turns parameter read and write requests into HART transaction requests and maps the device's
 * responses back into the working copy's parameters. Requests are built in at most two rounds.
 * When a write command also carries insecure parameters that are not being written, a first
 * "preread" round reads those parameters. The final round then sends the write commands, followed
 * by the read commands. The state flags, the map from request ids to commands, and the list of
 * writes that cannot be done are shared across both rounds. This shared state ties each
 * CreateTransactionRequests call to the MapTransactionResponses call that follows it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Fdt;
using Fdt.Communication;
using Fdt.Communication.Hart;

using SydaRio.DtmManager.Communication.BusMapping;
using SydaRio.DtmManager.Parameter;
using SydaRio.DtmManager.Parameter.ParameterAccess;
using SydaRio.DtmManager.Parameter.Types;
using SydaRio.DtmManager.Communication.BusMapping.Exceptions;
using SydaRio.DtmManager.Utils;

namespace SydaRio.DtmManager.Communication.Hart{
    /// <summary>
    /// Bus mapping job for HART: it picks commands from the supplied HartCommands list by matching
    /// parameter ids against their request or response data fields.
    /// </summary>
    public class HartBusMappingJob: BusMappingJobBase{
        /// <summary>
        /// Throws ArgumentNullException when the command list or the error code list is null. The
        /// job starts out needing transactions, with the preread check not yet done.
        /// </summary>
        public HartBusMappingJob(BusMappingJobBasicInitData basicInitData, IEnumerable<HartCommand> hartCommands, HartErrorCodeList errorResponseCodes):
			base(basicInitData){
            if(hartCommands == null){
                throw new ArgumentNullException("hartCommands");
            }
            if(errorResponseCodes == null){
                throw new ArgumentNullException("errorResponseCodes");
            }

            // With these flags, the first CreateTransactionRequests call runs the preread check.
            _needMoreTransactions = true;
            _processingPrereadRequests = false;
            _prereadRequestsChecked = false;
            _hartCommands = hartCommands;
            _errorResponseCodes = errorResponseCodes;
            _writeAndPrereadMapping = new Dictionary<string, IEnumerable<string>>();
            _parametersCanNotBeWritten = new List<string>();
            _requestIdToHartCommandMappings = new Dictionary<string, HartCommand>();
        }

        /// <summary>
        /// When this is null or empty, device status is neither updated nor marked insecure.
        /// </summary>
        public string DeviceStatusParameterId { get; set; }

        public override bool NeedMoreTransactions {
            get { return _needMoreTransactions; }
        }

        /// <summary>
        /// Holds 0 before the first round, 50 after a preread round and 100 after the final round.
        /// </summary>
        public override int PercentTransactionsCreation {
            get { return _percentTransactionsCreation; }
        }

        protected IEnumerable<HartCommand> HartCommands {
            get { return _hartCommands; }
        }

        /// <summary>
        /// Meant to be called while NeedMoreTransactions is true. The first call returns preread
        /// requests if any are needed and leaves NeedMoreTransactions true; otherwise it builds the
        /// final requests. The next call builds the final requests. Any call after that throws.
        /// </summary>
        protected override FdtList<TransactionRequest> CreateTransactionRequests() {
            try {
                if(_needMoreTransactions == false){
                    throw new BusMappingException("No more transactions are needed.");
                }
                // The preread check runs only once, so the second call goes straight to the final
                // round.
                if(_prereadRequestsChecked == false){
                    _prereadRequestsChecked = true;
                    List<string> parametersToPreread = GetPrereadParameters(WriteRequests);
                    // Example: a write of A uses a command whose request data also holds an
                    // insecure parameter B that has no write request. B is then read first, and
                    // only the preread commands are returned.
                    if(parametersToPreread.Count > 0){
                        _processingPrereadRequests = true;
                        IEnumerable<HartCommand> suitableHartCommands = GetSuitableReadCommands(parametersToPreread);
                        FdtList<TransactionRequest> transactionRequests = CreateTransactionRequests(suitableHartCommands, WorkingCopy);
                        _percentTransactionsCreation = 50;	// Preread percent
                        return transactionRequests;
                    }
                }
                // Both flags are cleared before the final requests are built, so the responses to
                // them are mapped as normal responses, not as preread ones.
                _needMoreTransactions = false;
                _processingPrereadRequests = false;

                IEnumerable<HartCommand> commands = GetSuitableCommands(ReadRequests, WriteRequests);
                FdtList<TransactionRequest> list = CreateTransactionRequests(commands, WorkingCopy);
                list = ReorderTransactionRequests(list);
                _percentTransactionsCreation = 100;
                return list;
            } catch(BusMappingException ex) {
                BusMappingLogger.LogError(ex);
                throw;
            } catch (Exception ex) {
                BusMappingLogger.LogError(ex);
                throw new TransactionRequestCreationException("Failed to create HART TransactionRequests.", ex);
            }
        }

        /// <summary>
        /// Maps every response in turn. After a preread round it decides whether a final round is
        /// still needed; after the final round _needMoreTransactions is already false.
        /// </summary>
        protected override void MapTransactionResponses(FdtList<TransactionResponse> results, FdtList<TransactionRequest> requests) {
            try {
                if(results == null){
                    throw new ArgumentNullException("results");
                }
                if(requests == null){
                    throw new ArgumentNullException("requests");
                }
                foreach(TransactionResponse response in results) {
                    MapTransactionResponse(response);
                }

                // Mapping the preread responses can mark writes as unwritable. If no reads remain
                // and every write is unwritable, no final round follows.
                if(_processingPrereadRequests){
                    _needMoreTransactions = IsMoreTransactionNeeded();
                }
            } catch(BusMappingException ex){
                BusMappingLogger.LogError(ex);
                throw;
            } catch(Exception ex){
                BusMappingLogger.LogError(ex);
                throw new TransactionResponseMappingException("Failed to analyze HART TransactionResponses.", ex);
            }
        }

        /// <summary>
        /// Returns the list unchanged. Subclasses may override it to change the order in which the
        /// final round's requests are sent.
        /// </summary>
        protected virtual FdtList<TransactionRequest> ReorderTransactionRequests(FdtList<TransactionRequest> transactionRequests) {
            return transactionRequests;
        }

        /// <summary>
        /// Finds, for each write request, its write command, and collects that command's request
        /// fields that are bound to insecure parameters not being written themselves. It records
        /// write id → preread ids in _writeAndPrereadMapping. The returned list can repeat an id
        /// across writes; AddCommandToList later keeps each read command once.
        /// </summary>
        private List<string> GetPrereadParameters(ReadOnlyCollection<ParameterWriteRequest> parameterWriteRequests){
            List<string> parametersToPreread = new List<string>();
            _writeAndPrereadMapping.Clear();

            foreach(ParameterWriteRequest request in parameterWriteRequests){
                HartCommand command = FindSuitableWriteCommand(request.ParameterId);
                // A write with no matching write command is marked insecure with the
                // missing-mapping text and gets no preread.
                if(command == null){
                    SetParameterToInsecure(request.ParameterId, Resources.TextResources.MissingCorrespondingParameterMapping);
                    continue;
                }
                List<string> needPrereadParametersForHartCommand = new List<string>();
                foreach(HartCommandData commandData in command.RequestData){
                    HartParameterCommandData parameterCommandData = commandData as HartParameterCommandData;
                    if(parameterCommandData == null){
                        continue;
                    }
                    // Only insecure values are preread. Secure values are taken from the working
                    // copy as they stand when the write payload is assembled.
                    if(IsInsecureParameter(parameterCommandData.ParameterId) == false){
                        continue;
                    }
                    // A field that also has its own write request takes its new value from the
                    // working copy, so it is not preread.
                    if(!(parameterWriteRequests.Any(item => item.ParameterId == parameterCommandData.ParameterId))){
                        // No write request for this parameter found in write requests.
                        if(needPrereadParametersForHartCommand.Exists(item => item == parameterCommandData.ParameterId) == false){
                            needPrereadParametersForHartCommand.Add(parameterCommandData.ParameterId);
                        }
                    }
                }
                if(needPrereadParametersForHartCommand.Count > 0){
                    // The key is the write parameter id. UpdateInfluencedParameterState uses this
                    // map to find which writes depend on a failed preread.
                    _writeAndPrereadMapping.Add(request.ParameterId, needPrereadParametersForHartCommand);

                    parametersToPreread.AddRange(needPrereadParametersForHartCommand);
                }
            }
            return parametersToPreread;
        }

        /// <summary>
        /// Returns false for an unknown parameter id, and for a parameter whose IsInsecure value is
        /// not true.
        /// </summary>
        private bool IsInsecureParameter(string parameterId){
            IParameter parameter = WorkingCopy.ParameterAccess.GetParameter(parameterId);
            if((parameter != null) && parameter.TryGetValue<bool>(PropertyIds.IsInsecure, false) == true) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the final command list: write commands first, then read commands, each kept once.
        /// Without reordering, transaction requests follow this order.
        /// </summary>
        private IEnumerable<HartCommand> GetSuitableCommands(IEnumerable<ParameterReadRequest> parameterReadRequests, IEnumerable<ParameterWriteRequest> parameterWriteRequests) {
            List<HartCommand> commandList = new List<HartCommand>();
            // process write requests first
            foreach(ParameterWriteRequest writeRequest in parameterWriteRequests) {
                // Writes that failed their preread during response mapping are left out here, so
                // their command is never sent.
                if(CanWrite(writeRequest.ParameterId) == false) {
                    // the parameter is known to be unable to be writen, skip it
                    continue;
                }
                HartCommand command = FindSuitableWriteCommand(writeRequest.ParameterId);
                if(command == null) {
                    SetParameterToInsecure(writeRequest.ParameterId, Resources.TextResources.MissingCorrespondingParameterMapping);
                    BusMappingLogger.LogError(string.Format("Invalid BusMapping setting for parameter '{0}'.", writeRequest.ParameterId));
                    continue;
                }
                AddCommandToList(commandList, command);
            }
            // BusMapping for read requests
            foreach(ParameterReadRequest request in parameterReadRequests) {
                HartCommand command = FindSuitableReadCommand(request.ParameterId);
                if(command == null) {
                    SetParameterToInsecure(request.ParameterId, Resources.TextResources.MissingCorrespondingParameterMapping);
                    BusMappingLogger.LogError(string.Format("Invalid BusMapping setting for parameter '{0}'.", request.ParameterId));
                    continue;
                }
                AddCommandToList(commandList, command);
            }
            return commandList;
        }

        /// <summary>
        /// Maps preread parameter ids to read commands. Ids that are repeated, or that share a
        /// command, produce a single command.
        /// </summary>
        private IEnumerable<HartCommand> GetSuitableReadCommands(IEnumerable<string> parametersToRead){
            List<HartCommand> commandList = new List<HartCommand>();

            // BusMapping for parameter which needs to be pre-read
            foreach(string prereadParameterId in parametersToRead) {
                HartCommand command = FindSuitableReadCommand(prereadParameterId);
                if(command == null) {
                    SetParameterToInsecure(prereadParameterId, Resources.TextResources.MissingCorrespondingParameterMapping);
                    BusMappingLogger.LogError(string.Format("Invalid BusMapping setting for parameter '{0}'.", prereadParameterId));
                    continue;
                }
                AddCommandToList(commandList, command);
            }
            return commandList;
        }

        /// <summary>
        /// Linear search over the ids collected while preread responses were mapped.
        /// </summary>
        private bool CanWrite(string parameterId){
            if(_parametersCanNotBeWritten.Exists(item => item == parameterId)){
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the first Write command in HartCommands order whose RequestData has a parameter
        /// field with this id, or null if there is none.
        /// </summary>
        protected virtual HartCommand FindSuitableWriteCommand(string parameterId) {
            return HartCommands.FirstOrDefault(it => (it.RequestData.Any(res => ((res is HartParameterCommandData) && ((HartParameterCommandData)res).ParameterId == parameterId)) && it.CommandType == CommandType.Write));
        }

        /// <summary>
        /// Same as FindSuitableWriteCommand, but matches Read commands on their ResponseData.
        /// </summary>
        protected virtual HartCommand FindSuitableReadCommand(string parameterId) {
            return HartCommands.FirstOrDefault(it => (it.ResponseData.Any(res => ((res is HartParameterCommandData) && ((HartParameterCommandData)res).ParameterId == parameterId)) && it.CommandType == CommandType.Read));
        }

        /// <summary>
        /// Keeps commandList free of duplicates by comparing against every entry with
        /// HartCommandComparer.IsSameCommand.
        /// </summary>
        private void AddCommandToList(IList<HartCommand> commandList, HartCommand newCommand) {
            if(commandList.All(cmd => !HartCommandComparer.IsSameCommand(cmd, newCommand))) {
                commandList.Add(newCommand);
            }
        }

        /// <summary>
        /// Each request gets a fresh GUID id, which is registered so its response can be matched
        /// back to its command. Entries from the preread round stay in the map alongside the final
        /// round's entries.
        /// </summary>
        private FdtList<TransactionRequest> CreateTransactionRequests(IEnumerable<HartCommand> commands, IWorkingCopy workingCopy) {
            FdtList<TransactionRequest> transactionRequests = new FdtList<TransactionRequest>();
            foreach(HartCommand hartCommand in commands) {
                TransactionRequest request = CreateTransactionRequest(hartCommand, workingCopy);
                transactionRequests.Add(request);
                _requestIdToHartCommandMappings.Add(request.Id, hartCommand);
            }
            return transactionRequests;
        }

        /// <summary>
        /// A command with no request data fields gets no CommunicationData at all.
        /// </summary>
        private TransactionRequest CreateTransactionRequest(HartCommand hartCommand, IWorkingCopy workingCopy) {
            HartTransactionRequest transactionRequest = new HartTransactionRequest(hartCommand.CommandNumber) {
                Id = System.Guid.NewGuid().ToString()
            };

            int dataBitLength = GetCommandRequestDataBitLength(hartCommand);
            if(dataBitLength > 0) {
                byte[] commandData = CreateCommandDataBuffer(dataBitLength);
                AssemblyCommandData(commandData, hartCommand, workingCopy);
                transactionRequest.CommunicationData = commandData;
            }
            return transactionRequest;
        }

        /// <summary>
        /// The payload size is the furthest end bit of any request field. Example: one field at bit
        /// 0 with length 8 and one at bit 16 with length 32 give max(8, 48) = 48 bits.
        /// </summary>
        private int GetCommandRequestDataBitLength(HartCommand hartCommand) {
            int bitLength = 0;
            foreach(HartCommandData commandData in hartCommand.RequestData) {
                bitLength = Math.Max(bitLength, commandData.BitLength + commandData.BitPosition);
            }
            return bitLength;
        }

        private byte[] CreateCommandDataBuffer(int bitLength) {
            return new byte[CalculateByteLength(bitLength)];
        }

        /// <summary>
        /// Rounds up to whole bytes. Example: 48 bits give 6 bytes; 12 bits give 1 plus 1 for the
        /// remainder, so 2 bytes.
        /// </summary>
        private int CalculateByteLength(int bitLength) {
            int byteLength = bitLength / 8;
            if(bitLength % 8 > 0) {
                ++byteLength;
            }
            return byteLength;
        }

        /// <summary>
        /// For each request field, reads its value from the working copy and converts it to bytes
        /// in the field's format. It then copies BitLength bits of that value into the buffer,
        /// starting at the field's BitPosition.
        /// </summary>
        private void AssemblyCommandData(byte[] commandData, HartCommand hartCommand, IWorkingCopy workingCopy) {
            foreach(HartCommandData hartCommandData in hartCommand.RequestData) {
                object value = hartCommandData.GetValue(workingCopy);

                byte[] parameterData = null;
                try {
                    parameterData = GetByteData(value, hartCommandData.BitLength, hartCommandData.Format);
                } catch(System.ArgumentException ex) {
                    string message = string.Format("Failed to assembly command data for command {0}.", hartCommand.CommandNumber);
                    HartParameterCommandData parameterCommandData = hartCommandData as HartParameterCommandData;
                    if(parameterCommandData != null){
                        message += string.Format("{0}" +
                                                 "Details: Converting value '{1}' (Type: {2}) to type HartParameterCommandData.{3} for parameter '{4}' fails.",
                                                 Environment.NewLine, value, value == null ? "null" : value.GetType().Name, hartCommandData.Format, parameterCommandData.ParameterId) + Environment.NewLine +
                            "This is usually caused by the mismatch between the data type of parameter value set in OnlineDataSet and the HartCommandDataFormat of HartParameterCommandData set in BusMappingModel." + Environment.NewLine +
                            "Please check if these two settings matches.";
                    }
                    BusMappingLogger.LogError(message);
                    throw new BusMappingException(message, ex);
                }

                // The source start bit skips the padding bits at the front of the converted bytes,
                // so only the field's significant bits are copied.
                BitOperations.InsertByteData(parameterData, commandData,
                                             CalculateSourceStartBitPosition(hartCommandData.BitLength),
                                             hartCommandData.BitPosition, hartCommandData.BitLength);
            }
        }

        /// <summary>
        /// Returns how many bits of the first byte are unused when bitLength bits fill whole bytes.
        /// Examples: 8 gives 0, 3 gives 5, 16 gives 0, and 12 gives 8 − 4 = 4.
        /// </summary>
        private int CalculateSourceStartBitPosition(int dataBitLength) {
            if(dataBitLength == 8) {
                return 0;
            }
            if(dataBitLength < 8) {
                return 8 - dataBitLength;
            }
            if(dataBitLength % 8 == 0) {
                return 0;
            }
            int remainder = dataBitLength % 8;
            return 8 - remainder;
        }

        /// <summary>
        /// Picks the converter for the field's format. A format not listed here yields null.
        /// </summary>
        private byte[] GetByteData(object value, int bitLength, HartCommandDataFormat format) {
            switch(format) {
                case HartCommandDataFormat.Float:
                    return HartBusMappingConverters.GetFloatBytes(value, bitLength);
                case HartCommandDataFormat.Enum:
                    return HartBusMappingConverters.GetEnumBytes(value, bitLength);
                case HartCommandDataFormat.Bits:
                    return HartBusMappingConverters.GetBitBytes(value, bitLength);
                case HartCommandDataFormat.Signed:
                    return HartBusMappingConverters.GetIntegerBytes(value, bitLength);
                case HartCommandDataFormat.Unsigned:
                    return HartBusMappingConverters.GetUnsignedIntegerBytes(value, bitLength);
                case HartCommandDataFormat.PackedAscii:
                    return HartBusMappingConverters.GetPackedAsciiBytes(value, bitLength);
                case HartCommandDataFormat.Latin1:
                    return HartBusMappingConverters.GetLatin1Bytes(value, bitLength);
                case HartCommandDataFormat.Time:
                    return HartBusMappingConverters.GetTimeBytes(value, bitLength);
                case HartCommandDataFormat.Date:
                    return HartBusMappingConverters.GetDateBytes(value, bitLength);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Responses that are not HART responses, or that match no command, are skipped without any
        /// state change.
        /// </summary>
        private void MapTransactionResponse(TransactionResponse response) {
            HartTransactionResponse hartTransactionResponse = response as HartTransactionResponse;
            if(hartTransactionResponse == null) {
                return;
            }

            HartCommand hartCommand = GetCorrespondingHartCommand(hartTransactionResponse);
            if(hartCommand == null) {
                return;
            }

            MapToParameters(hartTransactionResponse, hartCommand);
        }

        /// <summary>
        /// Looks up the command by the request id first. If there is no id or it is not in the map,
        /// it falls back to the first command with the same command number.
        /// </summary>
        private HartCommand GetCorrespondingHartCommand(HartTransactionResponse hartTransactionResponse) {
            if(String.IsNullOrWhiteSpace(hartTransactionResponse.Id) == false && _requestIdToHartCommandMappings.ContainsKey(hartTransactionResponse.Id)) {
                return _requestIdToHartCommandMappings[hartTransactionResponse.Id];
            }

            // 第二种方法是按Command Number查找，当multi-command时会有问题
            return HartCommands.FirstOrDefault(it => it.CommandNumber == hartTransactionResponse.CommandNumber);
        }

        /// <summary>
        /// Decides one of three outcomes: a communication error, a command error, or a normal
        /// response whose data is written into the parameters.
        /// </summary>
        protected virtual void MapToParameters(HartTransactionResponse hartTransactionResponse, HartCommand hartCommand) {
            // With a communication error no status byte is trusted, so the device status is marked
            // insecure instead of being set.
            if(IsCommunicationErrorResponse(hartTransactionResponse)) {
                UpdateInfluencedParametersState(hartCommand, hartTransactionResponse);
                UpdateDeviceStatusInsecureState(hartTransactionResponse);
                return;
            }

            // The device did answer here, so its status byte is still stored while the response
            // parameters get the response code error.
            if(IsCommandErrorResponse(hartTransactionResponse, hartCommand)) {
                UpdateInfluencedParametersState(hartCommand, hartTransactionResponse.Status.CommandStatus);
                UpdateDeviceStatusValue((byte)hartTransactionResponse.Status.DeviceStatus);
                return;
            }

            // Normal response
            UpdateDeviceStatusValue((byte)hartTransactionResponse.Status.DeviceStatus);

            foreach(HartCommandData hartCommandData in hartCommand.ResponseData) {
                // During preread, fields that are about to be written are skipped, so the preread
                // does not replace the values that will be written.
                if(_processingPrereadRequests){
                    if(IsParameterToWrite(hartCommandData)){
                        continue;
                    }
                }
                // In the final round, parameters whose write was dropped are not updated from read
                // responses either.
                if(!_processingPrereadRequests){
                    if(IsParameterFailedToWrite(hartCommandData)){
                        continue;
                    }
                }

                if(hartTransactionResponse.CommunicationData == null) {
                    UpdateInfluencedParameterState(hartCommandData, Resources.TextResources.CommError_InvalidResponse);
                    BusMappingLogger.LogError(string.Format("The response data for command '{0}' is null.", hartCommand.CommandNumber));
                    continue;
                }

                // check overflow
                if(hartCommandData.BitPosition + hartCommandData.BitLength > (hartTransactionResponse.CommunicationData.Length * 8)) {
                    UpdateInfluencedParameterState(hartCommandData, Resources.TextResources.CommError_InvalidResponse);
                    string partOfParameterName;
                    HartParameterCommandData hartParameterCommandData = hartCommandData as HartParameterCommandData;
                    if(hartParameterCommandData != null) {
                        partOfParameterName = "parameter value (Id: '" + hartParameterCommandData.ParameterId + "').";
                    }else{
                        partOfParameterName = "constant command data.";
                    }
                    string strComPayload = BitConverter.ToString(hartTransactionResponse.CommunicationData);
                    string details = string.Format("\rStart bit: {0}, bit length: {1}, response data: {2}.", hartCommandData.BitPosition, hartCommandData.BitLength, strComPayload) +
                                     string.Format("\rPlease either check definitions of command '{0}' in BusMapping or the status of physical device.", hartTransactionResponse.CommandNumber);
                    string message = "Out of boundary error occurred during mapping response data to " + partOfParameterName + details;
                    BusMappingLogger.LogError(message);
                    continue;
                }

                // Any failure while extracting or storing a value affects only this field; the
                // remaining fields are still mapped.
                try {
                    object parameterValue = GetParameterValue(hartTransactionResponse.CommunicationData, hartCommandData.BitPosition, hartCommandData.BitLength, hartCommandData.Format);
                    hartCommandData.SetValue(parameterValue, WorkingCopy);
                } catch(Exception ex) {
                    UpdateInfluencedParameterState(hartCommandData, Resources.TextResources.FailedToExtractParameterValueFromResponse);
                    BusMappingLogger.LogError(ex);
                }
            }
        }

        /// <summary>
        /// A null CommunicationStatus counts as no error; only an ErrorInformation object or a
        /// non-zero status does.
        /// </summary>
        private bool IsCommunicationErrorResponse(HartTransactionResponse hartTransactionResponse) {
            if(hartTransactionResponse.ErrorInformation != null) {
                return true;
            }
            int? commStatus = hartTransactionResponse.Status.CommunicationStatus;
            if(commStatus.HasValue && commStatus.Value != 0) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A non-zero command status counts as an error when no data came back. When data did come
        /// back, it counts as an error only if no error code lists exist at all, or if the code
        /// appears in the job's list or the command's list. Any other non-zero code is mapped as a
        /// normal response.
        /// </summary>
        private bool IsCommandErrorResponse(HartTransactionResponse hartTransactionResponse, HartCommand hartCommand){
            if(hartTransactionResponse.ErrorInformation != null) {
                return false;
            }
            int? commStatus = hartTransactionResponse.Status.CommunicationStatus;
            if(commStatus.HasValue && commStatus.Value != 0) {
                return true;
            }
            int? commandStatus = hartTransactionResponse.Status.CommandStatus;
            if(commandStatus.HasValue && (commandStatus != 0 && hartTransactionResponse.CommunicationData == null)){
                return true;
            }
            if(commandStatus.HasValue && (commandStatus != 0 && hartTransactionResponse.CommunicationData != null)){
                // Communication data available, check if error response code set available
                if(_errorResponseCodes.Count == 0 && hartCommand.ErrorResponseCodes.Count == 0){
                    // error response code set not available --> no further check
                    return true;
                }
                if(_errorResponseCodes.IsErrorResponseCode(commandStatus.Value)){
                    return true;
                }
                if(hartCommand.ErrorResponseCodes.IsErrorResponseCode(commandStatus.Value)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The reverse of GetByteData: extracts bitLength bits at bitPosition in the given format,
        /// or returns null for an unlisted format.
        /// </summary>
        private object GetParameterValue(byte[] communicationData, int bitPosition, int bitLength, HartCommandDataFormat format) {
            switch(format) {
                case HartCommandDataFormat.Float:
                    return HartBusMappingConverters.ExtractFloat(communicationData, bitPosition, bitLength);
                case HartCommandDataFormat.Enum:
                    return HartBusMappingConverters.ExtractEnum(communicationData, bitPosition, bitLength);
                case HartCommandDataFormat.Bits:
                    return HartBusMappingConverters.ExtractBit(communicationData, bitPosition, bitLength);
                case HartCommandDataFormat.Signed:
                    return HartBusMappingConverters.ExtractInteger(communicationData, bitPosition, bitLength);
                case HartCommandDataFormat.Unsigned:
                    return HartBusMappingConverters.ExtractUnsignedInteger(communicationData, bitPosition, bitLength);
                case HartCommandDataFormat.PackedAscii:
                    return HartBusMappingConverters.ExtractPackedAscii(communicationData, bitPosition, bitLength);
                case HartCommandDataFormat.Latin1:
                    return HartBusMappingConverters.ExtractLatin1(communicationData, bitPosition, bitLength);
                case HartCommandDataFormat.Time:
                    return HartBusMappingConverters.ExtractTime(communicationData, bitPosition, bitLength);
                case HartCommandDataFormat.Date:
                    return HartBusMappingConverters.ExtractDate(communicationData, bitPosition, bitLength);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gives every response field the same communication error message; fields not bound to a
        /// parameter are ignored further down.
        /// </summary>
        private void UpdateInfluencedParametersState(HartCommand hartCommand, HartTransactionResponse response) {
            string message = FormatCommunicationErrorMessage(response);
            foreach(HartCommandData commandData in hartCommand.ResponseData) {
                UpdateInfluencedParameterState(commandData, message);
            }
        }

        /// <summary>
        /// Gives every response field the same message built from the command response code.
        /// </summary>
        private void UpdateInfluencedParametersState(HartCommand hartCommand, int? commandErrorCode) {
            string message = FormatCommandErrorMessage(commandErrorCode);
            foreach(HartCommandData commandData in hartCommand.ResponseData) {
                UpdateInfluencedParameterState(commandData, message);
            }
        }

        /// <summary>
        /// Has no effect without a device status parameter id; otherwise it marks that parameter
        /// insecure with the communication error text.
        /// </summary>
        private void UpdateDeviceStatusInsecureState(HartTransactionResponse response) {
            if(String.IsNullOrEmpty(DeviceStatusParameterId)) {
                return;
            }
            string message = FormatCommunicationErrorMessage(response);
            SetParameterToInsecure(DeviceStatusParameterId, message);
        }

        /// <summary>
        /// Stores the status byte only when the parameter's value type is byte. A parameter of
        /// another type is marked insecure instead. In both cases any earlier error info is
        /// cleared.
        /// </summary>
        private void UpdateDeviceStatusValue(byte deviceStatusValue) {
            if(String.IsNullOrEmpty(DeviceStatusParameterId)) {
                return;
            }
            IParameter deviceStatus = WorkingCopy.ParameterAccess.GetParameter(DeviceStatusParameterId);
            if(deviceStatus == null) {
                BusMappingLogger.LogError("Parameter device_status (ID: '" + DeviceStatusParameterId + "' is not defined in, please check OnlineDataset and OfflineDataset.");
                return;
            }
            bool isInsecure = false;
            Type type = deviceStatus.GetPropertyType(PropertyIds.Value);
            if(type != typeof(byte)) {
                // if parameter type is not a byte, its value can not be assigned to device status value
                isInsecure = true;
                BusMappingLogger.LogError("The type of parameter device_status (ID: '" + DeviceStatusParameterId + "') is '" + type.Name + "'.\r" +
                    "It should be 'byte', please check the definition in OnlineDataset and OfflineDataset.");
            } else if(deviceStatus.HasProperty(PropertyIds.Value)) {
                deviceStatus.SetProperty(PropertyIds.Value, deviceStatusValue);
            }
            if(deviceStatus.HasProperty(PropertyIds.IsInsecure)) {
                deviceStatus.SetProperty(PropertyIds.IsInsecure, isInsecure);
            }
            if(deviceStatus.HasProperty(PropertyIds.ErrorInfo)) {
                deviceStatus.SetProperty<string>(PropertyIds.ErrorInfo, null);
            }
        }

        /// <summary>
        /// Only parameter-bound fields are affected. During preread, fields that are being written
        /// keep their state. Every other field gets the error.
        /// </summary>
        private void UpdateInfluencedParameterState(HartCommandData hartCommandData, string errorInfo) {
            HartParameterCommandData hartParameterCommandData = hartCommandData as HartParameterCommandData;
            if(hartParameterCommandData == null) {
                return;
            }

            if(!_processingPrereadRequests || !IsParameterToWrite(hartParameterCommandData)){
                hartParameterCommandData.SetErrorInfo(errorInfo, WorkingCopy);
            }

            // Example: write A depends on preread B, and B's read fails. A is then marked insecure
            // with the same error and added to _parametersCanNotBeWritten, so the final round
            // skips A's write command and A's read mapping.
            if(_processingPrereadRequests && IsParameterToWrite(hartParameterCommandData) == false){
                foreach(KeyValuePair<string, IEnumerable<string>> kvp in _writeAndPrereadMapping){
                    // Writes already marked as unwritable are skipped.
                    if(_parametersCanNotBeWritten.Exists(item => item == kvp.Key)){
                        continue;
                    }
                    foreach(string prereadParameterId in kvp.Value){
                        if(prereadParameterId == hartParameterCommandData.ParameterId){
                            // the paramater belongs to an insecure write, reset its value to the original
                            SetParameterToInsecure(kvp.Key, errorInfo);
                            _parametersCanNotBeWritten.Add(kvp.Key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unknown ids are ignored, and each property is set only if the parameter has it.
        /// </summary>
        private void SetParameterToInsecure(string parameterId, string errorInfo) {
            IParameter parameter = WorkingCopy.ParameterAccess.GetParameter(parameterId);
            if(parameter != null) {
                if(parameter.HasProperty(PropertyIds.IsInsecure)) {
                    parameter.SetProperty(PropertyIds.IsInsecure, true);
                }
                if(parameter.HasProperty(PropertyIds.ErrorInfo)) {
                    parameter.SetProperty<string>(PropertyIds.ErrorInfo, errorInfo);
                }
            }
        }

        /// <summary>
        /// True only for a parameter-bound field whose id appears among the write requests.
        /// </summary>
        private bool IsParameterToWrite(HartCommandData hartCommandData){
            HartParameterCommandData hartParameterCommandData = hartCommandData as HartParameterCommandData;
            if(hartParameterCommandData == null){
                return false;
            }

            foreach(ParameterWriteRequest request in WriteRequests){
                if(hartParameterCommandData.ParameterId == request.ParameterId){
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A final round is needed if there is any read request, or if at least one write is not in
        /// the unwritable list. Example: with two writes and one of them unwritable, the result is
        /// true.
        /// </summary>
        private bool IsMoreTransactionNeeded(){
            if(ReadRequests.Any()){
                return true;
            }
            foreach(ParameterWriteRequest writeRequest in WriteRequests){
                bool failedToWrite = false;
                foreach(string parameterId in _parametersCanNotBeWritten){
                    if(writeRequest.ParameterId == parameterId){
                        failedToWrite = true;
                        break;
                    }
                }
                if(failedToWrite == false){
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True only for a parameter-bound field whose id was added to the unwritable list while
        /// preread responses were mapped.
        /// </summary>
        private bool IsParameterFailedToWrite(HartCommandData hartCommandData){
            HartParameterCommandData hartParameterCommandData = hartCommandData as HartParameterCommandData;
            if(hartParameterCommandData == null){
                return false;
            }
            foreach(string parameterId in _parametersCanNotBeWritten){
                if(hartParameterCommandData.ParameterId == parameterId){
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// When ErrorInformation is present, its message is used on its own. Otherwise a three-line
        /// text including the communication status is built; a null status adds nothing after its
        /// label.
        /// </summary>
        private string FormatCommunicationErrorMessage(HartTransactionResponse errorResponse) {
            StringBuilder builder = new StringBuilder();
            CommunicationError error = errorResponse.ErrorInformation;
            if(error != null){
                return CommunicationErrorMessageCreator.GetErrorMessage(error);
            }
            builder.AppendLine(Resources.TextResources.CommError_DeviceReported);
            builder.AppendLine(Resources.TextResources.CommError_CommunicationStatus + errorResponse.Status.CommunicationStatus);
            builder.Append(Resources.TextResources.CommError_ReferToSpecification);
            return builder.ToString();
        }

        /// <summary>
        /// Builds a three-line text with the response code; a null code adds nothing after its
        /// label.
        /// </summary>
        private string FormatCommandErrorMessage(int? commandErrorCode) {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(Resources.TextResources.CommandError_DeviceReported);
            builder.AppendLine(Resources.TextResources.CommandError_ResponseCode + commandErrorCode);
            builder.Append(Resources.TextResources.CommandError_ReferToSpecification);
            return builder.ToString();
        }

        private readonly IEnumerable<HartCommand> _hartCommands;
        private readonly HartErrorCodeList _errorResponseCodes;
        /// <summary>
        /// Write parameter id → ids of the insecure parameters that must be preread for its
        /// command; rebuilt by GetPrereadParameters.
        /// </summary>
        private readonly Dictionary<string, IEnumerable<string>> _writeAndPrereadMapping;
        /// <summary>
        /// Write parameter ids whose preread failed; filled during preread response mapping and
        /// checked when the final round is built.
        /// </summary>
        private readonly List<string> _parametersCanNotBeWritten;
        private bool _needMoreTransactions;
        private bool _processingPrereadRequests; // true, when generating transaction requests for preread
        private bool _prereadRequestsChecked;    // true, when check write/preread mapping already performed (also used to perform only once when multi-transactions are necessary)
        private int _percentTransactionsCreation; // 0 ~ 100
        /// <summary>
        /// Request GUID → the command it was built from; used first when responses are matched back
        /// to commands.
        /// </summary>
        private readonly Dictionary<string, HartCommand> _requestIdToHartCommandMappings;
    }
}
