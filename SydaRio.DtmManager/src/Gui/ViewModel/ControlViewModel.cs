/*
 * Keeps the bindable state shared by control view models (enabled, read-only, label, id and
 * current culture) and passes each change to the base SetProperty together with its name from the
 * nested PropertyNames constants. Update copies a parameter's UI info into these properties and
 * leaves Enabled and ReadOnly unchanged when the info does not set them.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using SydaRio.DtmManager.DtmUiMessages;
using SydaRio.DtmManager.Globalization;


namespace SydaRio.DtmManager.Gui.ViewModel
{
    public abstract class ControlViewModel : ViewModelElement
    {
        /// <summary>
        /// Chains with a null resource provider, so ResourceProvider stays null until something
        /// assigns it.
        /// </summary>
        protected ControlViewModel()
            : this(null)
        {
        }

        /// <summary>
        /// Each constant equals the name of the property it is passed for, and goes to SetProperty
        /// with that property.
        /// </summary>
        public static class PropertyNames
        {
            public const string Enabled = "Enabled";
            public const string ReadOnly = "ReadOnly";
            public const string Label = "Label";
            public const string Id = "Id";
            public const string CurrentCulture = "CurrentCulture";
        }

        /// <summary>
        /// The true initializer does not last, because the constructor sets Enabled to false, so a
        /// new view model starts disabled.
        /// </summary>
        private bool _enabled = true;
        private string _label;
        private bool _readOnly;
        private string _id;
        private CultureInfo _currentCulture;

        protected ControlViewModel(IResourceProvider resourceProvider)
        {
            // Label starts as an empty string, not null.
            Label = string.Empty;
            ResourceProvider = resourceProvider;
            Enabled = false;
            ReadOnly = false;
        }

        public bool Enabled
        {
            get
            {
                return _enabled;
            }

            set
            {
                SetProperty(ref _enabled, value, PropertyNames.Enabled);
            }
        }

        public bool ReadOnly
        {
            get
            {
                return _readOnly;
            }

            set
            {
                SetProperty(ref _readOnly, value, PropertyNames.ReadOnly);
            }
        }

        public string Label
        {
            get
            {
                return _label;
            }

            set
            {
                SetProperty(ref _label, value, PropertyNames.Label);
            }
        }

        public string Id
        {
            get
            {
                return _id;
            }

            set
            {
                SetProperty(ref _id, value, PropertyNames.Id);
            }
        }

        public CultureInfo CurrentCulture
        {
            get
            {
                return _currentCulture;
            }

            set
            {
                SetProperty(ref _currentCulture, value, PropertyNames.CurrentCulture);
            }
        }

        protected internal IResourceProvider ResourceProvider
        {
            get;
            set;
        }

        /// <summary>
        /// Null info is ignored. Label is always overwritten, even with null. Enabled and ReadOnly
        /// change only when their nullable values are set; for example, Enabled null keeps the
        /// previous value.
        /// </summary>
        public virtual void Update(ParameterUiInfo parameterUiInfo)
        {
            if (parameterUiInfo == null)
            {
                return;
            }

            Label = parameterUiInfo.Label;
            if (parameterUiInfo.Enabled != null)
            {
                Enabled = parameterUiInfo.Enabled.Value;
            }

            if (parameterUiInfo.ReadOnly != null)
            {
                ReadOnly = parameterUiInfo.ReadOnly.Value;
            }
        }
    }
}
