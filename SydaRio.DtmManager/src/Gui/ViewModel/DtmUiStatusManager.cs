namespace SydaRio.DtmManager.Gui.ViewModel
{
    /// <summary>
    /// This class manages the enabled status of DtmUis.
    /// 
    /// When creating a new DtmUi, use the methods in this class to determine the status of the DtmUi.
    /// </summary>
    public class DtmUiStatusManager
    {
        #region Fields
        /// <summary>
        /// Flag indicating whether the DtmUi is globally enabled or disabled.
        /// </summary>
        private bool _isEnabled;
        #endregion

        /// <summary>
        /// Initializes a new instance of the DtmUiStatusManager class.
        /// </summary>
        public DtmUiStatusManager()
        {
            this._isEnabled = true;
        }

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether the dtmUi is enabled or not.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return this.EvaluateDtmUiState();
            }

            set
            {
                this._isEnabled = value;
            }
        }

        /// <summary>
        /// Gets or sets a nullable Boolean value indicating whether the dataset is locked or not.
        /// </summary>
        public bool? IsDataSetLocked { get; set; }

        #endregion

        /// <summary>
        /// Evaluates the current status of the DtmUi.
        /// </summary>
        /// <returns>Returns true if the DtmUi is enabled; otherwise false.</returns>
        private bool EvaluateDtmUiState()
        {
            if (this.IsDataSetLocked.HasValue)
            {
                if (!this.IsDataSetLocked.Value)
                {
                    return false;
                }
            }
            
            return this._isEnabled;
        }
    }
}
