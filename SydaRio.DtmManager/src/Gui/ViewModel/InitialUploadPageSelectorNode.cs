namespace SydaRio.DtmManager.Gui.ViewModel
{
    using System;

    /// <summary>
    /// Class InitialUploadPageSelectorNode.
    /// </summary>
    internal class InitialUploadPageSelectorNode : ViewModelElement, IInitialUploadPageSelectorNode, IPageSelectorNode
    {
        #region Fields
        private bool _isSelected;
        private bool _visible;
        #endregion Fields

        #region Ctor
        /// <summary>
        /// Initializes a new instance of the InitialUploadPageSelectorNode class.
        /// </summary>
        /// <param name="pageControlType">The page control type.</param>
        /// <param name="initialUploadProgressViewModel">Reference to the InitialUpload progress view model.</param>
        public InitialUploadPageSelectorNode(Type pageControlType, IInitialUploadProgressViewModel initialUploadProgressViewModel)
        {
            if (pageControlType == null)
            {
                throw new ArgumentNullException("pageControlType");
            }

            if (initialUploadProgressViewModel == null)
            {
                throw new ArgumentNullException("initialUploadProgressViewModel");
            }

            this.PageControlType = pageControlType;
            this.InitialUploadProgressViewModel = initialUploadProgressViewModel;
            this.PageViewModel = null;
        }
        #endregion Ctor

        #region Properties
        /// <summary>
        /// Gets the type of the page control.
        /// </summary>
        /// <value>The type of the page control.</value>
        public Type PageControlType { get; private set; }

        /// <summary>
        /// Gets the page view model.
        /// </summary>
        /// <value>The page view model.</value>
        public PageViewModel PageViewModel { get; private set; }

        /// <summary>
        /// Gets the InitialUpload progress view model.
        /// </summary>
        /// <value>The InitialUpload progress view model.</value>
        public IInitialUploadProgressViewModel InitialUploadProgressViewModel { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether the node is selected.
        /// </summary>
        /// <value><c>true</c> if the node is selected; otherwise, <c>false</c>.</value>
        public bool IsSelected
        {
            get
            {
                return this._isSelected;
            }

            set
            {
                this.SetProperty<bool>(ref this._isSelected, value, PropertyNames.IsSelected);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the node should be visible.
        /// </summary>
        /// <value><c>true</c> if the node is visible; otherwise, <c>false</c>.</value>
        public bool Visible
        {
            get
            {
                return this._visible;
            }

            set
            {
                this.SetProperty<bool>(ref this._visible, value, PropertyNames.Visible);
            }
        }
        #endregion Properties

        #region Internal definitions
        /// <summary>
        /// Internal definitions.
        /// </summary>
        private static class PropertyNames
        {
            // ReSharper disable InconsistentNaming
            /// <summary>
            /// Contains the name of the <see cref="Visible" /> property.
            /// </summary>
            public const string Visible = "Visible";

            /// <summary>
            /// Contains the name of the <see cref="IsSelected" /> property.
            /// </summary>
            public const string IsSelected = "IsSelected";
            // ReSharper restore InconsistentNaming
        }
        #endregion Internal definitions
    }
}
