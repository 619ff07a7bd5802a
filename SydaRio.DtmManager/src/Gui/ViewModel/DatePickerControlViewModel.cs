/*
 * Edits a date and time parameter. The value starts at the current local time, Update replaces it
 * with the DateTime deserialized from the incoming ParameterUiInfo, and GetParameterValue
 * serializes the current Value into a new ParameterUiInfo.
 */
using System;
using SydaRio.DtmManager.DtmUiMessages;
using SydaRio.DtmManager.Globalization;

namespace SydaRio.DtmManager.Gui.ViewModel
{
    public class DatePickerControlViewModel : TypedParameterControlViewModel<DateTime>
    {
        public DatePickerControlViewModel()
            : this(string.Empty)
        {
        }

        public DatePickerControlViewModel(string id)
            : this(id, SynchronizationStrategy.SynchronizeOnEdited)
        {
        }

        public DatePickerControlViewModel(string id, SynchronizationStrategy synchronizationStrategy)
            : this(id, synchronizationStrategy, null)
        {
        }

        public DatePickerControlViewModel(string id, SynchronizationStrategy synchronizationStrategy, IResourceProvider resourceProvider)
            : base(synchronizationStrategy, resourceProvider)
        {
            Id = id;
            // Set through UpdateValue, the same call Update uses for incoming values.
            UpdateValue(DateTime.Now);
        }

        public override void Update(ParameterUiInfo parameterUiInfo)
        {
            if (parameterUiInfo == null)
            {
                // A null message leaves the current date unchanged.
                return;
            }
            base.Update(parameterUiInfo);
            UpdateValue(parameterUiInfo.SerializedValue.Deserialize<DateTime>());
        }

        public override ParameterUiInfo GetParameterValue()
        {
            var uploadMessage = new ParameterUiInfo();
            uploadMessage.SerializedValue.Serialize(Value);
            return uploadMessage;
        }
    }
}
