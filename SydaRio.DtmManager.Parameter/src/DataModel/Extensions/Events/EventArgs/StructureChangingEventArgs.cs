/*
 * Adds a cancel flag and a reason to the structure-change event data, so a handler can veto a
 * pending change. Only Cancel can set them from outside.
 */
using SydaRio.DtmManager.Parameter.DataModel.Common;
using System;

namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Events.EventArgs
{
    public class StructureChangingEventArgs : StructureChangedEventArgs
    {
        public StructureChangingEventArgs(ElementPath path, StructureChangeType changeType) : base(path, changeType)
        {
        }

        public bool Canceled { get; private set; }

        public String Reason { get; private set; }

        /// <summary>
        /// Canceled only ever becomes true. A second call overwrites Reason, and a null reason is
        /// stored as given.
        /// </summary>
        public void Cancel(String reason)
        {
            Reason = reason;
            Canceled = true;
        }
    }
}
