// Stand-in for the support framework's UI helpers: HP.SupportFramework.UI.ViewModel (view model base and
// command) and HP.SupportFramework.UI.Navigation.Navigator (page and overlay changes of the main window).
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;

namespace HP.SupportFramework.UI.ViewModel
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;

        public RelayCommand(Action<object> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}

namespace HP.SupportFramework.UI.Navigation
{
    public static class Navigator
    {
        /// <summary>
        /// Raised with the page to show as sender.
        /// </summary>
        public static event EventHandler NavigationUpdated;

        /// <summary>
        /// Raised with the boxed visibility (bool) as sender.
        /// </summary>
        public static event EventHandler OverlayVisibilityChanged;

        public static void NavigateToUserControl(UserControl page)
        {
            NavigationUpdated?.Invoke(page, EventArgs.Empty);
        }

        public static void SetOverlayVisibility(bool visible)
        {
            OverlayVisibilityChanged?.Invoke(visible, EventArgs.Empty);
        }
    }
}
