/*
 * Base class for view models. It raises PropertyChanged for a given property name, and it caches
 * DelegateCommand instances by name, so a bound command property returns the same object on every
 * read.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace lorvoFen.mvvm {
    public class ViewModelBase : INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;
        private Dictionary<string, DelegateCommand> _commands;

        public ViewModelBase() {
            _commands = new Dictionary<string, DelegateCommand>();
        }

        protected virtual void RaisePropertyChanged(string propertyName) {
            // Copies the delegate to a local first, so a handler removed between the null check
            // and the call cannot lead to a null invocation.
            var handler = PropertyChanged;
            if (null != handler) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected DelegateCommand GetDelegateCommand(string commandName, System.Action method) {
            // Only the first call for a name creates the command. Later calls return the cached
            // one and ignore the method passed, so one name must not be reused for different
            // actions.
            if(false == _commands.ContainsKey(commandName)) {
                _commands.Add(commandName, new DelegateCommand(method));
            }
            return _commands[commandName];
        }

        /// <summary>
        /// Shares the cache with the overload above; a name first registered without an enabler
        /// keeps its always-true check.
        /// </summary>
        protected DelegateCommand GetDelegateCommand(string commandName, System.Action method, System.Func<bool> enabler) {
            if (false == _commands.ContainsKey(commandName)) {
                _commands.Add(commandName, new DelegateCommand(method, enabler));
            }
            return _commands[commandName];
        }
    }
}
