using Calabash.Common;
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Calabash.UI.Common
{
    public abstract class ViewModel : IViewModel, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void TriggerPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// A command that can always run.
    /// </summary>
    public class CalabashCommand : ICommand
    {
        private readonly Action<object> execute;

        public CalabashCommand(Action<object> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }

    /// <summary>
    /// Creates view models from the keyed IViewModel registrations.
    /// </summary>
    [Inject(LifetimeType.Singleton)]
    public class ViewModelFactory : IViewModelFactory
    {
        private readonly ICalabashServiceProvider serviceProvider;

        public ViewModelFactory(ICalabashServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        public IViewModel Create(string key)
        {
            return serviceProvider.GetService<IViewModel>(key);
        }
    }
}
