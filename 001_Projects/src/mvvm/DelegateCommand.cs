/*
 * Adapts a parameterless action and an enable check to WPF's ICommand; the command parameter is
 * ignored. CanExecuteChanged forwards handlers to CommandManager.RequerySuggested, so WPF
 * re-queries CanExecute whenever that event fires.
 */
using System;
using System.Windows.Input;

namespace lorvoFen.mvvm {
    public class DelegateCommand : ICommand {
        /// <summary>
        /// Without a check, the command is always executable.
        /// </summary>
        public DelegateCommand(Action execute) :
            this(execute, () => true) {
        }

        /// <summary>
        /// Both delegates are required; a null for either throws ArgumentNullException.
        /// </summary>
        public DelegateCommand(Action execute, Func<bool> canExecute) {
            if (execute == null) {
                throw new ArgumentNullException("execute");
            }
            if (canExecute == null) {
                throw new ArgumentNullException("canExecute");
            }
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public void Execute() {
            execute();
        }

        public bool CanExecute() {
            return canExecute();
        }

        #region ICommand の実装
        bool ICommand.CanExecute(Object parameter) {
            return CanExecute();
        }

        /// <summary>
        /// This command never raises the event itself, so a change in canExecute's result is seen
        /// only when CommandManager raises RequerySuggested.
        /// </summary>
        public event EventHandler CanExecuteChanged {
            add {
                CommandManager.RequerySuggested += value;
            }
            remove {
                CommandManager.RequerySuggested -= value;
            }
        }

        void ICommand.Execute(Object parameter) {
            Execute();
        }
        #endregion

        private Action execute;
        private Func<bool> canExecute;
    }
}
