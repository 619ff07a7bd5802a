namespace SydaRio.DtmManager.Parameter.Types
{
    using Globalization;
    using Interfaces.Base;
    using Serialization;
    using Rules;
    using Validation;

    /// <summary>
    /// Base for parameter types that keeps the shared label, description, unit, editing, validation
    /// and visibility state in the internal property store by id.
    /// </summary>
    public abstract class ParameterWithBaseProperties: TypeParameterBase, IBaseProperties
    {
        protected ParameterWithBaseProperties(ValueSource valueSource)
            : base(valueSource)
        {
        }
    
        #region Base properties
        public ResourceToken Label
        {
            get
            {
                return GetInternalValue<ResourceToken>(LabelId);
            }

            set
            {
                SetInternalValue(LabelId, value);
            }
        }

        public ResourceToken Description
        {
            get
            {
                return GetInternalValue<ResourceToken>(DescriptionId);
            }

            set
            {
                SetInternalValue(DescriptionId, value);
            }
        }

        public ResourceToken Unit
        {
            get
            {
                return GetInternalValue<ResourceToken>(UnitId);
            }

            set
            {
                SetInternalValue(UnitId, value);
            }
        }

        public bool IsEditable
        {
            get
            {
                return GetInternalValue<bool>(IsEditableId);
            }

            set
            {
                SetInternalValue(IsEditableId, value);
            }
        }

        /// <summary>
        /// Written by the validation of derived types together with ValidationError; a valid result
        /// sets ValidationError to null.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return GetInternalValue<bool>(IsValidId);
            }

            set
            {
                SetInternalValue(IsValidId, value);
            }
        }

        /// <summary>
        /// Null while IsValid is true; otherwise a localized token naming the failed rule.
        /// </summary>
        public ResourceToken ValidationError
        {
            get
            {
                return GetInternalValue<ResourceToken>(ValidationErrorId);
            }

            set
            {
                SetInternalValue(ValidationErrorId, value);
            }
        }

        public bool Visible
        {
            get
            {
                return GetInternalValue<bool>(VisibleId);
            }

            set
            {
                SetInternalValue(VisibleId, value);
            }
        }

        public bool Active
        {
            get
            {
                return GetInternalValue<bool>(ActiveId);
            }

            set
            {
                SetInternalValue(ActiveId, value);
            }
        }
        #endregion Base properties
    }
}
