/*
 * Event data that hands handlers the current set of parameter control states. The constructor
 * rejects a null collection and stores the reference it is given, and the property can only be set
 * during construction.
 */
using System;
using System.Collections.Generic;

namespace SydaRio.DtmManager.Gui.ViewModel.ParameterControlsState
{
    public class ParameterControlsStateChangedEventArgs
    {
        public ParameterControlsStateChangedEventArgs(IEnumerable<ParameterControlState> parameterControlStateCollection)
        {
            if (parameterControlStateCollection == null)
            {
                throw new ArgumentNullException("parameterControlStateCollection");
            }

            CurrentParameterControlStateCollection = parameterControlStateCollection;
        }

        public IEnumerable<ParameterControlState> CurrentParameterControlStateCollection
        {
            get;
            private set;
        }
    }
}
