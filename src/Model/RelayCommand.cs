using System;
using System.Windows.Input;

namespace GapFillUI.Model
{
    /// <summary>
    /// A command that calls the view model's action, while canExecute allows it.
    /// </summary>
    public class RelayCommand : ICommand
    {
        #region members

        private readonly Action<object> m_Execute;

        private readonly Predicate<object> m_CanExecute;

        #endregion // members

        #region Constructor

        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            m_Execute = execute;
            m_CanExecute = canExecute;
        }

        #endregion // Constructor

        #region ICommand Members

        /// <summary>
        /// Raised with WPF's CommandManager.RequerySuggested, so that the view asks CanExecute again
        /// when the state that it rests on may have changed.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return m_CanExecute == null || m_CanExecute(parameter);
        }

        public void Execute(object parameter)
        {
            m_Execute(parameter);
        }

        #endregion // ICommand Members
    }
}
