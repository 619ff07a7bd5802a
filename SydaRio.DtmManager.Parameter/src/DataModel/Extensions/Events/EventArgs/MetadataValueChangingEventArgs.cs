using System;
using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.Rules;

namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Events.EventArgs
{
    /// <summary>
    /// Approval request for a metadata value change. It derives from the Changed args so the same
    /// instance can be raised again after the write. Canceled can only go from false to true,
    /// through Cancel.
    /// </summary>
    public class MetadataValueChangingEventArgs : MetadataValueChangedEventArgs
    {
        public MetadataValueChangingEventArgs(ElementPath path, ushort metadataId, object oldValue, object newValue,
                                              ValueSource source)
            : base(path, metadataId, oldValue, newValue, source)
        {
            Canceled = false;
        }

        /// <summary>
        /// Value changes which have to be cancelled later have to use
        /// <see cref="Cancel"/> for the cancelation reason.
        /// </summary>
        public bool Canceled { get; private set; }
        /// <summary>
        /// Stays null until Cancel is called. The wrapper passes it into the denial exception.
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
