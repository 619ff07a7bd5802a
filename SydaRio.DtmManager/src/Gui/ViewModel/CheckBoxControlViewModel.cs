using SydaRio.DtmManager.DtmUiMessages;
using SydaRio.DtmManager.Globalization;

namespace SydaRio.DtmManager.Gui.ViewModel
{
    /// <summary>
    ///     Represents a view model for a checkbox control
    /// </summary>
    public class CheckBoxControlViewModel : TypedParameterControlViewModel<bool>
    {
        #region Constructors/Destructors

        /// <summary>
        ///     Creates a new instance of this class.
        /// </summary>
        public CheckBoxControlViewModel()
            : this(string.Empty)
        {
        }

        /// <summary>
        ///     Creates a new instance of this class.
        /// </summary>
        public CheckBoxControlViewModel(string id)
            : this(id, null)
        {
        }

        /// <summary>
        ///     Creates a new instance of this class.
        /// </summary>
        public CheckBoxControlViewModel(string id, IResourceProvider resourceProvider)
            : base(SynchronizationStrategy.SynchronizeOnEdited, resourceProvider)
        {
            Id = id;
            // Starts unchecked until Update supplies the device value.
            UpdateValue(false);
        }

        #endregion

        #region Overrides

        /// <summary>
        ///     Updates the parameter values.
        /// </summary>
        public override void Update(ParameterUiInfo parameterUiInfo)
        {
            // A null message leaves both the base state and the current value unchanged.
            if (parameterUiInfo == null)
            {
                return;
            }

            // Base state is updated before the value is read.
            base.Update(parameterUiInfo);
            UpdateValue(parameterUiInfo.SerializedValue.Deserialize<bool>());
        }

        /// <summary>
        ///     Gets the current parameter value.
        /// </summary>
        public override ParameterUiInfo GetParameterValue()
        {
            // Only the serialized value is filled in here. The message's other fields are not set.
            var uploadMessage = new ParameterUiInfo();
            uploadMessage.SerializedValue.Serialize(Value);
            return uploadMessage;
        }

        #endregion
    }
}
