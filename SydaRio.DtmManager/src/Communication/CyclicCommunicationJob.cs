/*
 * Polls a device over and over by running a fresh CommunicationJob with the collected read
 * requests, driven by a one-shot timer. Start fires the first run at once. The completion callback
 * of each run re-arms the timer for Interval milliseconds, so runs never overlap and each gap runs
 * from the end of one run to the start of the next. Stop disposes the timer, and the next callback
 * then finds no timer and ends the cycle.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SydaRio.DtmManager.FdtIntegration;
using SydaRio.DtmManager.Globalization;
using System.Globalization;

namespace SydaRio.DtmManager.Communication
{
    public class CyclicCommunicationJob
    {
        private readonly List<ParameterReadRequest> _parameterReadRequests;
        private readonly SydaRio.DtmManager.Parameter.IWorkingCopy _workingCopy;
        private readonly DeviceModelBase _deviceModel;
        private Timer _timer;
        private readonly ResourceToken _auditTrailDescription;
        private readonly CultureInfo _cultureInfo;

        public CyclicCommunicationJob(Guid id, DeviceModelBase deviceModel, SydaRio.DtmManager.Parameter.IWorkingCopy workingCopy, CultureInfo cultureInfo)
            : this(id, deviceModel, workingCopy, new ResourceToken(string.Empty), cultureInfo)
        {
        }

        public CyclicCommunicationJob(Guid id, DeviceModelBase deviceModel, SydaRio.DtmManager.Parameter.IWorkingCopy workingCopy, ResourceToken description, CultureInfo cultureInfo)
        {
            Id = id;
            _workingCopy = workingCopy;
            _deviceModel = deviceModel;
            _parameterReadRequests = new List<ParameterReadRequest>();
            // Default gap between runs, in milliseconds. Interval is read each time the timer is
            // re-armed, so a change takes effect from the next cycle.
            Interval = 5000;
            _auditTrailDescription = description;
            _cultureInfo = cultureInfo;
        }

        public Guid Id { get; private set; }

        public int Interval { get; set; }

        public void AddReadRequest(ParameterReadRequest parameterReadRequest)
        {
            _parameterReadRequests.Add(parameterReadRequest);
        }

        public void Start()
        {
            _timer = new Timer(HandleTimerTick);
            // A due time of 0 with an infinite period makes the timer fire once right away and
            // never again by itself; ExecuteCallback sets each later firing.
            _timer.Change(0, Timeout.Infinite);
        }

        public void Stop()
        {
            _timer.Dispose();
            _timer = null;
        }

        private void HandleTimerTick(object state)
        {
            // A new job is built on every tick, so no execution state carries over between runs;
            // the requests are added in the order they were registered.
            var communicationJob = new CommunicationJob(_deviceModel, _workingCopy, Fdt.Dtm.CommonComponent.Contract.DtmOperations.DtmOperationExecutionType.Asynchronous, _auditTrailDescription, null);
            foreach (var parameterReadRequest in _parameterReadRequests)
                communicationJob.AddReadRequest(parameterReadRequest);
            communicationJob.BeginExecute(ExecuteCallback, null, communicationJob);
        }

        private void ExecuteCallback(IAsyncResult asyncResult)
        {
            
            // Any failure of the run is swallowed so that the code below still re-arms the timer
            // and polling goes on after an error.
            try
            {
                var communicationJob = asyncResult.AsyncState as CommunicationJob;
                if (communicationJob != null) communicationJob.EndExecute(asyncResult);
            }
            catch
            {
            }
            // The field is copied to a local because Stop can null it from another thread between
            // the check and the call; if the timer is disposed in that window, the
            // ObjectDisposedException is ignored and the cycle ends.
            var timer = _timer;
            if(timer != null)
            {
                try
                {
                    timer.Change(Interval, Timeout.Infinite);
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }
    }
}
