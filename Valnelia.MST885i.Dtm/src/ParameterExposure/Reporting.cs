using System;
using System.Collections.Generic;
using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Infrastructure;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Dtm.Infrastructure.Proxies;
using Fdt.Dtm.Reporting;
using SydaRio.DtmManager.FdtIntegration;
using SydaRio.DtmManager.ParameterExposure.Reporting;
using SydaRio.DtmManager.Parameter;

namespace Valnelia.MST885i.Dtm.ParameterExposure
{
    /// <summary>
    /// Publishes two executable reports, offline and online parameters, generated synchronously.
    /// </summary>
    public class Reporting : ReportingBase
    {
        public Reporting(DeviceModelBase deviceModel)
            : base(deviceModel, DtmOperationExecutionType.Synchronous)
        {
        }

        /// <summary>
        /// Creates the complete reporting structure and adds all contained reports.
        /// </summary>
        protected override void InitializeReportInfo()
        {
            // Report ids start at 1 and increase by one per report; the function ids 5 and 6 must
            // match those handled in UserInterfaceConnector.CreateMessageHandler.
            int reportId = 1;
            int linkedFunctionId = 5; // offline configuration report
            this.CreateExecuteReport(this.DeviceModel.OfflineDataset, linkedFunctionId, false, reportId);

            reportId++;
            linkedFunctionId = 6; // online parameters report
            this.CreateExecuteReport(this.DeviceModel.OnlineDataset, linkedFunctionId, true, reportId);
        }

        /// <summary>
        /// Creates the layout for a given report.
        /// </summary>
        /// <param name="parameterModel">The <see cref="ParameterModelCore"/>.</param>
        /// <param name="linkedFunctionId">The function id.</param>
        /// <param name="containsOnlineData">Indicates whether the report contains online data.</param>
        /// <param name="reportId">The report id.</param>
        private void CreateExecuteReport(ParameterModelCore parameterModel, int linkedFunctionId, bool containsOnlineData, int reportId)
        {
            // Name and description depend on the function id alone, so any id other than 6 is
            // labelled as an offline report.
            string reportName = linkedFunctionId == 6 ? "Online parameters" : "Offline parameters";
            string reportDescription = linkedFunctionId == 6 ? "Online parameters report" : "Offline parameters report";

            // Each report works on its own working copy of the dataset, so report generation does
            // not change the live parameter model.
            ExecutableReportInfo executableReportInfo = new ExecutableReportInfo(reportId, this.C(reportName), containsOnlineData, parameterModel.CreateWorkingCopy());

            executableReportInfo.LinkedFunctionId = linkedFunctionId;
            executableReportInfo.DescriptionToken = this.C(reportDescription);

            IEnumerable<PageParametersGroupInfo> layout = this.CreateUiLayout(reportId);

            // CreateUiLayout currently returns null, so the report gets no page groups and only
            // its columns are defined.
            if (layout != null)
            {
                foreach (var pageParametersGroupInfo in layout)
                {
                    executableReportInfo.AddPageParametersGroupInfo(pageParametersGroupInfo);
                }
            }

            // Column order defines the report layout: parameter, value, unit, with widths 2, 17
            // and 3.
            executableReportInfo.AddColumn(2, this.T("Parameter"));
            executableReportInfo.AddColumn(17, this.T("Value"));
            executableReportInfo.AddColumn(3, this.T("Unit"));

            // A null first argument adds the report without a parent entry.
            this.AddExecutableReport(null, executableReportInfo);
        }

        /// <summary>
        /// Creates the user interface structure of the report.
        /// </summary>
        /// <param name="reportId">The report id.</param>
        /// <returns>An enumerable list of parameters and parameter groups with the ui structure.</returns>
        private IEnumerable<PageParametersGroupInfo> CreateUiLayout(int reportId)
        {
            return null;
        }

        /// <summary>
        /// Creates an instance of the <see cref="SydaRio.DtmManager.Parameter.DefaultParameterPropertyMapper"/> class.
        /// </summary>
        /// <returns>An instance of the <see cref="SydaRio.DtmManager.Parameter.DefaultParameterPropertyMapper"/> class.</returns>
        protected override global::SydaRio.DtmManager.IParameterPropertyMapper CreateParameterPropertyMapper()
        {
            // Parameter properties are mapped using the device model's resources and its current
            // culture, so report text follows that culture.
            return new DefaultParameterPropertyMapper(this.DeviceModel.ResourceProvider, this.DeviceModel.CurrentCulture);
        }

        protected override void GenerateReport(ManualDtmOperation<string> operation, int reportId, Uri directoryPath, DtmOperationCancellationToken cancel, Fdt.ProgressCallback progress, object asyncState)
        {
            base.GenerateReport(operation, reportId, directoryPath, cancel, progress, asyncState);
        }
    }
}
