/*
 * Flags for a working copy's state, where Dirty and Invalid can combine, and the handler that
 * reports state changes.
 */
using System;

namespace SydaRio.DtmManager.Parameter.Parameter.DataModel.Extensions.WorkingCopy
{
    [Flags]
    public enum WorkingCopyState
    {
        Normal = 0,
        Dirty = 0x01,
        Invalid = 0x02
    }

    public delegate void WorkingCopyStateChangedEventHandler(WorkingCopyStateChangedEventArgs eventArgs);
}
