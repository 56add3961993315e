using Calabash.Common;
using System.Windows;

namespace Calabash.UI.Common
{
    public static class UIHelper
    {
        /// <summary>
        /// Builds a module's window view with the view model registered under viewModelKey as its
        /// DataContext. A view model that is an IMainWindow is handed the window first.
        /// </summary>
        public static Window CreateWindow(ICalabashModule module, string viewName, string viewModelKey)
        {
            var window = (Window)module.CreateUIElement(viewName);
            var factory = ((ICalabashApplication)Application.Current).ServiceProvider.GetService<IViewModelFactory>();
            var view_model = factory.Create(viewModelKey);
            if (view_model is IMainWindow main_window)
            {
                main_window.OwnerWindow = window;
            }
            window.DataContext = view_model;
            return window;
        }
    }
}
