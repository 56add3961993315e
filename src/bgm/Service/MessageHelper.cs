/*
 * Shows modal message and question dialogs built from the module's messagebox.xaml window. Both
 * public methods go through Show, which configures the window's IMessageBox data context and
 * centres the window on the owner or the screen. ShowMessage returns None whatever the user
 * clicks. ShowQuestion maps true to OK, false to Cancel and null to None.
 */
using System.Windows;
using Calabash.Common;
using Calabash.UI;
using Calabash.UI.Common;
using bgm.Abstract;

namespace bgm.Service
{
    [Inject(LifetimeType.Singleton)]
    public class MessageHelper : IMessageHelper
    {
        private readonly ICalabashModule module;
        public MessageHelper(ICalabashModule calabashModule)
        {
            module = calabashModule;
        }

        public MessageBoxResult ShowMessage(Window owner, string content, string title = "提示")
        {
            Show(owner, content, title, 0);
            return MessageBoxResult.None;
        }

        public MessageBoxResult ShowQuestion(Window owner, string content, string title = "提示")
        {
            var result = Show(owner, content, title, 1);
            if (result == true)
            {
                return MessageBoxResult.OK;
            }
            else if(result == false)
            {
                return MessageBoxResult.Cancel;
            }
            return MessageBoxResult.None;
        }

        /// <summary>
        /// Mode 0 is used for messages and 1 for questions. If the data context is not an
        /// IMessageBox, the window still opens with none of these values set.
        /// </summary>
        private bool? Show(Window owner, string content, string title, int mode)
        {
            Window window = UIHelper.CreateWindow(module, "messagebox.xaml", "bgm.messagebox");
            var msgContext = window.DataContext as IMessageBox;
            if(msgContext != null)
            {
                msgContext.Content = content ;
                msgContext.Title = title;
                msgContext.Mode = mode;
            }

            if(owner != null)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            // Blocks until the dialog closes and returns the DialogResult the window set.
            return window.ShowDialog();
        }
    }
}
