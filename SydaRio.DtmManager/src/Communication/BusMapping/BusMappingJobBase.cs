using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using SydaRio.DtmManager.Communication.BusMapping.Logging;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter;
using SydaRio.DtmManager.Parameter.Types;
using Fdt;
using Fdt.Communication;

namespace SydaRio.DtmManager.Communication.BusMapping;

/// <summary>
/// Base class of the class for create transaction requests and analyze transaction responses.
/// </summary>
public abstract class BusMappingJobBase
{
    /// <summary>
    /// Id of the parameter property whose value is logged.
    /// </summary>
    private const ushort ValuePropertyId = 17;

    private readonly ResourceToken _failedToCreateRequestToken;
    private readonly ResourceToken _failedToAnalyzeResponseToken;

    /// <summary>
    /// Initializes a new instance of the <see cref="BusMappingJobBase"/> class.
    /// </summary>
    /// <param name="basicInitData">The basic init data.</param>
    protected BusMappingJobBase(BusMappingJobBasicInitData basicInitData)
    {
        // Both request lists may be empty on their own, but not both at once. Every collection and
        // the logger must be non-null, while ResourceProvider and CultureInfo are not checked.
        if (basicInitData == null)
        {
            throw new ArgumentNullException("basicInitData");
        }
        if (basicInitData.ParameterReadRequests == null)
        {
            throw new ArgumentException("The 'ParameterReadRequests' property of 'basicInitData' can't be null.", "basicInitData");
        }
        if (basicInitData.ParameterWriteRequests == null)
        {
            throw new ArgumentException("The 'ParameterWriteRequests' property of 'basicInitData' can't be null.", "basicInitData");
        }
        if (basicInitData.ParameterModelWorkingCopy == null)
        {
            throw new ArgumentException("The 'ParameterModelWorkingCopy' property of 'basicInitData' can't be null.", "basicInitData");
        }
        if (basicInitData.BusMappingLogger == null)
        {
            throw new ArgumentException("The 'BusMappingLogger' property of 'basicInitData' can't be null.", "basicInitData");
        }
        if (basicInitData.ParameterReadRequests.Count == 0 && basicInitData.ParameterWriteRequests.Count == 0)
        {
            throw new ArgumentException("The 'ParameterReadRequests' and 'ParameterWriteRequests' properties can't be both emptry.", "basicInitData");
        }

        ReadRequests = basicInitData.ParameterReadRequests;
        WriteRequests = basicInitData.ParameterWriteRequests;
        WorkingCopy = basicInitData.ParameterModelWorkingCopy;
        BusMappingLogger = basicInitData.BusMappingLogger;
        ResourceProvider = basicInitData.ResourceProvider;
        CultureInfo = basicInitData.CultureInfo;

        _failedToCreateRequestToken =
            new ResourceToken("dtmMANAGER3_Standard_Library", "FailedToCreateTransactionRequest");
        _failedToAnalyzeResponseToken =
            new ResourceToken("dtmMANAGER3_Standard_Library", "FailedToAnalyzeTransactionResponse");
    }

    /// <summary>
    /// Gets the bus mapping logger.
    /// </summary>
    public IBusMappingLogger BusMappingLogger { get; private set; }

    /// <summary>
    /// Gets a value indicating whether more transactions are needed.
    /// </summary>
    public abstract bool NeedMoreTransactions { get; }

    /// <summary>
    /// Gets the percentage of the created transactions.
    /// </summary>
    public abstract int PercentTransactionsCreation { get; }

    /// <summary>
    /// Gets the parameter read requests.
    /// </summary>
    protected ReadOnlyCollection<ParameterReadRequest> ReadRequests { get; private set; }

    /// <summary>
    /// Gets the parameter write requests.
    /// </summary>
    protected ReadOnlyCollection<ParameterWriteRequest> WriteRequests { get; private set; }

    /// <summary>
    /// Gets the <see cref="IParameterModel"/> working copy.
    /// </summary>
    protected IWorkingCopy WorkingCopy { get; private set; }

    /// <summary>
    /// Gets the resource provider.
    /// </summary>
    protected IResourceProvider ResourceProvider { get; private set; }

    /// <summary>
    /// Gets the culture information.
    /// </summary>
    protected CultureInfo CultureInfo { get; private set; }

    /// <summary>
    /// Create transaction requests.
    /// </summary>
    /// <returns>The result transaction requests.</returns>
    public FdtList<TransactionRequest> CreateCommunicationRequests()
    {
        // Order matters: the requested parameters are logged before the requests are built, and
        // the built requests are logged afterwards.
        LogRequestedParameters();
        var transactionRequests = CreateTransactionRequests();
        LogTransactionRequests(transactionRequests);
        return transactionRequests;
    }

    public void MapCommunicationResponses(FdtList<TransactionResponse> responses, FdtList<TransactionRequest> requests)
    {
        // Responses are logged before mapping, so they stay in the log even if the mapping throws.
        LogTransactionResponse(responses, requests);
        MapTransactionResponses(responses, requests);
    }

