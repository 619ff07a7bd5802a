/*
 * Abstract base for connectors that process batches of DTM request messages asynchronously.
 * BeginProcessMessages wraps the subclass's DoProcessMessages in a ManualDtmOperation and starts
 * it through the device model's DtmComponent operation service, under one shared group name and
 * with the execution type given at construction. It returns that operation as the IAsyncResult.
 * CancelProcessMessages and EndProcessMessages must receive the same object Begin returned.
 * Subclasses also supply the known message types, which are built once and then cached.
 */
using System;
using System.Collections.Generic;

using Fdt.Dtm.CommonComponent.Contract.DtmOperations;
using Fdt.Dtm.CommonComponent.Contract.Topology;
using Fdt.Dtm.CommonComponent.Infrastructure.DtmOperations;
using Fdt.Dtm;
using Fdt;
using SydaRio.DtmManager.FdtIntegration;
using SydaRio.DtmManager.DtmUiMessages;

namespace SydaRio.DtmManager.ParameterExposure
{
	public abstract class DtmMessageConnectorBase : IDtmMessageConnector
	{
		const string DtmMessagingGroup = "DtmMessaging";
		readonly DeviceModelBase _deviceModel;
		readonly DtmOperationExecutionType _operationExecutionType;
		IEnumerable<Type> _knownMessageTypes;

		protected DtmMessageConnectorBase(DeviceModelBase deviceModel, DtmOperationExecutionType dtmOperationExecutionType)
		{
			if (deviceModel == null)
			{
				throw new ArgumentNullException("deviceModel");
			}
			_deviceModel = deviceModel;
			_operationExecutionType = dtmOperationExecutionType;
		}
		protected DeviceModelBase DeviceModel
		{
			get { return _deviceModel; }
		}
		#region IDtmMessageConnector
		public IAsyncResult BeginProcessMessages(IEnumerable<DtmRequestMessage> requestMessages, ProgressCallback<FdtList<DtmResponseMessage>> progressCallback, AsyncCallback callback, object asyncState)
		{
			// The lambda captures requestMessages and progressCallback, so DoProcessMessages is
			// not called here but only when the operation service runs the operation.
			var operation = new ManualDtmOperation<IEnumerable<DtmResponseMessage>>(
				"ProcessDtmMessages",
				(context, cancelToken) => DoProcessMessages(context, cancelToken, requestMessages, progressCallback), callback
				, asyncState);
			_deviceModel.DtmComponent.DtmOperation.Start(DtmMessagingGroup,
				operation,
				_operationExecutionType);
			return operation;
		}
		public abstract void DoProcessMessages(ManualDtmOperation<IEnumerable<DtmResponseMessage>> dtmOperationContext, DtmOperationCancellationToken cancellationToken, IEnumerable<DtmRequestMessage> requestMessages, ProgressCallback<FdtList<DtmResponseMessage>> progressCallback);
		public void CancelProcessMessages(IAsyncResult asyncResult)
		{
			var operation = asyncResult as ManualDtmOperation<IEnumerable<DtmResponseMessage>>;
			if(operation == null)
			{	throw new ArgumentException("Could not interpret the async result.", "asyncResult");	}
			// Cancel is requested only while the operation is still running; an already completed
			// operation is left untouched.
			if (!operation.IsCompleted)
			{	operation.Cancel();	}
		}
		public IEnumerable<DtmResponseMessage> EndProcessMessages(IAsyncResult asyncResult)
		{
			return DtmOperation<IEnumerable<DtmResponseMessage>>.End(asyncResult);
		}
		public IEnumerable<Type> KnownMessageTypes
		{
			get
			{
				// GetKnownMessageTypes runs on the first read and its result is reused; if it
				// returns null, it is called again on the next read.
				return _knownMessageTypes ?? (_knownMessageTypes = GetKnownMessageTypes());
			}
		}
		protected abstract IEnumerable<Type> GetKnownMessageTypes();
		#endregion // IDtmMessageConnector
		/// <summary>
		/// Creates a new instance of <see cref="ErrorResponse"/> which says that the request is not implemented.
		/// </summary>
		protected DtmResponseMessage HandleUnknownRequest(DtmRequestMessage request)
		{
			// A null request produces "(null)" in the error description instead of throwing.
			string requestType = request != null ? request.GetType().FullName : "(null)";
			return new ErrorResponse
			{
				ErrorDescription = string.Format(System.Globalization.CultureInfo.InvariantCulture, "The request of type {0} is not implemented in the DTM business logic.", requestType)
			};
		}
	}
}
