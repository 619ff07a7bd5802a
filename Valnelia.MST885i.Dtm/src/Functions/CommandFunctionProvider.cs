/*
 * Plugs the device's command functions into the shared command-function base. The constructor
 * passes the device model and selects the synchronous execution type.
 */
using Fdt;
using Fdt.Dtm.CommonComponent.Infrastructure;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using SydaRio.DtmManager.FdtIntegration;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.Functions;
using Fdt.Dtm.Infrastructure.Proxies;

namespace Valnelia.MST885i.Dtm.Functions
{
    public class CommandFunctionProvider : CommandFunctionBase
    {
        public CommandFunctionProvider(DeviceModelBase deviceModel) : base(deviceModel, DtmOperationExecutionType.Synchronous)
        { }

        /// <summary>
        /// Called with the function id, its argument list and a progress callback, and answers
        /// through the operation's FunctionResult; the body adds no handling of its own.
        /// </summary>
        protected override void ExecuteCommand(ManualDtmOperation<FunctionResult> operation, DtmOperationCancellationToken token, int functionId, FdtList<FunctionArgument> parameters, Fdt.ProgressCallback progress)
        {
        }
    }
}
