/*
 * Declares an event raised with a communication reference and an abort message when a child
 * connection must be aborted.
 */
using System;
using Fdt.Communication;

namespace SydaRio.DtmManager.Communication.Gateway
{
    public delegate void AbortChildConnectionRequiredEventHandler(Guid communicationReference, AbortMessage abortMessage);

    public interface INotifyAbortChildConnectionRequired
    {
        event AbortChildConnectionRequiredEventHandler AbortChildConnectionRequired;
    }
}
