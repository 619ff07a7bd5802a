using System;
using System.Linq;
using SydaRio.DtmManager.Gui;
using SydaRio.DtmManager.Gui.ViewModel;
using Valnelia.SPT111i.Dtm.Gui.Views;

namespace Valnelia.SPT111i.Dtm.Gui
{
    /// <summary>
    /// The view model of a parameter UI function: its pages in the page selector. Block mode: the
    /// edits of the shown page are written with Apply.
    /// </summary>
    public abstract class ParameterUiViewModel : DtmUiViewModel
    {
        protected ParameterUiViewModel(IUiFunctionState uiFunctionState)
            : base(uiFunctionState, OperationMode.BlockMode)
        {
        }

        /// <summary>
        /// Adds a page to the page selector, shown by the given control type (by default the
        /// generic <see cref="ParameterPageView"/>). The first page added is the one selected.
        /// </summary>
        protected void AddPage(string label, PageViewModel pageViewModel, Type pageControlType = null)
        {
            var pageSelector = (INodesParent<PageSelectorItemViewModel>)PageSelector;
            var node = new PageSelectorItemViewModel(GuiC(label), pageViewModel.PageId,
                pageControlType ?? typeof(ParameterPageView), pageViewModel, this);
            node.IsSelected = !pageSelector.Nodes.Any();
            pageSelector.AddNode(node);
        }
    }
}
