/*
 * Backs the notify icon's commands. ShowMainForm publishes ShowMainWindow on a pool thread, and
 * App handles it by forcing the main window forward. Exit calls the application's Shutdown with
 * code 0, which leads to App.OnExit and component shutdown. Because App runs in explicit shutdown
 * mode, this command is one of the ways the process can end.
 */
using Calabash.Common;
using Calabash.UI;
using Calabash.UI.Common;
using Calabash.UI.Win32;
using Calabash.Util;
using bgm.Abstract;
using bgm.Common;
using System.Reflection;
using System.Threading.Tasks;

namespace bgm.UI.ViewModels;

/// <summary>
/// The key "bgm.notifyicon" is the one App.CreateNotifyIcon passes to the view model factory.
/// </summary>
[Inject(LifetimeType.InstancePerDependency, typeof(IViewModel), "bgm.notifyicon")]
public class NotifyIcon : ViewModel
{
    #region Fields
    private readonly IMessageBus messageBus;
    private readonly ICalabashApplication application;
    #endregion

    #region Constructor
    public NotifyIcon(IMessageBus messageBus, ICalabashApplication application)
    {
        this.messageBus = messageBus;
        this.application = application;
        this.ShowMainForm = new CalabashCommand(OnShowMainForm);
        this.Exit = new CalabashCommand(OnExit);
    }
    #endregion

    #region Method
    private void OnShowMainForm(object obj)
    {
        // Published off the UI thread, so App's handler does not run inside the menu click.
        _ = Task.Run(() =>
        {
            messageBus.Publish<ShowMainWindow>(new ShowMainWindow());
        });
    }

    private void OnExit(object obj)
    {
        try
        {
            // Any exception from Shutdown is swallowed, and the app keeps running.
            application.Shutdown(0);
        }
        catch
        {
        }
    }
    #endregion

    #region Property

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public System.Windows.Input.ICommand ShowMainForm { get; }

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public System.Windows.Input.ICommand Exit { get; }

    #endregion
}
