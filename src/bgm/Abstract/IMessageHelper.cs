/*
 * Declares what bgm's message boxes need: a helper that shows a message or a question over an
 * owner window and returns the MessageBoxResult, the box's view model, and a value paired with its
 * text.
 */
using Calabash.UI;
using System.Windows;

namespace bgm.Abstract
{
    public interface IMessageHelper
    {
        MessageBoxResult ShowMessage(Window owner, string content, string title = "提示");
        MessageBoxResult ShowQuestion(Window owner, string content, string title = "提示");
    }

    /// <summary>
    /// The message box's view model. Mode 1 adds the cancel button.
    /// </summary>
    public interface IMessageBox : IMainWindow
    {
        string Content { get; set; }
        string Title { get; set; }
        int Mode { get; set; }
    }

    public interface ICheckMode
    {
        int Value { get; }
        string Content { get; }
    }
}
