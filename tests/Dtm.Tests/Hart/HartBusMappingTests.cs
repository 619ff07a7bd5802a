/*
 * Tests the HART bus mapping against a six-parameter model. Command 130 reads and command 131
 * writes five of the parameters packed into one 17-byte frame, and the response's device status
 * byte lands in status. A job built from read or write ids creates the transactions and then maps
 * the responses back into the working copy. The tests check that each data format decodes and
 * encodes, and that a response code or a failed transaction marks the parameter insecure with an
 * error text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fdt;
using Fdt.Communication;
using Fdt.Communication.Hart;
using SydaRio.DtmManager.Communication;
using SydaRio.DtmManager.Communication.BusMapping;
using SydaRio.DtmManager.Communication.Hart;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter;
using SydaRio.DtmManager.Parameter.ParameterAccess;
using SydaRio.DtmManager.Parameter.Rules;
using SydaRio.DtmManager.Parameter.Types;
using Xunit;

namespace Dtm.Tests.Hart
{
    public class HartTestModel : OnlineParameterModel
    {
        public HartTestModel()
        {
            // One empty token is used for every token argument, since the tests look only at
            // values and states.
            var t = new ResourceToken(string.Empty);
            AddFloatParameter("pv", t, 0f, t, true, true, true, true, false);
            // unit allows only codes 32 and 35. The read test decodes 32 and the write test
            // encodes 35.
            AddEnumParameter("unit", t, new List<EnumerationEntry> { new EnumerationEntry(32, t), new EnumerationEntry(35, t) }, new EnumerationEntry(35, t), t, true, true, true, true, false);
            AddUIntParameter("count", t, 0u, t, true, true, true, true, false);
            AddStringParameter("tag", t, "", t, true, true, true, true, false);
            AddDateTimeParameter("date", t, new DateTime(2000, 1, 1), t, true, true, true, true, false);
            // No command carries status. SetDeviceStatusParameter makes it the target of each
            // response's device status byte.
            AddByteParameter("status", t, 0, t, false, true, false, true, false);
            ApplyDefaultValues();
        }
    }

    /// <summary>Command 130 reads and 131 writes: float, enumeration, 24-bit unsigned, packed ASCII, date.</summary>
    public class TestBusMapping : HartBusMappingModel
    {
        public override void SetupBusMapping()
        {
            var read = new HartCommand(130, CommandType.Read);
            var write = new HartCommand(131, CommandType.Write);
            // The same layout goes into the read response, the write request and the write
            // response. A write request therefore carries all five values even when only one id is
            // asked for.
            foreach (var data in new[] { read.ResponseData, write.RequestData, write.ResponseData })
            {
                // Offsets and lengths are in bits: a 32-bit float, an 8-bit enum, 24 bits
                // unsigned, 48 bits of packed ASCII (eight 6-bit characters) and a 24-bit date.
                // That makes 136 bits, or the 17 bytes of DeviceData.
                data.Add(new HartParameterCommandData(0, 32, HartCommandDataFormat.Float, "pv"));
                data.Add(new HartParameterCommandData(32, 8, HartCommandDataFormat.Enum, "unit"));
                data.Add(new HartParameterCommandData(40, 24, HartCommandDataFormat.Unsigned, "count"));
                data.Add(new HartParameterCommandData(64, 48, HartCommandDataFormat.PackedAscii, "tag"));
                data.Add(new HartParameterCommandData(112, 24, HartCommandDataFormat.Date, "date"));
            }
            HartCommands.Add(read);
            HartCommands.Add(write);
            SetDeviceStatusParameter("status");
        }
    }

    public class HartBusMappingTests
    {
        // 21.5f | 32 | 123456 | "PT-100" | 15.03.2024
        private static readonly byte[] DeviceData = { 0x41, 0xAC, 0x00, 0x00, 0x20, 0x01, 0xE2, 0x40, 0x41, 0x4B, 0x71, 0xC3, 0x08, 0x20, 0x0F, 0x03, 0x7C };

        /// <summary>
        /// Sets up a fresh mapping and builds a job for the given read and write ids against the
        /// copy. The logger writes under a temp folder, and the last two init arguments are left
        /// null.
        /// </summary>
        private static BusMappingJobBase Job(IWorkingCopy copy, string[] reads, string[] writes)
        {
            var mapping = new TestBusMapping();
            mapping.SetupBusMapping();
            return mapping.CreateBusMappingJob(new BusMappingJobBasicInitData(
                reads.Select(id => new ParameterReadRequest { ParameterId = id }).ToList().AsReadOnly(),
                writes.Select(id => new ParameterWriteRequest { ParameterId = id }).ToList().AsReadOnly(),
                copy, mapping.CreateBusMappingLogger(Path.Combine(Path.GetTempPath(), "DtmTests", "FDT", "DTMS", "DTM1"), Guid.Empty), null, null));
        }

        /// <summary>
        /// Builds a device answer that copies the request's Id and command number. The default
        /// device status is 0x40, which the read test expects to find in status.
        /// </summary>
        private static HartTransactionResponse Answer(TransactionRequest request, byte[] data, int commandStatus = 0, int deviceStatus = 0x40)
        {
            var response = new HartTransactionResponse(((HartTransactionRequest)request).CommandNumber) { Id = request.Id, CommunicationData = data };
            response.Status.CommandStatus = commandStatus;
            response.Status.DeviceStatus = deviceStatus;
            return response;
        }

        private static T Property<T>(IWorkingCopy copy, string id, ushort property = PropertyIds.Value)
        {
            return copy.ParameterAccess.GetParameter(id).GetProperty<T>(property);
        }

        [Fact]
        public void ReadTurnsTheResponseBytesIntoValues()
        {
            // A copy taken from the physical device is the target for values read from it.
            IWorkingCopy copy = new HartTestModel().CreateWorkingCopy(ValueSource.PhysicalDevice);
            BusMappingJobBase job = Job(copy, new[] { "pv", "unit", "count", "tag", "date" }, new string[0]);

            // All five reads fit in command 130, so exactly one request is made and no further
            // transaction is needed.
            FdtList<TransactionRequest> requests = job.CreateCommunicationRequests();
            var request = (HartTransactionRequest)requests.Single();
            Assert.Equal(130, request.CommandNumber);
            Assert.False(job.NeedMoreTransactions);

            job.MapCommunicationResponses(new FdtList<TransactionResponse> { Answer(request, DeviceData) }, requests);
            // By the layout, bytes 0–3 give pv, byte 4 unit, bytes 5–7 count, bytes 8–13 tag and
            // bytes 14–16 date, matching the values noted above DeviceData.
            Assert.Equal(21.5f, Property<float>(copy, "pv"));
            Assert.Equal(32, Property<int>(copy, "unit"));
            Assert.Equal(123456u, Property<uint>(copy, "count"));
            Assert.Equal("PT-100", Property<string>(copy, "tag"));
            Assert.Equal(new DateTime(2024, 3, 15), Property<DateTime>(copy, "date"));
            // status was read by no command; it holds the 0x40 device status that Answer put in
            // the response.
            Assert.Equal(0x40, Property<byte>(copy, "status"));
            // A good read is expected to leave the filled parameters not insecure.
            Assert.False(Property<bool>(copy, "pv", PropertyIds.IsInsecure));
        }

        [Fact]
        public void WriteBuildsTheRequestBytesFromTheValues()
        {
            IWorkingCopy copy = new HartTestModel().CreateWorkingCopy(ValueSource.UserInterface);
            IParameterAccess access = copy.ParameterAccess;
            access.GetParameter("pv").SetProperty(PropertyIds.Value, 1.5f);
            access.GetParameter("unit").SetProperty(PropertyIds.Value, 35);
            access.GetParameter("count").SetProperty(PropertyIds.Value, 0x010203u);
            access.GetParameter("tag").SetProperty(PropertyIds.Value, "ab");
            access.GetParameter("date").SetProperty(PropertyIds.Value, new DateTime(2023, 12, 31));
            // Each value the frame carries is marked not insecure before the job is built.
            foreach (string id in new[] { "pv", "unit", "count", "tag", "date" })
                access.GetParameter(id).SetProperty(PropertyIds.IsInsecure, false);

            // Only pv is asked for, yet the request holds all five values, because command 131's
            // request layout carries them all.
            var request = (HartTransactionRequest)Job(copy, new string[0], new[] { "pv" }).CreateCommunicationRequests().Single();

            Assert.Equal(131, request.CommandNumber);
            // 1.5f fills bytes 0–3, 35 gives 23, and 0x010203 is written high byte first as
            // 01-02-03. "ab" takes the six packed-ASCII bytes. 31.12.2023 ends the frame as
            // 1F-0C-7B: day 31, month 12, and 2023 − 1900 = 123.
            Assert.Equal("3F-C0-00-00-23-01-02-03-04-28-20-82-08-20-1F-0C-7B", BitConverter.ToString(request.CommunicationData));
        }

        [Fact]
        public void ErrorResponseCodeMarksTheParameterWithItsError()
        {
            IWorkingCopy copy = new HartTestModel().CreateWorkingCopy(ValueSource.PhysicalDevice);
            BusMappingJobBase job = Job(copy, new[] { "pv" }, new string[0]);
            FdtList<TransactionRequest> requests = job.CreateCommunicationRequests();

            // Response code 16 arrives with no data. pv is expected to be marked insecure, while
            // the device status 0x10 is still stored.
            job.MapCommunicationResponses(new FdtList<TransactionResponse> { Answer(requests[0], null, commandStatus: 16, deviceStatus: 0x10) }, requests);

            Assert.True(Property<bool>(copy, "pv", PropertyIds.IsInsecure));
            // The text holds the code written directly after "HART Response Code", with no space
            // between them.
            Assert.Contains("HART Response Code16", Property<string>(copy, "pv", PropertyIds.ErrorInfo));
            Assert.Equal(0x10, Property<byte>(copy, "status"));
        }

        [Fact]
        public void FailedTransactionEndsTheJobWithItsError()
        {
            IWorkingCopy copy = new HartTestModel().CreateWorkingCopy(ValueSource.PhysicalDevice);
            BusMappingJobBase job = Job(copy, new[] { "pv" }, new string[0]);
            FdtList<TransactionRequest> requests = job.CreateCommunicationRequests();
            // A transaction that failed carries only ErrorInformation and no data.
            var failed = new HartTransactionResponse(130) { Id = requests[0].Id, ErrorInformation = new CommunicationError(CommunicationErrors.E_Timeout, "no answer") };

            job.MapCommunicationResponses(new FdtList<TransactionResponse> { failed }, requests);

            // The failure ends the job, and pv takes the communication error's text as its
            // ErrorInfo.
            Assert.False(job.NeedMoreTransactions);
            Assert.True(Property<bool>(copy, "pv", PropertyIds.IsInsecure));
            Assert.Contains("no answer", Property<string>(copy, "pv", PropertyIds.ErrorInfo));
        }
    }
}
