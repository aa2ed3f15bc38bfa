/*
 * Wraps delegates into an ICommand. Execute passes the parameter to the stored action. CanExecute
 * asks the optional predicate and returns true when there is none. Change notification is left to
 * WPF's CommandManager rather than raised by the command itself.
 */
using System;
using System.Windows.Input;

namespace Zalmevik.WinAgent.ServiceConfig.ViewModel
{
    /// <summary>
    /// Simple command.
    /// </summary>
    public class Command : ICommand
    {
        private readonly string m_text;
        private readonly Action<object> m_execute;
        private readonly Predicate<object> m_canExecute;

        /// <summary>
        /// Construct a simple command.
        /// </summary>
        public Command(Action<object> execute):this(execute, null){}

        /// <summary>
        /// Construct a simple command.
        /// </summary>
        public Command(Action<object> execute, Predicate<object> canExecute)
        {
            // Only the action is required; a null predicate is accepted and makes CanExecute
            // return true for every parameter.
            if (null == execute)
                throw new ArgumentNullException("execute");
            this.m_execute = execute;
            this.m_canExecute = canExecute;
        }

        /// <summary>
        /// Construct a simple command.
        /// </summary>
        public Command(string text, Action<object> execute):this(text, execute, null) {}

        /// <summary>
        /// Construct a simple command.
        /// </summary>
        public Command(string text, Action<object> execute, Predicate<object> canExecute)
        {
            if (null == execute)
                throw new ArgumentNullException("execute");
            // Only the overloads that take text store it; a command built without text returns
            // null from Text.
            this.m_text = text;
            this.m_execute = execute;
            this.m_canExecute = canExecute;
        }

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return (null == m_canExecute || m_canExecute(parameter));
        }

        /// <summary>
        /// Subscribers are attached straight to CommandManager.RequerySuggested, so bound controls
        /// re-query CanExecute whenever WPF suggests a requery; this class never raises the event
        /// on its own.
        /// </summary>
        public event EventHandler CanExecuteChanged {
          add {
              CommandManager.RequerySuggested += value;
          }
            remove {
                CommandManager.RequerySuggested -= value;
            }
        }

        public void Execute(object parameter) {
            this.m_execute(parameter);
        }

        public string Text {
            get { return m_text; }
        }
    }
}
