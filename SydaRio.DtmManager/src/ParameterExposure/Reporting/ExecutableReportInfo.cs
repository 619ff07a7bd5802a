/*
 * Describes one executable report: its ID, label and description tokens, optional links to a UI
 * function and an application, a column map from property IDs to tokens, an ordered list of page
 * group layouts, and an output file name that must end in ".html". GetParameterIds gathers the
 * report's parameter IDs in one of two ways. If no layout has been added, it walks the working
 * copy's parameter group tree. Otherwise it walks the added layouts and their child layouts depth
 * first. FlatPageParametersGroupInfo is a plain holder for a label and a list of parameter IDs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Fdt;
using SydaRio.DtmManager.FdtIntegration;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter;
using SydaRio.DtmManager.Parameter.Groups;
using ApplicationId = Fdt.ApplicationId;

namespace SydaRio.DtmManager.ParameterExposure.Reporting
{
    public class ExecutableReportInfo
    {
        private readonly IDictionary<ushort, ResourceToken> _properties;
        private readonly List<PageParametersGroupInfo> _uiLayout;

        private string _fileName;

        /// <summary>
        /// Passes null for the linked function, description and application, so the description
        /// falls back to the default token set in the main constructor.
        /// </summary>
        public ExecutableReportInfo(int reportId, ResourceToken labelToken, bool containsOnlineData,
            IWorkingCopy workingCopy)
            : this(reportId, labelToken, containsOnlineData, null, workingCopy, null, null) {}

        public ExecutableReportInfo(int reportId, ResourceToken labelToken, bool containsOnlineData, int? linkedFunctionId, IWorkingCopy workingCopy, ResourceToken descriptionToken, ApplicationId? applicationId)
        {
            if (labelToken == null) throw new ArgumentNullException("labelToken");
            // The working copy is required because GetParameterIds falls back to its group tree
            // when no layout has been added.
            if (workingCopy == null) throw new ArgumentNullException("workingCopy");

            ReportId = reportId;
            WorkingCopying = workingCopy;
            LabelToken = labelToken;
            ContainsOnlineData = containsOnlineData;
            LinkedFunctionId = linkedFunctionId;
            ApplicationId = applicationId;

            _properties = new Dictionary<ushort, ResourceToken>();
            _uiLayout = new List<PageParametersGroupInfo>();

            // A null description is replaced with a token built from an empty string, so
            // DescriptionToken is not null right after construction; its public setter can still
            // change that later.
            DescriptionToken = descriptionToken ?? new ResourceToken(string.Empty);
        }
        
        public int ReportId { get; private set; }

        public ResourceToken LabelToken { get; private set; }

        public bool ContainsOnlineData { get; private set; }

        /// <summary>
        /// An optional value that associates a report with a UI function (used for reports of type "Parameter with UI").
        /// </summary>
        public int? LinkedFunctionId { get; set; }

        /// <summary>
        /// A token to a description that is displayed via UI e.g. for tooltips.
        /// </summary>
        public ResourceToken DescriptionToken { get; set; }

        /// <summary>
        /// An optional value that identifies an application (used for reports for an APP instance of a multi APP device).
        /// </summary>
        public ApplicationId? ApplicationId { get; set; }

        public IWorkingCopy WorkingCopying { get; private set; }

        /// <summary>
        /// The setter rejects null, empty and names not ending in ".html"; EndsWith(string)
        /// compares case-sensitively, so "report.HTML" throws while "report.html" is accepted.
        /// </summary>
        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                if(string.IsNullOrEmpty(value))
                    throw new ArgumentException("The file name of reprot can't be null or empty.");
                if (!value.EndsWith(".html"))
                    throw new ArgumentException("The extention name of reporting file should be '.html'.");
                _fileName = value;
            }
        }

        public void AddPageParametersGroupInfo(PageParametersGroupInfo pageParametersGroupInfo)
        {
            if (pageParametersGroupInfo == null) throw new ArgumentNullException("pageParametersGroupInfo");

            _uiLayout.Add(pageParametersGroupInfo);
        }

        /// <summary>
        /// Wraps the live list rather than a copy, so layouts added later show up in a wrapper
        /// returned earlier.
        /// </summary>
        public ReadOnlyCollection<PageParametersGroupInfo> GetUiLayout()
        {
            if (_uiLayout != null)
            {
                return _uiLayout.AsReadOnly();
            }
            return null;
        }

        /// <summary>
        /// The first token stored for a property ID wins: AddColumn(5, a) followed by AddColumn(5,
        /// b) keeps a and ignores b.
        /// </summary>
        public void AddColumn(ushort propertyId, ResourceToken token)
        {
            if (_properties.ContainsKey(propertyId))
            {
                return;
            }

            _properties[propertyId] = token;
        }

        /// <summary>
        /// Returns the internal dictionary itself, so callers can change the report's columns
        /// through it.
        /// </summary>
        public IDictionary<ushort, ResourceToken> GetColumns()
        {
            return _properties;
        }

        /// <summary>
        /// IDs come back in traversal order, and an ID that appears in several groups is added once
        /// per occurrence; no duplicates are removed.
        /// </summary>
        public List<string> GetParameterIds()
        {
            var parameterIds = new List<string>();

            // An empty layout list switches to the working copy's group tree, so a report without
            // UI layout still covers every parameter reachable from the root groups.
            if (_uiLayout == null || _uiLayout.Count == 0)
            {
                foreach (var parameterGroups in WorkingCopying.GroupAccess.GetRootGroups())
                {
                    SearchParameterGroup(parameterGroups, parameterIds);
                }

                return parameterIds;
            }            

            foreach (var pageParametersGroupInfo in _uiLayout)
            {
                SearchPageParametersGroupInfo(pageParametersGroupInfo, parameterIds);
            }

            return parameterIds;
        }

        /// <summary>
        /// Visits in pre-order: a group's own IDs are added before those of its children,
        /// recursively, and null groups or a null child list are skipped; subclasses may override
        /// the traversal.
        /// </summary>
        protected virtual void SearchPageParametersGroupInfo(PageParametersGroupInfo pageParametersGroupInfo, List<string> parameterIdsTarget)
        {
            if (pageParametersGroupInfo == null)
                return;

            AddParameterIds(pageParametersGroupInfo.GetParameterIds(), parameterIdsTarget);

            if (pageParametersGroupInfo.GetChildPageParametersGroupInfos() == null)
                return;

            foreach (var pIGInfo in pageParametersGroupInfo.GetChildPageParametersGroupInfos())
            {
                SearchPageParametersGroupInfo(pIGInfo, parameterIdsTarget);
            }            
        }

        /// <summary>
        /// Quietly does nothing when either the source or the target is null, so a layout without
        /// parameter IDs adds nothing.
        /// </summary>
        protected void AddParameterIds(IEnumerable<string> parameterIdsSource, List<string> parameterIdsTarget)
        {
            if (parameterIdsSource == null || parameterIdsTarget == null)
                return; 
            parameterIdsTarget.AddRange(parameterIdsSource);
        }

        /// <summary>
        /// Adds this group's IDs first, then recurses into every group returned by its own
        /// GroupAccess.GetRootGroups(), giving a depth-first, parent-before-child order.
        /// </summary>
        private void SearchParameterGroup(IParameterGroup parameterGroups, List<string> parameterIds)
        {
            parameterIds.AddRange(parameterGroups.ParameterIds);

            foreach (var parameterGroup in parameterGroups.GroupAccess.GetRootGroups())
            {
                SearchParameterGroup(parameterGroup, parameterIds);
            }
        }
    }

    public class FlatPageParametersGroupInfo
    {
        public string Label { get; set; }
        public IEnumerable<string> ParameterIds { get; set; }       
    }
}
