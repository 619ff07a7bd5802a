/*
 * Renders the parameters of a working copy as an XHTML report with one table per parameter group.
 * GenerateReportDocument stores the working copy and column set in fields and takes the group
 * layout from the report info, or builds one from the working copy's groups. It flattens that tree
 * into groups labelled with slash-separated paths. CreateHtmlDocument then writes a header and a
 * table for each group that has displayed parameters. Cancellation is checked per group and per
 * parameter. Each call overwrites these fields, so calls on one instance must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Fdt;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using SydaRio.DtmManager.Parameter;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter.Groups;
using SydaRio.DtmManager.Parameter.ParameterAccess;

namespace SydaRio.DtmManager.ParameterExposure.Reporting
{
    public class DefaultReportDocumentGenerator : IReportDocumentGenerator
    {
        #region Variables
        /// <summary>
        /// {0} fills both lang attributes and the title with the culture name, and {1} takes the
        /// concatenated group tables.
        /// </summary>
        private const string HtmlFormat = @"<?xml version='1.0' encoding='UTF-8'?>
                <!DOCTYPE html PUBLIC '-//W3C//DTD XHTML 1.0 Strict//EN' 'http://www.w3.org/TR/xhtml1/DTD/xhtml1-strict.dtd'>
                <html xmlns='http://www.w3.org/1999/xhtml' xml:lang=""{0}"" lang=""{0}"">
                    <head>
                        <meta http-equiv='content-type' content='text/html; charset=utf-8' />
                        <title>{0}</title>
                    </head>
                    <body>
                        {1}
                    </body>
                </html>";

        /// <summary>
        /// A full-width single-cell bar that shows a group's path label above its table.
        /// </summary>
        private const string TableHeaderFormat =
            @"<table style=""background-color:silver"" width=""100%"">  <tr>    <td>{0}</td>  </tr></table>";

        /// <summary>
        /// {0} takes the column header row and {1} the parameter rows. The three empty rows after
        /// them space the groups apart.
        /// </summary>
        private const string ParameterGroupFormat =
            @"<table style='border-collapse: collapse;' width=""100%"" border='0' cellpadding='3' cellspacing='0' >
                                      {0}
                                      {1}
                                      <tr> <td>    </td></tr>
                                      <tr> <td>    </td></tr>
                                      <tr> <td>    </td></tr>
                                       </table>";

        /// <summary>
        /// {0} is the width as a percentage string, such as "25%", and {1} is the column caption.
        /// </summary>
        private const string TableColumnElementFormat = @"<th align='left' style=""width:{0}"">{1}</th>";

        private const string TableRowFormat = @"<tr align='left' valign='top'>
                                                    {0}
                                                </tr>";

        private const string TableRowElementFormat = @"<td>{0}</td>";

        /// <summary>
        /// Separator used to build hierarchical group labels such as " / Device / Output".
        /// </summary>
        private const string Slash = @" / ";

        private IWorkingCopy _workingCopy;

        /// <summary>
        /// Columns of the report. Each key is a property id passed to the mapper for a cell value,
        /// and each token gives the column caption. The header and the rows both enumerate this
        /// same dictionary, so their column order matches.
        /// </summary>
        private IDictionary<ushort, ResourceToken> _properties;

        private readonly IParameterPropertyMapper _parameterPropertyMapper;

        private IEnumerable<FlatPageParametersGroupInfo> _flatPageParametersGroupInfos;

        /// <summary>
        /// Denominator for the progress percentage. It comes from the report info's parameter id
        /// count, not from the number of parameters actually written.
        /// </summary>
        private int _parameterQuantity;

        /// <summary>
        /// GetCurrentCultureName replaces this with its neutral ancestor, so later translations by
        /// the same instance use that culture.
        /// </summary>
        private System.Globalization.CultureInfo _cultureInfo;

        private readonly IResourceProvider _resourceProvider;
        #endregion

        public DefaultReportDocumentGenerator(System.Globalization.CultureInfo cultureInfo,
            IResourceProvider resourceProvider, IParameterPropertyMapper parameterPropertyMapper)
        {
            _parameterPropertyMapper = parameterPropertyMapper;
            _cultureInfo = cultureInfo;
            _resourceProvider = resourceProvider;
        }

        /// <summary>
        /// Throws ArgumentNullException when the report info is missing and NullReferenceException
        /// when no property mapper was supplied. The fields set here are read by every later step,
        /// so they must be set before CreateHtmlDocument runs.
        /// </summary>
        public string GenerateReportDocument(ExecutableReportInfo executableReportInfo,
            DtmOperationCancellationToken cancellationToken, ProgressCallback progressCallback)
        {
            if (executableReportInfo == null)
            {
                throw new ArgumentNullException("executableReportInfo");
            }

            if (_parameterPropertyMapper == null)
            {
                throw new NullReferenceException("There is no parameter Property Mapper.");
            }

            _workingCopy = executableReportInfo.WorkingCopying;
            _properties = executableReportInfo.GetColumns();
            // Cancellation is checked once here, before the layout is built or flattened.
            if (cancellationToken != null)
            {
                cancellationToken.ThrowIfCancellationRequested();
            }

            var uiLayout = executableReportInfo.GetUiLayout();
            
            // If the report info has no layout or an empty one, a layout is built from all groups
            // of the working copy instead.
            if (uiLayout == null || uiLayout.Count == 0)
            {
                uiLayout = InitializeUiLayout(executableReportInfo.WorkingCopying).AsReadOnly();
            }

            _flatPageParametersGroupInfos = CreateFlatPageParametersGroupInfos(uiLayout);
            _parameterQuantity = executableReportInfo.GetParameterIds().Count;
            return
                CreateHtmlDocument(cancellationToken, progressCallback);
        }

        #region Hierarchy page parameters group info flatting
        /// <summary>
        /// Walks each root depth first, so every group appears in the flat list before its
        /// children, for example " / Device", then " / Device / Output", then the next root.
        /// </summary>
        private IEnumerable<FlatPageParametersGroupInfo> CreateFlatPageParametersGroupInfos(
            IEnumerable<PageParametersGroupInfo> uiLayout)
        {
            var flatPageParametersGroupInfos = new List<FlatPageParametersGroupInfo>();
            foreach (var pageParametersGroupInfo in uiLayout)
            {
                SearchPageParametersGroupInfo(pageParametersGroupInfo, null, ref flatPageParametersGroupInfos);
            }

            return flatPageParametersGroupInfos;
        }

        private void SearchPageParametersGroupInfo(PageParametersGroupInfo pageParametersGroupInfo,
            string parentLabel,
            ref List<FlatPageParametersGroupInfo> flatPageParametersGroupInfos)
        {
            if (pageParametersGroupInfo == null)
            {
                return;
            }

            // The label built here becomes the parent path for every child, so paths grow by one
            // segment per level.
            var groupToken = CreateToken(pageParametersGroupInfo.Label, parentLabel);
            var flatPageParametersGroupInfo = CreateFlatPageParametersGroupInfo(groupToken, pageParametersGroupInfo);
            flatPageParametersGroupInfos.Add(flatPageParametersGroupInfo);
            if (pageParametersGroupInfo.GetChildPageParametersGroupInfos() == null)
            {
                return;
            }

            foreach (var childPageParametersGroupInfo in pageParametersGroupInfo.GetChildPageParametersGroupInfos())
            {
                SearchPageParametersGroupInfo(childPageParametersGroupInfo, groupToken,
                    ref flatPageParametersGroupInfos);
            }
        }

        private FlatPageParametersGroupInfo CreateFlatPageParametersGroupInfo(string groupToken,
            PageParametersGroupInfo pageParametersGroupInfo)
        {
            // ParameterIds is left unset when the group has none. CreateStandardParameterTable
            // produces no table for a null or empty list.
            var flatPageParametersGroupInfo = new FlatPageParametersGroupInfo { Label = groupToken };
            if (pageParametersGroupInfo.GetParameterIds() != null)
            {
                flatPageParametersGroupInfo.ParameterIds = pageParametersGroupInfo.GetParameterIds();
            }

            return flatPageParametersGroupInfo;
        }

        /// <summary>
        /// Appends the translated label, with all parentheses removed, to the parent path. A root
        /// "Device" gives " / Device", and its child "Output (A)" gives " / Device / Output A". A
        /// non-empty parent without the leading separator gets one added in front.
        /// </summary>
        private string CreateToken(ResourceToken currentToken, string parentLabel)
        {
            if (!string.IsNullOrEmpty(parentLabel) && !parentLabel.StartsWith(Slash))
            {
                parentLabel = Slash + parentLabel;
            }

            return parentLabel + Slash +
                   TranslateToken(currentToken).Replace("(", string.Empty).Replace(")", string.Empty);
        }
        #endregion

        /// <summary>
        /// Uses the configured culture when there is one; otherwise it uses the provider's
        /// single-argument translation.
        /// </summary>
        private string TranslateToken(ResourceToken token)
        {
            if (_cultureInfo != null)
            {
                return _resourceProvider.TranslateToken(token, _cultureInfo);
            }

            return _resourceProvider.TranslateToken(token);
        }

        #region Create Parameter Hierarchy Groups
        /// <summary>
        /// Builds a fallback layout with one entry per group returned from the working copy with
        /// the recursive option. GeneratePageParametersInfo fills in each entry.
        /// </summary>
        private List<PageParametersGroupInfo> InitializeUiLayout(IWorkingCopy workingCopying)
        {
            var parameterGroups = workingCopying.GroupAccess.GetGroups(
                GetGroupOptions.RecurseChildGroups);
            var resultGroups = new List<PageParametersGroupInfo>();
            foreach (var parameterGroup in parameterGroups)
            {
                PageParametersGroupInfo pageParametersGroupInfoTmp;
                GeneratePageParametersInfo(parameterGroup, out pageParametersGroupInfoTmp);
                resultGroups.Add(pageParametersGroupInfoTmp);
            }

            return resultGroups;
        }

        /// <summary>
        /// Labels the entry with the group's label token. If ParameterIds is not null, it adds the
        /// ids of all parameters in the group's parameter access. It then recurses into the child
        /// groups returned with the recursive option.
        /// </summary>
        private void GeneratePageParametersInfo(IParameterGroup parameterGroup,
            out PageParametersGroupInfo pageParametersGroupInfo)
        {
            pageParametersGroupInfo = new PageParametersGroupInfo(parameterGroup.Label);
            if (parameterGroup.ParameterIds != null)
            {
                foreach (var parameter in parameterGroup.ParameterAccess.AllParameters)
                {
                    pageParametersGroupInfo.AddParameterId(parameter.Id);
                }
            }

            foreach (var childParameterGroup in parameterGroup.GroupAccess.GetGroups(
                GetGroupOptions.RecurseChildGroups))
            {
                PageParametersGroupInfo childParamterGroupInfo;
                GeneratePageParametersInfo(childParameterGroup, out childParamterGroupInfo);
                pageParametersGroupInfo.AddChildPageParametersGroupInfo(childParamterGroupInfo);
            }
        }
        #endregion

        /// <summary>
        /// Reports 0% before any work, then appends a header and a table for each flat group. A
        /// group whose table comes out empty is left out entirely, header included. finishedNumber
        /// is passed by reference through all groups, so progress adds up across the whole
        /// document.
        /// </summary>
        private string CreateHtmlDocument(DtmOperationCancellationToken cancellationToken, ProgressCallback progressCallback)
        {
            if (progressCallback != null)
            {
                progressCallback.Invoke(new ProgressInfo(0), null);
            }

            StringBuilder stringBuilder = new StringBuilder(10000);
            int finishedNumber = 0;
            foreach (var flatPageParametersGroupInfo in _flatPageParametersGroupInfos)
            {
                if (cancellationToken != null)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                }

                string tableHeader = GenerateTableHeader(flatPageParametersGroupInfo.Label);
                var parameterIds = flatPageParametersGroupInfo.ParameterIds;
                var standardParameterTable = CreateStandardParameterTable(parameterIds,
                    cancellationToken, progressCallback, ref finishedNumber);
                if (standardParameterTable == string.Empty)
                {
                    continue;
                }

                string htmlFormatStringGroup = tableHeader + standardParameterTable;
                stringBuilder.Append(htmlFormatStringGroup);
            }

            return AssembleEntireHtmlDocument(stringBuilder);
        }

        /// <summary>
        /// Returns an empty string when the group has no ids or none of its parameters is
        /// displayed, which tells the caller to skip the group.
        /// </summary>
        private string CreateStandardParameterTable(IEnumerable<string> parameterIds,
            DtmOperationCancellationToken cancellationToken, ProgressCallback progressCallback, ref int finishedNumber)
        {
            string parameterTable = string.Empty;
            if ((parameterIds == null) || (!parameterIds.Any()))
            {
                return parameterTable;
            }

            var tableColumnHeader = GenerateTableColumnHeader(_properties);
            var tableContent = GenerateTableContent(parameterIds,
                cancellationToken, progressCallback, ref finishedNumber);
            if (tableContent == string.Empty)
            {
                return string.Empty;
            }

            parameterTable = string.Format(ParameterGroupFormat, tableColumnHeader, tableContent);
            return parameterTable;
        }

        private string AssembleEntireHtmlDocument(StringBuilder parameterGroupElementsStringBuilder)
        {
            return string.Format(HtmlFormat, GetCurrentCultureName(), parameterGroupElementsStringBuilder);
        }

        /// <summary>
        /// Climbs the parent chain until the parent is the invariant culture (LCID 127), which
        /// yields the neutral culture, so "de-DE" becomes "de". For the invariant culture itself,
        /// the name is empty.
        /// </summary>
        private string GetCurrentCultureName()
        {
            if (_cultureInfo == null)
            {
                return string.Empty;
            }

            while (true)
            {
                if (_cultureInfo.Parent.LCID == 127)
                {
                    break;
                }

                _cultureInfo = _cultureInfo.Parent;
            }

            return _cultureInfo.Name;
        }

        private string GenerateTableHeader(string label)
        {
            return string.Format(TableHeaderFormat, label);
        }

        /// <summary>
        /// Writes one row per displayed parameter, and only those rows count toward progress. The
        /// percentage is truncated, so the 3rd of 8 parameters gives (int)37.5 = 37.
        /// </summary>
        private string GenerateTableContent(IEnumerable<string> parameterIds,
            DtmOperationCancellationToken cancellationToken, ProgressCallback progressCallback, ref int finishedNumber)
        {
            StringBuilder parameterRows = new StringBuilder(10000);
            foreach (var parameterId in parameterIds)
            {
                if (cancellationToken != null)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                }

                var parameter = _workingCopy.ParameterAccess.GetParameter(parameterId);
                var tableRow = GenerateTableRow(parameter, _properties);
                if (tableRow == string.Empty)
                {
                    continue;
                }

                parameterRows.AppendLine(string.Format(TableRowFormat, tableRow));
                finishedNumber = finishedNumber + 1;
                var percentage = (int)((finishedNumber * 1.0 / _parameterQuantity) * 100);
                if (progressCallback != null)
                {
                    progressCallback.Invoke(new ProgressInfo(percentage), null);
                }
            }

            return parameterRows.ToString();
        }

        /// <summary>
        /// Returns an empty string for a hidden parameter. Otherwise it writes one cell per column
        /// in dictionary order, with each value fetched by property id from the mapper and then
        /// HTML-encoded.
        /// </summary>
        private string GenerateTableRow(SydaRio.DtmManager.Parameter.Types.IParameter parameter,
            IEnumerable<KeyValuePair<ushort, ResourceToken>> properties)
        {
            if (!IsDisplay(parameter))
            {
                return string.Empty;
            }

            StringBuilder propertyElements = new StringBuilder(1000);
            foreach (var item in properties)
            {
                var element = string.Format(TableRowElementFormat, System.Net.WebUtility.HtmlEncode(
                    _parameterPropertyMapper.GetPropertyValue(parameter, item.Key)));
                propertyElements.AppendLine(element);
            }

            return propertyElements.ToString();
        }

        /// <summary>
        /// A parameter is shown unless it has a Visible or Active property set to false. A missing
        /// property counts as true.
        /// </summary>
        private bool IsDisplay(SydaRio.DtmManager.Parameter.Types.IParameter parameter)
        {
            bool isDisplay = true;
            bool isDisplayInUi = true;
            if (parameter.HasProperty(SydaRio.DtmManager.Parameter.Types.PropertyIds.Visible))
            {
                isDisplayInUi = parameter.GetProperty<bool>(SydaRio.DtmManager.Parameter.Types.PropertyIds.Visible);
            }

            bool isVisible = true;
            if (parameter.HasProperty(SydaRio.DtmManager.Parameter.Types.PropertyIds.Active))
            {
                isVisible = parameter.GetProperty<bool>(SydaRio.DtmManager.Parameter.Types.PropertyIds.Active);
            }

            if (!isVisible || !isDisplayInUi)
            {
                isDisplay = false;
            }

            return isDisplay;
        }

        /// <summary>
        /// Splits the width evenly with integer division, so three columns get 33% each, and an
        /// empty column set avoids dividing by zero. Parentheses are stripped from captions, as in
        /// group labels.
        /// </summary>
        private string GenerateTableColumnHeader(IDictionary<ushort, ResourceToken> properties)
        {
            StringBuilder parameterColumnElements = new StringBuilder(1000);
            int width = 100 / (properties.Count == 0 ? 1 : properties.Count);
            foreach (var item in properties)
            {
                var token = TranslateToken(item.Value);
                var processedToken = token.Replace("(", string.Empty).Replace(")", string.Empty);
                var element = string.Format(TableColumnElementFormat, width + "%", processedToken);
                parameterColumnElements.AppendLine(element);
            }

            return string.Format("<tr>{0}</tr>", parameterColumnElements);
        }
    }
}
