/*
 * Adds the descriptive and state properties shared by parameters (label, description, unit,
 * editability, validity, visibility, activity) on top of TypeParameterBase, each stored under its
 * own id in the base property store. Derived types such as FloatOnlineParameter set IsValid and
 * ValidationError from their validation rules.
 */
namespace SydaRio.DtmManager.Parameter.Types
{
    using Globalization;
    using Interfaces.Base;
    using Serialization;
    using Rules;

    public abstract class ParameterWithBaseProperties: TypeParameterBase, IBaseProperties
    {
        protected ParameterWithBaseProperties(ValueSource valueSource)
            : base(valueSource)
        {
        }
    
        #region Base properties
        /// <summary>
        /// Label, Description and Unit hold ResourceToken values, not plain strings, each under its
        /// own property id.
        /// </summary>
        public ResourceToken Label
        {
            get
            {
                return GetInternalValue<ResourceToken>(PropertyIds.Label);
            }

            set
            {
                SetInternalValue(PropertyIds.Label, value);
            }
        }

        public ResourceToken Description
        {
            get
            {
                return GetInternalValue<ResourceToken>(PropertyIds.Description);
            }

            set
            {
                SetInternalValue(PropertyIds.Description, value);
            }
        }

        public ResourceToken Unit
        {
            get
            {
                return GetInternalValue<ResourceToken>(PropertyIds.Unit);
            }

            set
            {
                SetInternalValue(PropertyIds.Unit, value);
            }
        }

        public bool IsEditable
        {
            get
            {
                return GetInternalValue<bool>(PropertyIds.IsEditable);
            }

            set
            {
                SetInternalValue(PropertyIds.IsEditable, value);
            }
        }

        /// <summary>
        /// Derived validators set this together with ValidationError: valid with a null error, or
        /// invalid with a ResourceToken that names the failed rule. Setting one alone would leave
        /// the pair disagreeing.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return GetInternalValue<bool>(PropertyIds.IsValid);
            }

            set
            {
                SetInternalValue(PropertyIds.IsValid, value);
            }
        }

        public ResourceToken ValidationError
        {
            get
            {
                return GetInternalValue<ResourceToken>(PropertyIds.ValidationError);
            }

            set
            {
                SetInternalValue(PropertyIds.ValidationError, value);
            }
        }

        public bool Visible
        {
            get
            {
                return GetInternalValue<bool>(PropertyIds.Visible);
            }

            set
            {
                SetInternalValue(PropertyIds.Visible, value);
            }
        }

        /// <summary>
        /// The Active id is among those that make FloatOnlineParameter.ValidateInternal check the
        /// value again.
        /// </summary>
        public bool Active
        {
            get
            {
                return GetInternalValue<bool>(PropertyIds.Active);
            }

            set
            {
                SetInternalValue(PropertyIds.Active, value);
            }
        }
        #endregion Base properties
    }
}
