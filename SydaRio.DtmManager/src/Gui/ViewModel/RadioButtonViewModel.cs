using System;
using SydaRio.DtmManager.Gui.ViewModel;

namespace SydaRio.DtmManager.Gui.ViewModel
{
    /// <summary>
    /// Represents a radio button within a Dtm Gui control
    /// </summary>    
    public class RadioButtonViewModel : ViewModelElement
    {        
        /// <summary>
        /// Global constants for property names of this View Model (can be used in XAML)
        /// </summary>
        public static class PropertyNames
        {            
            public const string Value = "Value";
            public const string IsSelected = "IsSelected";
            public const string Caption = "Caption";
        }

        private string _caption;        
        private int _value;
        private bool _isSelected;

        /// <summary>
        /// Gets or sets the value that is represented by this radio button
        /// </summary>                
        public int Value
        {
            get { return _value; }
            set { SetProperty(ref _value, value); }
        }

        /// <summary>
        /// Gets or sets the caption of this radio button, i.e. the text that is diaplyed at the button
        /// </summary>        
        public string Caption
        {
            get { return _caption; }
            set { SetProperty(ref _caption, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this radio button is the selected one of the group of radio buttons
        /// </summary>        
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        /// <summary>
        /// Gets/Sets Tag of the button for the gui.
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Caption, Value and Tag decide equality, with Caption compared ordinally and
        /// case-sensitively. IsSelected is left out, so selecting a button changes neither its
        /// equality nor its hash code.
        /// </summary>
        protected bool Equals(RadioButtonViewModel other)
        {
            return string.Equals(_caption, other._caption) && _value == other._value && Equals(Tag, other.Tag);
        }


        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires an exact type match, so a derived instance never equals a base instance and
            // Equals stays symmetric.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            var radioButtonViewModel = obj as RadioButtonViewModel;
            if (radioButtonViewModel == null)
            {
                return false;
            }

            return Equals(radioButtonViewModel);
        }

        /// <summary>
        /// Built from the same fields as Equals. Those fields are settable, so changing them while
        /// the instance is in a hash-based collection makes it unfindable there.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = (_caption != null ? _caption.GetHashCode() : 0);
                // unchecked lets the multiply by 397 wrap on overflow instead of throwing.
                hashCode = (hashCode * 397) ^ _value;
                hashCode = (hashCode * 397) ^ (Tag != null ? Tag.GetHashCode() : 0);
                return hashCode;
            }
        }
        
        /// <summary>
        /// object.Equals returns true for two nulls and false for exactly one null before calling
        /// the override.
        /// </summary>
        public static bool operator ==(RadioButtonViewModel left, RadioButtonViewModel right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(RadioButtonViewModel left, RadioButtonViewModel right)
        {
            return !Equals(left, right);
        }
    }
}
