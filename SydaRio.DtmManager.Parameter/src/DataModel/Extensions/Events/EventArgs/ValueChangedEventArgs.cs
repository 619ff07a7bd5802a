using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.Rules;

namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Events.EventArgs
{
    /// <summary>
    /// Describes the arguments passed by events that signal changes
    /// to a value element.
    /// </summary>
    public class ValueChangedEventArgs : ChangeEventArgs
    {
        /// <summary>
        /// OldValue is read before the write and NewValue is the requested value; either may be
        /// null. Source is what the caller passed, or Unspecified for the two-argument SetValue.
        /// </summary>
        public ValueChangedEventArgs(ElementPath path, object oldValue, object newValue, ValueSource source)
            : base(path)
        {
            OldValue = oldValue;
            NewValue = newValue;
            Source = source;
        }

        public object OldValue { get; private set; }
        public object NewValue { get; private set; }

        /// <summary>
        /// Returns the source from where the value change was initiated.
        /// </summary>
        public ValueSource Source { get; private set; }
    }
}
