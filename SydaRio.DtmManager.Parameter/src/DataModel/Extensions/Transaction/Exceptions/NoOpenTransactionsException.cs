/*
 * Defines a serializable exception with the four usual constructors, each forwarding its arguments
 * to Exception and adding no state of its own.
 */
using System;
using System.Runtime.Serialization;

namespace SydaRio.DtmManager.Parameter.DataModel.Extensions.Transaction.Exceptions {
    [Serializable]
    public class NoOpenTransactionsException : Exception {
        public NoOpenTransactionsException() {
        }

        public NoOpenTransactionsException( string message )
            : base( message ) {
        }

        public NoOpenTransactionsException( string message, Exception reason )
            : base( message, reason ) {
        }

        /// <summary>
        /// Called by runtime serialization to rebuild the exception from the stored
        /// SerializationInfo.
        /// </summary>
        protected NoOpenTransactionsException( SerializationInfo info,
                                               StreamingContext context )
            : base( info, context ) {
        }
    }
}
