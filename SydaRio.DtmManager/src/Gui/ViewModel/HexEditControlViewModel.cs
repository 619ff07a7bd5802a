namespace SydaRio.DtmManager.Gui.ViewModel
{
    using System.Collections.Generic;
    using System.Linq;
    using SydaRio.DtmManager.DtmUiMessages;
    using SydaRio.DtmManager.Globalization;

    /// <summary>
    /// Represents a view model for a hex edit control.
    /// </summary>
    public class HexEditControlViewModel : TypedParameterControlViewModel<IList<byte>>
    {
        #region Ctor
        /// <summary>
        /// Initializes a new instance of the HexEditControlViewModel class.
        /// </summary>
        public HexEditControlViewModel()
            : this(string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the HexEditControlViewModel class.
        /// </summary>
        /// <param name="id">The control view model id.</param>
        public HexEditControlViewModel(string id)
            : this(id, SynchronizationStrategy.SynchronizeOnEdited)
        {
            this.Id = id;
            this.UpdateValue(new byte[] { });
        }

        /// <summary>
        /// Initializes a new instance of the HexEditControlViewModel class.
        /// </summary>
        /// <param name="id">The control view model id.</param>
        /// <param name="synchronizationStrategy">The synchronization strategy.</param>
        public HexEditControlViewModel(string id, SynchronizationStrategy synchronizationStrategy)
            : this(id, synchronizationStrategy, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the HexEditControlViewModel class.
        /// </summary>
        /// <param name="id">The control view model id.</param>
        /// <param name="synchronizationStrategy">The synchronization strategy.</param>
        /// <param name="resourceProvider">The resource provider.</param>
        public HexEditControlViewModel(string id, SynchronizationStrategy synchronizationStrategy, IResourceProvider resourceProvider)
            : base(synchronizationStrategy, resourceProvider)
        {
            this.Id = id;
            this.UpdateValue(new byte[] { });
        }
        #endregion Ctor

        #region Methods

        #region override of TypedParameterControlViewModel<IList<byte>>
        /// <summary>
        /// Returns the serialized representation of the control value.
        /// </summary>
        public override ParameterUiInfo GetParameterValue()
        {
            var result = new ParameterUiInfo();
            result.SerializedValue.Serialize(this.Value.ToArray());
            return result;
        }

        /// <summary>
        /// Update the view model according to the ParameterUiInfo parameter.
        /// </summary>
        /// <param name="parameterUiInfo">The parameter ui info.</param>
        public override void Update(ParameterUiInfo parameterUiInfo)
        {
            if (parameterUiInfo == null)
            {
                return;
            }

            base.Update(parameterUiInfo);

            this.UpdateValue(parameterUiInfo.SerializedValue.Deserialize<IList<byte>>());
        }
        #endregion
        #endregion Methods
    }
}
