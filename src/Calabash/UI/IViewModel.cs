using System;
using System.Windows;

namespace Calabash.UI
{
    public interface IViewModel
    {
    }

    public interface IViewModelFactory
    {
        /// <summary>
        /// The view model registered under the key, or null for an unknown key.
        /// </summary>
        IViewModel Create(string key);
    }

    /// <summary>
    /// A view model that is handed the window it is shown in.
    /// </summary>
    public interface IMainWindow
    {
        Window OwnerWindow { set; }
    }

    public interface IVersionProvider
    {
        Version CoreFileVersion { get; }
    }
}
