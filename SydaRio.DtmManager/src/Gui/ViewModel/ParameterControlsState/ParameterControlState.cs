using SydaRio.DtmManager.ParameterExposure;

namespace SydaRio.DtmManager.Gui.ViewModel.ParameterControlsState
{
    /// <summary>
    /// The state of one parameter control, as told to the other pages.
    /// </summary>
    public class ParameterControlState
    {
        public ParameterControlState(string id, ParameterState state)
        {
            ParameterControlId = id;
            State = state;
        }

        public string ParameterControlId { get; private set; }

        public ParameterState State { get; private set; }
    }
}
