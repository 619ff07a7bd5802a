namespace SydaRio.DtmManager.Gui.ViewModel
{
    /// <summary>
    /// Class InitialUploadProgressViewModel.
    /// </summary>
    public class InitialUploadProgressViewModel : ViewModelElement, IInitialUploadProgressViewModel
    {
        #region Fields
        private int _value;
        private string _message;
        #endregion Fields

        #region Properties
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public int Value
        {
            get
            {
                return this._value;
            }

            set
            {
                this.SetProperty<int>(ref this._value, value, PropertyNames.Value);
            }
        }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message
        {
            get
            {
                return this._message;
            }

            set
            {
                this.SetProperty<string>(ref this._message, value, PropertyNames.Message);
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// The value is stored as given, with no clamping to a 0 to 100 range.
        /// </summary>
        void IInitialUploadProgressViewModel.ProcessProgress(int percent)
        {
            this.Value = percent;
        }

        /// <summary>
        /// The percentage and message are updated as two separate notifications, percentage first.
        /// </summary>
        void IInitialUploadProgressViewModel.ProcessProgress(int percent, string message)
        {
            this.Value = percent;
            this.Message = message;
        }

        #endregion Methods

        public static class PropertyNames
        {
            /// <summary>
            /// Contains the name of the <see cref="Value" /> property.
            /// </summary>
            public const string Value = "Value";
            
            /// <summary>
            /// Contains the name of the <see cref="Message" /> property.
            /// </summary>
            public const string Message = "Message";
        }
    }
}
