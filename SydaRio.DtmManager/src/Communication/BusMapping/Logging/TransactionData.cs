/*
 * Pairs one transaction response with its request so both serialize in one log element; the
 * constructor does not check either for null.
 */
using Fdt.Communication;
using System.Runtime.Serialization;

namespace SydaRio.DtmManager.Communication.BusMapping.Logging
{
    [DataContract]
    public class TransactionData
    {
        public TransactionData(TransactionResponse response, TransactionRequest request)
        {
            this.ResponseData = response;
            this.RequestData = request;
        }

        [DataMember]
        public TransactionResponse ResponseData { get; set; }

        [DataMember]
        public TransactionRequest RequestData { get; set; }
    }
}
