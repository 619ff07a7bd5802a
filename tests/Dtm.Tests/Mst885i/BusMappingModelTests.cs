/*
 * Checks that the bus mapping has a HART read command for every parameter the online dataset marks
 * as readable. The test starts a frame host on a new dataset to get the device model, builds the
 * mapping, and then compares the readable parameter ids against the ids in the response data of
 * the read commands.
 */
using System.Collections.Generic;
using System.Linq;
using Fdt.Frame.Storage;
using Frame;
using SydaRio.DtmManager.Communication.Hart;
using SydaRio.DtmManager.FdtIntegration;
using SydaRio.DtmManager.Parameter.Types;
using Valnelia.MST885i.Dtm.Communication;
using Xunit;

namespace Dtm.Tests.Mst885i
{
    public class BusMappingModelTests
    {
        /// <summary>
        /// Subclass that exposes the mapping's HartCommands so the test can inspect them.
        /// </summary>
        private class Probe : BusMappingModel
        {
            public IEnumerable<HartCommand> Commands => HartCommands;
        }

        [Fact]
        public void EveryParameterTheBusMappingReadsHasAReadCommand()
        {
            var model = (DeviceModelBase)new FrameHost(new Dataset()).Start(DatasetState.Create);
            var mapping = new Probe();
            mapping.SetupBusMapping();

            List<string> readable = model.OnlineDataset.ParameterAccess.AllParameters
                .Where(p => p.TryGetValue(PropertyIds.IsReadable, true)).Select(p => p.Id).ToList();
            // A parameter counts as covered only if a Read command lists it in its response data,
            // so write commands do not count.
            List<string> missing = readable.Where(id => !mapping.Commands.Any(c => c.CommandType == CommandType.Read
                && c.ResponseData.OfType<HartParameterCommandData>().Any(d => d.ParameterId == id))).ToList();

            // Guards against a pass where nothing is checked: with no readable parameters, missing
            // would be empty anyway.
            Assert.NotEmpty(readable);
            Assert.Empty(missing);
        }
    }
}
