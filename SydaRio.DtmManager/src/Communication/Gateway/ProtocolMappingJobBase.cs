/*
 * Translates one child transaction between child and parent protocols and restores the child's
 * transaction ids on the way back. MapRequests gives each request a fresh GUID id and remembers
 * the original. MapResponses converts parent responses, swaps the ids back, then forgets those
 * mappings. Derived classes supply the conversions and the round state read by the gateway
 * channel, and may raise AbortChildConnectionRequired.
 */
using System;
using System.Collections.Generic;
using Fdt;
using Fdt.Communication;

namespace SydaRio.DtmManager.Communication.Gateway;

public abstract class ProtocolMappingJobBase : INotifyAbortChildConnectionRequired
{
    /// <summary>
    /// Maps each generated request id to the original child id; MapRequests fills it, MapResponses
    /// empties it, and it persists across rounds of one job.
    /// </summary>
    private readonly IDictionary<string, string> _transactionIdMappings;

    protected ProtocolMappingJobBase()
    {
        _transactionIdMappings = new Dictionary<string, string>();
    }

    public event AbortChildConnectionRequiredEventHandler AbortChildConnectionRequired;

    public abstract bool NeedMoreTransactions { get; }

    public abstract int PercentTransactionsCreation { get; }

    public FdtList<TransactionRequest> MapRequests(FdtList<TransactionRequest> childRequests, Guid communicationReference)
    {
        var copiedChildRequests = childRequests.Clone();
        var transactionIdMapping = new Dictionary<string, string>();
        foreach (var childRequest in copiedChildRequests)
        {
            // A fresh GUID per request keeps parent-side ids distinct even if child ids repeat:
            // two child requests with id A get two different ids that both map back to A.
            var dupId = Guid.NewGuid().ToString();
            var origId = childRequest.Id;
            transactionIdMapping[dupId] = origId;
            childRequest.Id = dupId;
        }

        var parentRequests = ConvertChildRequestsToParentRequests(copiedChildRequests, communicationReference);

        // Mappings are stored only after the conversion succeeds, so a throwing conversion leaves
        // none behind; Add throws on a duplicate key.
        foreach (var pair in transactionIdMapping)
        {
            _transactionIdMappings.Add(pair);
        }

        return parentRequests;
    }

    public FdtList<TransactionResponse> MapResponses(FdtList<TransactionResponse> parentResponses, Guid communicationReference)
    {

        try
        {
            var childResponses = ConvertParentResponsesToChildResponses(parentResponses, communicationReference).Clone();
            foreach (var childResponse in childResponses)
            {
                // Ids not issued by MapRequests are left unchanged.
                if (_transactionIdMappings.ContainsKey(childResponse.Id))
                {
                    var origId = childResponse.Id;
                    childResponse.Id = _transactionIdMappings[origId];
                }
            }
            return childResponses;
        }
        finally
        {
            // Runs even when the conversion throws, dropping every mapping whose key equals a
            // parent response id; the child ids were already restored above.
            foreach (var parentResponse in parentResponses)
            {
                if (_transactionIdMappings.ContainsKey(parentResponse.Id))
                {
                    _transactionIdMappings.Remove(parentResponse.Id);
                }
            }
        }
    }

    protected abstract AbortMessage ConvertParentAbortMessageToChildAbortMessage(AbortMessage parentAbortMessage, Guid communicationReference);

    protected abstract FdtList<TransactionRequest> ConvertChildRequestsToParentRequests(FdtList<TransactionRequest> childRequests, Guid communicationReference);

    protected abstract FdtList<TransactionResponse> ConvertParentResponsesToChildResponses(FdtList<TransactionResponse> parentResponses, Guid communicationReference);

    public AbortMessage MapAbortMessage(AbortMessage parentAbortMessage, Guid communicationReference)
    {
        return ConvertParentAbortMessageToChildAbortMessage(parentAbortMessage, communicationReference);
    }

    protected void OnAbortChildConnectionRequired(Guid communicationReference, AbortMessage abortMessage)
    {
        if (abortMessage == null)
        {
            throw new ArgumentNullException("abortMessage");
        }

        // Copying the delegate first stops an unsubscribe after the null check from causing a call
        // on null.
        var handler = AbortChildConnectionRequired;
        if (handler != null)
        {
            handler(communicationReference, abortMessage);
        }
    }
}
