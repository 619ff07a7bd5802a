/*
 * Defines a serializable exception whose parameterless constructor takes its message from the
 * ExceptionTexts resource class, while the other constructors pass a caller-supplied message
 * straight to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace SydaRio.DtmManager.Parameter.Exceptions {
    [Serializable]
    public class PropertyNotSetException : Exception {
        public PropertyNotSetException()
            : base( global::SydaRio.DtmManager.Resources.ExceptionTexts.PropertyNotSetException ) {
        }

        public PropertyNotSetException( string message )
            : base( message ) {
        }

        public PropertyNotSetException( string message, Exception inner )
            : base( message, inner ) {
        }

        /// <summary>
        /// Called by runtime serialization to rebuild the exception from the stored
        /// SerializationInfo.
        /// </summary>
        protected PropertyNotSetException( SerializationInfo info, StreamingContext context )
            : base( info, context ) {
        }
    }
}
