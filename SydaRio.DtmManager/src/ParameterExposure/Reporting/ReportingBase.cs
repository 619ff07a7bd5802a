namespace SydaRio.DtmManager.ParameterExposure.Reporting
{
    using Fdt;
    using Fdt.Dtm;
    using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
    using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
    using Fdt.Dtm.Reporting;
    using SydaRio.DtmManager.FdtIntegration;
    using SydaRio.DtmManager.Globalization;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using System.Globalization;
    using SydaRio.DtmManager.Parameter;
    using SydaRio.DtmManager.Parameter.Types;
    using SydaRio.DtmManager.Communication;
    using SydaRio.DtmManager.Parameter.Exceptions;
    using SydaRio.DtmManager.Parameter.ParameterAccess;

    /// <summary>
    /// This is a base class for reporting for our device DTMs
    /// </summary>
    public abstract class ReportingBase : IReporting
    {
        #region Constants

        private const string DefaultLabel = "(No Label)";

        /// <summary>
        /// The percentage used in progress calculations for the communication operations
        /// </summary>
        private const int CommunicationProgressPercentage = 50;

        /// <summary>
        /// The property id (PropertyIds.IsInsecure) that marks a value the device has not confirmed
        /// </summary>
        private const ushort CommunicationSecuredPropertyId = 6;

        #endregion

        private readonly DeviceModelBase _deviceModel;
        private readonly DtmOperationExecutionType _operationExecutionType;
        private ReportInfo _reportInfo;

        /// <summary>
        /// Stores the report document generators for specific reports
        /// </summary>
        private Dictionary<int, IReportDocumentGenerator> _reportDocumentGenerators;

        /// <summary>
        /// Stores relevant <see cref="ExecutableReportInfo"/>s
        /// </summary>
        private List<ExecutableReportInfo> _executableReportInfoList;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportingBase"/> class
        /// </summary>
        /// <param name="deviceModel">The DTM component as a base for reporting</param>
        /// <param name="operationExecutionType">The execution type of operations at the DTM component</param>
        protected ReportingBase(DeviceModelBase deviceModel, DtmOperationExecutionType operationExecutionType)
        {
            this._deviceModel = deviceModel;
            this._operationExecutionType = operationExecutionType;
        }

        /// <summary>
        /// Begins generation of a report
        /// </summary>
        /// <param name="reportId">The id of the specific report requested</param>
        /// <param name="directoryPath">The (absolute) file system path where the report shall be stored</param>
        /// <param name="progress">A callback method used to indicate the report generation progress</param>
        /// <param name="callback">A callback method to be called when the operation has finished</param>
        /// <param name="asyncState">A state object that can be passed to the <paramref name="callback"/> method</param>
        /// <returns>An <see cref="IAsyncResult"/> object that refers to the asynchronous report generation operation</returns>
        public IAsyncResult BeginGenerateReport(int reportId, Uri directoryPath, ProgressCallback progress, AsyncCallback callback, object asyncState)
        {
            ManualDtmOperation<string> operation = new ManualDtmOperation<string>("GenerateReport", (op, cancel) =>
            {
                // Waits for the dataset inside the operation body, so a caller of
                // BeginGenerateReport is not blocked by this wait unless the execution type runs
                // the operation on the calling thread.
                DeviceModel.WaitForInitializingDataset();

                this.GenerateReport(op, reportId, directoryPath, cancel, progress, asyncState);
            }, callback, asyncState);

            _deviceModel.DtmComponent.DtmOperation.Start(operation, this._operationExecutionType);

            return operation;
        }

        /// <summary>
        /// Cancels the report generation process
        /// </summary>
        /// <param name="asyncResult">The <see cref="IAsyncResult"/> object that refers to the <see cref="IReporting.BeginGenerateReport"/> operation to be cancelled</param>
        public void CancelGenerateReport(IAsyncResult asyncResult)
        {
            // Only operations returned by BeginGenerateReport can be cancelled; any other
            // IAsyncResult is rejected. Cancel only signals the token, so the run stops at the
            // next check of the token.
            if (asyncResult is ManualDtmOperation<string> operation)
            {
                operation.Cancel();
            }
            else
            {
                throw new ArgumentException(@"Could not interpret the asynchronous result.", nameof(asyncResult));
            }
        }

        /// <summary>
        /// Gets the generated report document URL
        /// </summary>
        /// <param name="asyncResult">The <see cref="IAsyncResult"/> object returned by the <see cref="IReporting.BeginGenerateReport"/> method</param>
        /// <returns>The <see cref="string"/> document name without save directory path</returns>
        public string EndGenerateReport(IAsyncResult asyncResult)
        {
            return DtmOperation<string>.End(asyncResult);
        }

        /// <summary>
        /// Gets the available reports information
        /// </summary>
        /// <remarks>This property returns lazy-created information</remarks>
        public ReportInfo Reports
        {
            get
            {
                // The report tree, the generator map and the report-info list are created together
                // on first access, and InitializeReportInfo fills them through AddReportGroup and
                // AddExecutableReport; those helpers and GenerateReport depend on these
                // collections, so Reports must have been read at least once before a report is
                // generated.
                if (this._reportInfo == null)
                {
                    this._reportInfo = new ReportInfo();
                    this._reportInfo.AvailableReports = new FdtList<ReportItem>();
                    this._reportDocumentGenerators = new Dictionary<int, IReportDocumentGenerator>();
                    this._executableReportInfoList = new List<ExecutableReportInfo>();
                    // The dataset must finish initializing before derived classes build the tree,
                    // because labels are translated and parameters may be looked up during
                    // InitializeReportInfo.
                    DeviceModel.WaitForInitializingDataset();

                    this.InitializeReportInfo();
                }

                return this._reportInfo;
            }
        }

        /// <summary>
        /// Gets the device DTM component object
        /// </summary>
        protected DeviceModelBase DeviceModel => _deviceModel;

        #region Protectd methods

        /// <summary>
        /// When overridden in a derived class, creates a custom report document generator
        /// </summary>
        /// <returns>An <see cref="IReportDocumentGenerator"/> object</returns>
        protected virtual IReportDocumentGenerator CreateReportDocumentGenerator()
        {
            return new DefaultReportDocumentGenerator(DeviceModel.CurrentCulture, DeviceModel.ResourceProvider, CreateParameterPropertyMapper());
        }

        /// <summary>
        /// When overridden in a derived class, creates the parameter property mapper
        /// </summary>
        /// <returns>An <see cref="IParameterPropertyMapper"/> object</returns>
        protected abstract IParameterPropertyMapper CreateParameterPropertyMapper();

        /// <summary>
        /// When overridden in a derived class, initializes the information to be reported here.
        /// </summary>
        protected abstract void InitializeReportInfo();

        /// <summary>
        /// Adds a report group to the list of available reports information
        /// </summary>
        /// <param name="parent">The parent container for reports information, or null for the root (top-level) container</param>
        /// <param name="labelToken">The <see cref="ResourceToken"/> that points to the value to be translated to a label for the report group</param>
        /// <returns>The new <see cref="ReportGroup"/> object being added here</returns>
        protected ReportGroup AddReportGroup(ReportGroup parent, ResourceToken labelToken)
        {
            // The description is a constant token for the empty string, so the group gets no real
            // description text.
            return this.AddReportGroup(parent, labelToken, C(string.Empty));
        }

        /// <summary>
        /// Adds a report group to the list of available reports information
        /// </summary>
        /// <param name="parent">The parent container for reports information, or null for the root (top-level) container</param>
        /// <param name="labelToken">The <see cref="ResourceToken"/> that points to the value to be translated to a label for the report group</param>
        /// <param name="descriptionToken">The <see cref="ResourceToken"/> that points to the value to be translated to a description for the report group</param>
        /// <returns>The new <see cref="ReportGroup"/> object being added here</returns>
        protected ReportGroup AddReportGroup(ReportGroup parent, ResourceToken labelToken, ResourceToken descriptionToken)
        {
            if (labelToken == null)
            {
                throw new ArgumentNullException(nameof(labelToken));
            }

            if (descriptionToken == null)
            {
                throw new ArgumentNullException(nameof(descriptionToken));
            }

            // An empty or missing translation falls back to "(No Label)" so every entry in the
            // tree shows some text; the description gets no such fallback.
            string label = DeviceModel.TranslateToken(labelToken);
            if (string.IsNullOrEmpty(label))
            {
                label = DefaultLabel;
            }

            ReportGroup reportGroup = new ReportGroup
            {
                Label = label,
                Description = DeviceModel.TranslateToken(descriptionToken),
                ReportItems = new FdtList<ReportItem>()
            };

            // A null parent places the item at the top level of AvailableReports; otherwise it is
            // nested under the given group.
            if (parent is not null)
            {
                parent.ReportItems.Add(reportGroup);
            }
            else
            {
                this._reportInfo.AvailableReports.Add(reportGroup);
            }

            return reportGroup;
        }

        /// <summary>
        /// Adds an executable report to the list of available reports information by specify an IReportDocumentGenerator
        /// </summary>
        /// <param name="parent">The parent container for reports information, or null for the root (top-level) container</param>
        /// <param name="executableReportInfo">The new <see cref="ExecutableReportInfo"/> object being added here</param>
        /// <param name="customReportDocumentGenerator">A <see cref="IReportDocumentGenerator"/> object</param>
        protected void AddExecutableReport(ReportGroup parent, ExecutableReportInfo executableReportInfo, IReportDocumentGenerator customReportDocumentGenerator)
        {
            if (executableReportInfo == null)
            {
                throw new ArgumentNullException(nameof(executableReportInfo));
            }

            if (customReportDocumentGenerator == null)
            {
                throw new ArgumentNullException(nameof(customReportDocumentGenerator));
            }

            // The report info is registered before the generator, so a duplicate id throws from
            // AddExecutableReportInfo and leaves both collections and the visible tree unchanged.
            this.AddExecutableReportInfo(executableReportInfo);
            this.AddReportDocumentsGenerator(executableReportInfo.ReportId, customReportDocumentGenerator);

            string label = DeviceModel.TranslateToken(executableReportInfo.LabelToken);
            if (string.IsNullOrEmpty(label))
            {
                label = DefaultLabel;
            }

            ExecutableReport report = new ExecutableReport
            {
                ReportId = executableReportInfo.ReportId,
                Label = label,
                ContainsOnlineData = executableReportInfo.ContainsOnlineData,
                Description = DeviceModel.TranslateToken(executableReportInfo.DescriptionToken),
                LinkedFunctionId = executableReportInfo.LinkedFunctionId,
                ApplicationId = executableReportInfo.ApplicationId
            };

            if (parent is not null)
            {
                parent.ReportItems.Add(report);
            }
            else
            {
                this._reportInfo.AvailableReports.Add(report);
            }
        }

        /// <summary>
        /// Adds an executable report to the list of available reports information
        /// </summary>
        /// <param name="parent">The parent container for reports information, or null for the root (top-level) container</param>
        /// <param name="executableReportInfo">The new <see cref="ExecutableReportInfo"/> object being added here</param>
        protected void AddExecutableReport(ReportGroup parent, ExecutableReportInfo executableReportInfo)
        {
            if (executableReportInfo == null)
            {
                throw new ArgumentNullException(nameof(executableReportInfo));
            }

            this.AddExecutableReportInfo(executableReportInfo);
            // Each report gets its own default generator instance, so the map always holds a
            // separate generator per report id.
            this.AddReportDocumentsGenerator(executableReportInfo.ReportId, CreateReportDocumentGenerator());

            string label = DeviceModel.TranslateToken(executableReportInfo.LabelToken);
            if (string.IsNullOrEmpty(label))
            {
                label = DefaultLabel;
            }

            ExecutableReport report = new ExecutableReport
            {
                ReportId = executableReportInfo.ReportId,
                Label = label,
                ContainsOnlineData = executableReportInfo.ContainsOnlineData,
                Description = DeviceModel.TranslateToken(executableReportInfo.DescriptionToken),
                LinkedFunctionId = executableReportInfo.LinkedFunctionId,
                ApplicationId = executableReportInfo.ApplicationId
            };

            if (parent is not null)
            {
                parent.ReportItems.Add(report);
            }
            else
            {
                this._reportInfo.AvailableReports.Add(report);
            }
        }

        /// <summary>
        /// Generates a report document (see <see cref="IReporting.BeginGenerateReport"/>)
        /// </summary>
        /// <param name="operation">The <see cref="DtmOperation"/> object that represents this operation</param>
        /// <param name="reportId">The id of the specific report requested</param>
        /// <param name="directoryPath">The (absolute) file system path where the report shall be stored</param>
        /// <param name="cancellationToken">The <see cref="DtmOperationCancellationToken"/> to be used to determine whether the operation shall be cancelled</param>
        /// <param name="progress">A callback method used to indicate the report generation progress</param>
        /// <param name="asyncState">A state object that can be passed to the <paramref name="progress"/> method</param>
        protected virtual void GenerateReport(ManualDtmOperation<string> operation, int reportId, Uri directoryPath, DtmOperationCancellationToken cancellationToken, ProgressCallback progress, object asyncState)
        {
            // The default name is a fresh GUID so repeated runs never overwrite each other; a
            // report that supplies its own non-empty FileName replaces it and is overwritten on
            // every run.
            string fileName = Guid.NewGuid() + ".html";

            try
            {
                progress?.Invoke(new ProgressInfo(0), asyncState);

                IReportDocumentGenerator reportDocumentGenerator = GetReportDocumentGenerator(reportId);
                ExecutableReportInfo executableReportInfo = GetExecutableReportInfo(reportId);

                if (reportDocumentGenerator == null || executableReportInfo == null)
                {
                    throw new ArgumentException("reportDocumentGenerator is null");
                }

                cancellationToken.ThrowIfCancellationRequested();

                if (!string.IsNullOrEmpty(executableReportInfo.FileName))
                {
                    fileName = executableReportInfo.FileName;
                }

                // Reading from the device happens before document generation so the document is
                // built from the freshly read values; any failure while reading is only logged, so
                // the report is still written from the values already in the working copy.
                TryReadParametersFromDevice(progress, asyncState, executableReportInfo);

                // The generator's progress is passed through unscaled, while the communication
                // phase is scaled to at most 50, so the reported percentage can drop back after
                // the read step when the generator starts again from a low value.
                string htmlContent = reportDocumentGenerator.GenerateReportDocument(executableReportInfo, cancellationToken, (progressInfo, async) => MapProgress(progressInfo, async, progress)
                );

                // The file lands in the local path of the given Uri; an existing file with the
                // same name is replaced.
                File.WriteAllText(Path.Combine(directoryPath.LocalPath, fileName), htmlContent);
                // Only the bare file name is the result, without the directory, matching what
                // EndGenerateReport is documented to return.
                operation.SetResult(fileName);
            }
            catch (Exception ex)
            {
                operation.SetException(ex);
            }
        }

        /// <summary>
        /// Maps the progress info and calls the progress callback
        /// </summary>
        private void MapProgress(ProgressInfo progressInfo, object asyncState, ProgressCallback progress)
        {
            if (progress is null)
            {
                return;
            }

            progress(progressInfo, asyncState);
        }

        /// <summary>
        /// Reads the parameters from the device and calls the progress callback
        /// </summary>
        private void ReadParametersFromDevice(ProgressCallback progressCallback, object asyncState, IWorkingCopy workingCopy, List<string> parameterIds)
        {
            // Runs with the default execution type and no extra argument, and EndExecute blocks
            // until all reads are done, so the read completes before generation continues.
            CommunicationJob job = new CommunicationJob(_deviceModel, workingCopy, default(DtmOperationExecutionType), null);
            foreach (string parameterId in parameterIds)
            {
                job.AddReadRequest(new ParameterReadRequest { ParameterId = parameterId, });
            }

            try
            {
                IAsyncResult result = job.BeginExecute(null, (progressinfo, asyncstate) => ReadDataJobProgress(progressinfo, asyncstate, progressCallback), asyncState);
                job.EndExecute(result);
            }
            catch (ParameterNotFoundException ex)
            {
                _deviceModel.DtmComponent.Logger.LogError(this, ex, $"Can't find parameter \"{ex.ParameterId}\" in OnlineDataset.");
            }
            catch (Exception ex)
            {
                _deviceModel.DtmComponent.Logger.LogError(this, ex, "An exception be thrown while trying read data from device.");
            }
        }

        /// <summary>
        /// Maps the progress info and calls the progress callback
        /// </summary>
        private void ReadDataJobProgress(ProgressInfo progressInfo, object asyncState, ProgressCallback progressCallback)
        {
            // 50 %: Weight (relative share of total execution time) of communication operation
            ProgressInfo convertedProgressInfo = new ProgressInfo(progressInfo.PercentComplete * CommunicationProgressPercentage / 100);

            if (progressCallback is null)
            {
                return;
            }

            progressCallback(convertedProgressInfo, asyncState);
        }

        /// <summary>
        /// Determines, whether secure parameters are part of <paramref name="parameterIds"/>.
        /// </summary>
        /// <param name="workingCopy">Current working copy</param>
        /// <param name="parameterIds">Parameter Ids for report</param>
        /// <returns>True, if parameters are secure.</returns>
        private bool AreSecureParameters(IWorkingCopy workingCopy, List<string> parameterIds)
        {
            foreach (string id in parameterIds)
            {
                // Every id must resolve in the working copy; the result is used without a null
                // check.
                IParameter parameter = workingCopy.ParameterAccess.GetParameter(id);

                // One parameter with property 6 set (insecure) is enough to read the whole report.
                if (parameter.HasProperty(CommunicationSecuredPropertyId) && parameter.GetProperty<bool>(CommunicationSecuredPropertyId))
                {
                    return false;
                }
            }

            return true;
        }

        private bool ReadingParameterNeeded(IWorkingCopy workingCopy, List<string> parameterIds)
        {
            // Reading is skipped when all parameters are secure or the device is offline; in both
            // cases the report uses the current working-copy values.
            if (AreSecureParameters(workingCopy, parameterIds))
            {
                return false;
            }

            if (!IsDtmOnline())
            {
                return false;
            }

            return true;
        }

        private bool IsDtmOnline()
        {
            return _deviceModel.CommunicationProvider.IsDtmOnline();
        }

        private void TryReadParametersFromDevice(ProgressCallback progress, object asyncState, ExecutableReportInfo executableReportInfo)
        {
            List<string> parameterIds = executableReportInfo.GetParameterIds();
            IWorkingCopy workingCopy = executableReportInfo.WorkingCopying;

            if (ReadingParameterNeeded(workingCopy, parameterIds))
            {
                ReadParametersFromDevice(progress, asyncState, workingCopy, parameterIds);
            }
        }

        /// <summary>
        /// Constant resource token
        /// </summary>
        /// <param name="constant">The constant string to be returned</param>
        /// <returns>The <see cref="ResourceToken"/> instance</returns>
        protected ResourceToken C(string constant)
        {
            return new ResourceToken(constant);
        }

        /// <summary>
        /// Internally-scoped resource token
        /// </summary>
        /// <param name="token">The captured token string</param>
        /// <returns>The <see cref="ResourceToken"/> instance</returns>
        protected ResourceToken T(string token)
        {
            // An empty module string scopes the token to the internal resources.
            return new ResourceToken(string.Empty, token);
        }

        /// <summary>
        /// Module-scoped resource token
        /// </summary>
        /// <param name="module">The captured module string</param>
        /// <param name="token">The captured token string</param>
        /// <returns>The <see cref="ResourceToken"/> instance</returns>
        protected ResourceToken T(string module, string token)
        {
            return new ResourceToken(module, token);
        }

        #endregion


        private IReportDocumentGenerator GetReportDocumentGenerator(int reportId)
        {
            // Returns null for an unknown id so GenerateReport can report it as an
            // ArgumentException through the operation.
            if (_reportDocumentGenerators.ContainsKey(reportId) == false)
            {
                return null;
            }

            return _reportDocumentGenerators[reportId];
        }

        private ExecutableReportInfo GetExecutableReportInfo(int repreportId)
        {
            return _executableReportInfoList.FirstOrDefault(excutableItem => excutableItem.ReportId == repreportId);
        }

        private void AddReportDocumentsGenerator(int reportId, IReportDocumentGenerator reportDocumentGenerator)
        {
            // Report ids must be unique across the whole tree, not just within one group.
            if (_reportDocumentGenerators.ContainsKey(reportId) )
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "A report with id '{0}' already exists.", reportId), nameof(reportId));
            }

            _reportDocumentGenerators.Add(reportId, reportDocumentGenerator);
        }

        private void AddExecutableReportInfo(ExecutableReportInfo executableReportInfo)
        {
            if (_executableReportInfoList.Any(item => item.ReportId == executableReportInfo.ReportId))
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "A report with id '{0}' already exists.", executableReportInfo.ReportId), nameof(executableReportInfo));
            }

            _executableReportInfoList.Add(executableReportInfo);
        }
    }

    /// <summary>
    /// Represents a group of parameters for page. Based on several describing <see cref="ResourceToken"/>s.
    /// </summary>
    public class PageParametersGroupInfo
    {

        private List<string> _parameterIds;

        private List<PageParametersGroupInfo> _childListOfPageParametersGroupInfo;


        /// <summary>
        /// Initializes a new instance of the <see cref="PageParametersGroupInfo"/> class.
        /// </summary>
        /// <param name="label">The <see cref="ResourceToken"/> that points to the value to be translated to a label for the report group</param>
        public PageParametersGroupInfo(ResourceToken label)
        {
            if (label is null)
            {
                throw new ArgumentNullException(nameof(label));
            }

            Label = label;
        }

        /// <summary>
        /// The Text which represents this group of parameters.
        /// </summary>
        public ResourceToken Label { get; private set; }

        /// <summary>
        /// Add a single id of a parameter, which belongs to this group of parameters.
        /// </summary>
        public void AddParameterId(string parameterId)
        {
            if (string.IsNullOrEmpty(parameterId))
            {
                throw new ArgumentException("The argument 'parameterId' can't be null or empty.", nameof(parameterId));
            }

            // The list is created on first add, so GetParameterIds returns null, not an empty
            // sequence, until an id is added.
            if (_parameterIds == null)
            {
                _parameterIds = new List<string>();
            }
            
            _parameterIds.Add(parameterId);
        }

        /// <summary>
        /// Add a multiple ids of parameters, which belongs to this group of parameters.
        /// </summary>
        public void AddParameterIds(IEnumerable<string> parameterIds)
        {
            if (parameterIds == null)
            {
                throw new ArgumentNullException(nameof(parameterIds));
            }

            if (_parameterIds == null)
            {
                _parameterIds = new List<string>();
            }
            
            // Duplicates are kept and entries are not checked for null or empty, unlike
            // AddParameterId.
            _parameterIds.AddRange(parameterIds);
        }

        /// <summary>
        /// Get all IDs of the parameters, which belongs to this group of parameters.
        /// </summary>
        public IEnumerable<string> GetParameterIds()
        {
            return _parameterIds;
        }

        /// <summary>
        /// Add child group of parameters.
        /// </summary>
        /// <param name="childPageParametersGroupInfo">The child <see cref="PageParametersGroupInfo"/>s to be added</param>
        public void AddChildPageParametersGroupInfo(PageParametersGroupInfo childPageParametersGroupInfo)
        {
            // Created on first add, so GetChildPageParametersGroupInfos returns null when there
            // are no children; a null child is accepted.
            if (_childListOfPageParametersGroupInfo == null)
            {
                _childListOfPageParametersGroupInfo = new List<PageParametersGroupInfo>();
            }

            _childListOfPageParametersGroupInfo.Add(childPageParametersGroupInfo);
        }

        /// <summary>
        /// Get all child <see cref="PageParametersGroupInfo"/>s. 
        /// </summary>
        /// <returns>All child <see cref="PageParametersGroupInfo"/>s. </returns>
        public IEnumerable<PageParametersGroupInfo> GetChildPageParametersGroupInfos()
        {
            return _childListOfPageParametersGroupInfo;
        }
    }
}
