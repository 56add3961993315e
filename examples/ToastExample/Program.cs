using Calabash.UI.Controls;
using System;
using System.Windows;

namespace ToastExample
{
    /// <summary>
    /// Opens a window and shows two toasts over it: one with the default options, one with an
    /// icon at the bottom of the window.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            var app = new Application();
            foreach (var dictionary in new ToastResourceDictionariesProvider().Resources)
            {
                app.Resources.MergedDictionaries.Add(dictionary);
            }

            var window = new Window { Title = "Toast example", Width = 640, Height = 400 };
            window.ContentRendered += (s, e) =>
            {
                CalabashToast.Show(window, "Hello from Calabash");
                CalabashToast.Show(window, "Saved", new CalabashToastOptions { Icon = ToastIcons.Success, Location = ToastLocation.OwnerBottomCenter });
            };
            app.Run(window);
        }
    }
}
