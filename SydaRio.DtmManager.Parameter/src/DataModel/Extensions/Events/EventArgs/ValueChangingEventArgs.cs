using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.Rules;

namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Events.EventArgs
{
    /// <summary>
    /// Eventarguments for data model changes that request the approval
    /// of a value change. It contains the new and old value and request
    /// cancelation from observers using <see cref="Cancel"/>.
    /// </summary>
    public class ValueChangingEventArgs : ValueChangedEventArgs
    {
        /// <summary>
        /// Starts uncanceled, and handlers veto through Cancel. The wrapper stops asking further
        /// handlers at the first cancel, and Canceled never returns to false, so a later handler
        /// cannot overrule a veto.
        /// </summary>
        public ValueChangingEventArgs(ElementPath path, object oldValue, object newValue, ValueSource source)
            : base(path, oldValue, newValue, source)
        {
            Canceled = false;
        }

        /// <summary>
        /// Value changes which have to be cancelled later have to use
        /// <see cref="Cancel"/> for the cancelation reason.
        /// </summary>
        public bool Canceled { get; private set; }
        /// <summary>
        /// Null until Cancel is called. Cancel(null) still vetoes, just without a reason.
        /// </summary>
        public string Reason { get; private set; }

        /// <summary>
        /// Cancels the value change request and defines a cancelation
        /// reason. Although the reason is optional it is recommended
        /// to always give a reason why the value change is not allowed.
        /// </summary>
        /// <param name="reason">Reason for cancelation.</param>
        public void Cancel(string reason)
        {
            Reason = reason;
            Canceled = true;
        }
    }
}