    /// <summary>
    /// Gets the failed to create request message.
    /// </summary>
    /// <returns>The failed to create request message.</returns>
    public virtual string GetCreateRequestFailedMessage()
    {
        // ResourceProvider is not checked in the constructor, so this needs a provider to have
        // been supplied.
        return ResourceProvider.TranslateToken(_failedToCreateRequestToken, CultureInfo);
    }

    /// <summary>
    /// Gets the analyze response failed message.
    /// </summary>
    /// <returns>The anlayze response failed message.</returns>
    public virtual string GetAnalyzeResponseFailedMessage()
    {
        return ResourceProvider.TranslateToken(_failedToAnalyzeResponseToken, CultureInfo);
    }

    private void LogRequestedParameters()
    {
        LogParametersToRead();
        LogParametersToWrite();
    }

    /// <summary>
    /// Determines how the parameters to read which were not filterd out through parameter filters should be logged.
    /// </summary>
    protected virtual void LogParametersToRead()
    {
        var parameterDataEnumerable = new List<ParameterData>();
        foreach (var parameterReadRequest in ReadRequests)
        {
            var parameterUuid = parameterReadRequest.ParameterId;
            IParameter parameter = WorkingCopy.ParameterAccess.GetParameter(parameterUuid);
            if (parameter != null)
            {
                if (parameter.HasProperty(ValuePropertyId))
                {
                    var value = parameter.GetProperty<object>(ValuePropertyId);
                    // For reads only the value's type name is logged, since the current value has
                    // not been read from the device yet.
                    string valueString = value.GetType().Name;
                    parameterDataEnumerable.Add(new ParameterData(parameterUuid, valueString));
                }
                else
                {
                    // Parameters without a value or missing from the model are still logged with
                    // an explanatory text, so every request appears in the log.
                    parameterDataEnumerable.Add(new ParameterData(parameterUuid, string.Format("Parameter '{0}' doesn't have value property.", parameterUuid)));
                }
            }
            else
            {
                parameterDataEnumerable.Add(new ParameterData(parameterUuid, string.Format("Can't get parameter '{0}' from parameter model.", parameterUuid)));
            }
        }

        BusMappingLogger.LogParametersToRead(parameterDataEnumerable.AsReadOnly());
    }

    /// <summary>
    /// Determines how the parameters to write which were not filterd out through parameter filters should be logged.
    /// </summary>
    protected virtual void LogParametersToWrite()
    {
        var parameterDataEnumerable = new List<ParameterData>();
        foreach (var parameterWriteRequest in WriteRequests)
        {
            var parameterUuid = parameterWriteRequest.ParameterId;
            IParameter parameter = WorkingCopy.ParameterAccess.GetParameter(parameterUuid);
            if (parameter != null)
            {
                if (parameter.HasProperty(ValuePropertyId))
                {
                    // For writes the value itself is logged, because it is the value sent to the
                    // device.
                    object value = parameter.GetProperty<object>(ValuePropertyId);
                    parameterDataEnumerable.Add(new ParameterData(parameterUuid, value));
                }
                else
                {
                    parameterDataEnumerable.Add(new ParameterData(parameterUuid, string.Format("Parameter '{0}' doesn't have value property.", parameterUuid)));
                }
            }
            else
            {
                parameterDataEnumerable.Add(new ParameterData(parameterUuid, string.Format("Can't get parameter '{0}' from parameter model.", parameterUuid)));
            }
        }

        BusMappingLogger.LogParametersToRead(parameterDataEnumerable.AsReadOnly());
    }

    /// <summary>
    /// Determines how the created transaction requests should be logged.
    /// </summary>
    /// <param name="transactionRequests">The transaction requests.</param>
    protected virtual void LogTransactionRequests(IEnumerable<TransactionRequest> transactionRequests)
    {
        // Copied into a list so the logger receives a read-only snapshot.
        var requests = new List<TransactionRequest>();
        foreach (var transactionRequest in transactionRequests)
        {
            requests.Add(transactionRequest);
        }

        BusMappingLogger.LogTransactionRequests(requests.AsReadOnly());
    }

    /// <summary>
    /// Determines how the analyzed transaction responses should be logged.
    /// </summary>
    /// <param name="transactionResponses">The transaction responses.</param>
    /// <param name="transactionRequests">The transaction requests.</param>
    protected virtual void LogTransactionResponse(IEnumerable<TransactionResponse> transactionResponses, FdtList<TransactionRequest> transactionRequests)
    {
        var requests = new List<TransactionRequest>();
        foreach (var transactionRequest in transactionRequests)
        {
            requests.Add(transactionRequest);
        }

        var responses = new List<TransactionResponse>();
        foreach (var transactionResponse in transactionResponses)
        {
            responses.Add(transactionResponse);
        }

        BusMappingLogger.LogTransactionResponses(responses.AsReadOnly(), requests.AsReadOnly());
    }

    protected abstract FdtList<TransactionRequest> CreateTransactionRequests();

    protected abstract void MapTransactionResponses(FdtList<TransactionResponse> responses, FdtList<TransactionRequest> requests);
}
