using System;
using System.Collections.ObjectModel;

namespace SydaRio.DtmManager.Parameter.Rules
{
    /// <summary>
    /// Event data carrying the ids of the parameters that have changed.
    /// </summary>
    public class ParametersChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The collection is stored as given and never copied, so changes made through any list it
        /// wraps show up here.
        /// </summary>
        public ParametersChangedEventArgs(ReadOnlyCollection<string> parameterIds)
        {
            ParameterIds = parameterIds;
        }

        public ReadOnlyCollection<string> ParameterIds
        {
            get;
            private set;
        }
    }
}
