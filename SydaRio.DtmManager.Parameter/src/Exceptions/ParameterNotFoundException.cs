/*
 * Defines a serializable exception that carries a parameter identifier string alongside the
 * message and exposes it read-only through ParameterId.
 */
using System;
using System.Runtime.Serialization;

namespace SydaRio.DtmManager.Parameter.Exceptions {
    [Serializable]
    public class ParameterNotFoundException : Exception {
        /// <summary>
        /// Set only by the constructors; the parameterless one stores an empty string rather than
        /// leaving the field null.
        /// </summary>
        private string _parameterId;

        public ParameterNotFoundException() {
            _parameterId = string.Empty;
        }

        /// <summary>
        /// The identifier comes first and the message second, ahead of Exception's own message
        /// argument.
        /// </summary>
        public ParameterNotFoundException( string parameterId, string message )
            : base( message ) {
            _parameterId = parameterId;
        }

        public ParameterNotFoundException( string parameterId, string message, Exception reason )
            : base( message, reason ) {
            _parameterId = parameterId;
        }

        protected ParameterNotFoundException( SerializationInfo info, StreamingContext context )
            : base( info, context ) {
        }

        public string ParameterId {
            get {
                return _parameterId;
            }
        }
    }
}
