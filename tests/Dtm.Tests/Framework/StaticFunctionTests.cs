/*
 * Checks that a static function built on DtmStaticFunctionBase can be initialized with Guid.Empty
 * and still complete a call. A FrameHost over a new Dataset supplies the root path, logger,
 * operation controller and parent channel. Its constructor reads DtmConfiguration.manifest from
 * DefaultRootPath, so the test needs that file.
 */
using System;
using Fdt;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Dtm.Functions;
using Fdt.Dtm.Network;
using Fdt.Frame.Storage;
using Frame;
using SydaRio.DtmManager.StaticFunction;
using Xunit;

namespace Dtm.Tests.Framework
{
    public class StaticFunctionTests
    {
        /// <summary>
        /// Execute sets an empty FunctionResult at once and ignores the id, the arguments, the
        /// progress callback and the cancellation token, so only the base class's Begin/End
        /// handling is exercised.
        /// </summary>
        private class EchoFunction : DtmStaticFunctionBase
        {
            public EchoFunction() : base(DtmOperationExecutionType.Sequentially) { }

            protected override void Execute(ManualDtmOperation<FunctionResult> operation, DtmOperationCancellationToken cancellationToken, int functionId, FdtList<FunctionArgument> arguments, ProgressCallback progress)
            {
                operation.SetResult(new FunctionResult());
            }
        }

        [Fact]
        public void StaticFunctionRunsWhenTheFrameHasNoTagForIt()
        {
            var host = new FrameHost(new Dataset());
            var function = new EchoFunction();
            function.Initialize(Guid.Empty, host.DtmRootPath, host.Logger, host.DtmOperation, host.ParentCommunicationChannel, new AddressInfo(), new FdtList<NetworkDataItem>());

            // BeginExecute gets null progress, callback and state, and EndExecute is called on its
            // IAsyncResult right away; the assertion only needs a non-null result, which
            // EchoFunction always sets.
            Assert.NotNull(function.EndExecute(function.BeginExecute(1, new FdtList<FunctionArgument>(), null, null, null)));
        }
    }
}
