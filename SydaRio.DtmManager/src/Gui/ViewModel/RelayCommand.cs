/*
 * Wraps a delegate as an ICommand for binding. CanExecute is false while Disable is in effect,
 * otherwise defers to the optional predicate. Enable and Disable raise CanExecuteChanged so bound
 * controls query CanExecute again.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace SydaRio.DtmManager.Gui.ViewModel
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;
        /// <summary>
        /// Takes priority over the predicate: while true, CanExecute returns false whatever
        /// _canExecute would answer.
        /// </summary>
        private bool _disabled;
        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
            _disabled = false;
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // Only the action is required; a null canExecute is accepted and means the command can
            // always run.
            if (execute == null)
                throw new ArgumentNullException("execute");

            this._execute = execute;
            this._canExecute = canExecute;
        }

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            if (_disabled)
                return false;
            return this._canExecute == null || this._canExecute(parameter);
        }
        
        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            this._execute(parameter);
        }

        public void OnCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }
       

        public void Enable()
        {
            // The event fires only on a real transition, so repeated Enable or Disable calls do
            // not make bound controls query again.
            if (_disabled)
            {
                _disabled = false;
                OnCanExecuteChanged();
            }
        }

        public void Disable()
        {
            if (!_disabled)
            {
                _disabled = true;
                OnCanExecuteChanged();
            }
        }
    }
}
