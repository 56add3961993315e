/*
 * Contains the view models for the main window and for a message box, plus the CheckMode option
 * item. Main builds its commands, subscribes to CurrentMusicInfo to build the song line, fills in
 * the version and group text, and keeps the translation and progress display selections in step
 * with IAppConfig. The window reaches each view model through the write-only OwnerWindow property
 * after construction, and the commands that move, hide or close the window depend on it.
 * MessageBox turns its OK and Cancel commands into the window's DialogResult.
 */
using Calabash.Common;
using Calabash.UI;
using Calabash.UI.Common;
using Calabash.UI.Win32;
using Calabash.Util.Win32;
using bgm.Abstract;
using bgm.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace bgm.UI.ViewModels;

/// <summary>
/// A new instance for each resolution, registered under "bgm.main", the key App passes when it
/// builds main.xaml.
/// </summary>
[Inject(LifetimeType.InstancePerDependency, typeof(IViewModel), "bgm.main")]
public class Main : ViewModel, IMainWindow
{
    #region Fields
    private readonly ILogger logger;
    private readonly IAppConfig appConfig;
    private readonly IBgmShowService showService;
    private readonly IMessageBus messageBus;
    private readonly IMessageHelper messageHelper;
    private readonly IMusicCore musicCore;
    /// <summary>
    /// Both selections stay null until LoadLocalConfig runs, and stay null when the stored value
    /// matches no entry in its list.
    /// </summary>
    private CheckMode currentTranslationMode;
    private CheckMode currentProgressMode;
    /// <summary>
    /// Toggles between 0 and 1 through CaptureClick.
    /// </summary>
    private int captureMode = 0;
    /// <summary>
    /// Values 0 to 2 are what is stored in appConfig.TranslationMode; the Content text is what the
    /// list shows.
    /// </summary>
    private List<CheckMode> translationModeList = new List<CheckMode>() {
        new CheckMode(){ Value = 0, Content = "不显示"},
        new CheckMode(){ Value = 1, Content = "紧跟歌词显示"},
        new CheckMode(){ Value = 2, Content = "换行显示"},
    };
    private List<CheckMode> progressModeList = new List<CheckMode>() {
        new CheckMode(){ Value = 0, Content = "不显示"},
        new CheckMode(){ Value = 1, Content = "显示"},
        };

    private System.Windows.Window window;
    #endregion

    #region Native Method
    [System.Runtime.InteropServices.DllImport("user32", EntryPoint = "GetWindowThreadProcessId")]
    private static extern int GetWindowThreadProcessId(IntPtr hwnd, out int pid);
    #endregion

    #region Constructor
    public Main(ILoggerProvider loggerProvider, IAppConfig appConfig, IBgmShowService showService, IMessageBus messageBus, IMessageHelper messageHelper, IVersionProvider versionProvider, IMusicCore musicCore)
    {
        this.logger = loggerProvider.GetLogger("BGM.Main");
        this.appConfig = appConfig;
        this.showService = showService;
        this.messageBus = messageBus;
        this.messageHelper = messageHelper;
        this.musicCore = musicCore;

        this.TitleBarDrag = new CalabashCommand(OnTitleBarDrag);
        this.MinClick = new CalabashCommand(OnMinClick);
        this.CloseClick = new CalabashCommand(OnCloseClick);
        this.QQClick = new CalabashCommand(OnQQClick);
        this.HelpClick = new CalabashCommand(OnHelpClick);
        this.SupportClick = new CalabashCommand(OnSupportClick);
        this.SkinClick = new CalabashCommand(OnSkinClick);
        this.CaptureClick = new CalabashCommand(OnCaptureClick);
        this.CheckClick = new CalabashCommand(OnCheckClick);
        // The bus may call the handler off the UI thread, which is why the handler raises its
        // change notice through the dispatcher.
        this.messageBus.Subscre<CurrentMusicInfo>(OnCheckCurrentMusic, 9999);

        UpdateVersionInfo(versionProvider.CoreFileVersion);

        // Applies the config now if it is already loaded, and again on every Ready event; the
        // lambda is never removed.
        if (this.appConfig.IsReady)
        {
            UpdateAppInfo();
        }
        this.appConfig.Ready += (object o, EventArgs e) =>
        {
            UpdateAppInfo();
        };

        LoadLocalConfig();
    }
    #endregion

    #region Method

    /// <summary>
    /// Builds the line as the title followed directly by the progress when progress mode is 1, then
    /// a space and the lyric, then a space and the translation whenever translation mode is 1 or 2.
    /// Example: title "T", progress "01:02", lyric "L", translation "R" gives "T01:02 L R" after
    /// the prefix.
    /// </summary>
    private void OnCheckCurrentMusic(CurrentMusicInfo info)
    {
        if (string.IsNullOrEmpty(info.PlayerType))
        {
            songInfo = "未发现播放器, 请先打开播放器后重试";
        }
        else
        {
            songInfo = $"检测到{info.PlayerType}: {info.Title}";
            if (this.currentProgressMode.Value == 1)
            {
                songInfo += info.Progress;
            }
            songInfo += " " + info.Lyric;
            if (this.currentTranslationMode.Value != 0)
            {
                songInfo += " " + info.Trans;
            }
        }

        // The synchronous Invoke makes the publisher wait until the binding has been notified.
        System.Windows.Application.Current.Dispatcher.Invoke(() =>
        {
            this.TriggerPropertyChanged(nameof(SongInfo));
        });
    }

    private void UpdateVersionInfo(Version usedVersion)
    {
        try
        {
            Version ver = new(usedVersion.Major, usedVersion.Minor, usedVersion.Revision);
            VersionName = $"版本号：{ver}";
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                this.TriggerPropertyChanged(nameof(VersionName));
            });
        }
        catch (Exception ex)
        {
            logger.Error("UpdateVersionInfo Exception:" + ex.Message);
        }
    }

    private void UpdateAppInfo()
    {
        this.QQGroup = "QQ交流群：" + this.appConfig.QQ;

        System.Windows.Application.Current.Dispatcher.Invoke(() =>
        {
            this.TriggerPropertyChanged(nameof(QQGroup));
        });
    }

    /// <summary>
    /// Raises no change notice, because it runs inside the constructor before the view reads the
    /// selections.
    /// </summary>
    private void LoadLocalConfig()
    {
        try
        {
            var translationValue = this.appConfig.TranslationMode;
            this.currentTranslationMode = this.translationModeList.FirstOrDefault(x => x.Value == translationValue);
            var progressValue = this.appConfig.ProgressMode;
            this.currentProgressMode = this.progressModeList.FirstOrDefault(x => x.Value == progressValue);
        }
        catch (Exception e)
        {
            logger.Error($"LoadLocalConfig Exception：{e.Message}");
        }
    }

    private void ShowMessage(string content)
    {
        System.Windows.Application.Current.Dispatcher.Invoke(() =>
        {
            messageHelper.ShowMessage(this.window, content, "提示");
        });
    }

    private void OnTitleBarDrag(object obj)
    {
        try
        {
            // DragMove throws when the left mouse button is not down, and that exception is
            // swallowed here.
            this.window?.DragMove();
        }
        catch
        {
        }
    }

    private void OnMinClick(object obj)
    {
        this.window.WindowState = System.Windows.WindowState.Minimized;
    }

    private void OnCloseClick(object obj)
    {
        // Hides rather than closes, so App.ShowMainWindow can bring the same window back. The
        // message is published on a pool thread, so bus handlers do not run on the UI thread.
        this.window.Hide();
        _ = Task.Run(() =>
        {
            messageBus.Publish<MainWindowClose>(new MainWindowClose());
        });
    }

    private void OnQQClick(object obj)
    {
        OpenUrl(appConfig.QQLink);
    }

    private void OnHelpClick(object obj)
    {
        OpenUrl(appConfig.HelpUrl);
    }

    private void OnSupportClick(object obj)
    {
        OpenUrl(appConfig.SupportUrl);
    }

    private void OnSkinClick(object obj)
    {
        OpenUrl(appConfig.SkinUrl);
    }

    private void OpenUrl(string url)
    {
        // Null or empty URLs are ignored; otherwise the shell's "open" verb hands the URL to its
        // default handler.
        if (!string.IsNullOrEmpty(url))
        {
            Win32Helper.ShellExecute(IntPtr.Zero, "open", url, null, null, ShowCommands.SW_SHOWNORMAL);
        }
    }

    private void OnCaptureClick(object obj)
    {
        // Toggles the mode: 0 becomes 1, and 1 becomes 0.
        captureMode = (captureMode + 1) % 2;
        this.TriggerPropertyChanged(nameof(CaptureMode));
    }

    private void OnCheckClick(object obj)
    {
        // The result reaches the view only through OnCheckCurrentMusic, when a CurrentMusicInfo
        // message arrives.
        musicCore.CheckCurrentMusic();
    }
    #endregion

    #region IMainWindow
    /// <summary>
    /// Write-only; the stored window is what the title-bar, minimize and close commands act on.
    /// </summary>
    public System.Windows.Window OwnerWindow
    {
        set
        {
            this.window = value;
        }
    }
    #endregion

    #region Property

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public System.Windows.Input.ICommand TitleBarDrag { get; }

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public System.Windows.Input.ICommand MinClick { get; }

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public System.Windows.Input.ICommand CloseClick { get; }

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public System.Windows.Input.ICommand QQClick { get; }

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public System.Windows.Input.ICommand HelpClick { get; }

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public System.Windows.Input.ICommand SupportClick { get; }

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public System.Windows.Input.ICommand SkinClick { get; }

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public System.Windows.Input.ICommand CaptureClick { get; }

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public System.Windows.Input.ICommand CheckClick { get; }

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public int CaptureMode { get => captureMode; }

    /// <summary>
    /// Shown until the first CurrentMusicInfo message replaces it.
    /// </summary>
    private string songInfo = "点击检测按钮，进行检测";
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public string SongInfo { get => songInfo; }

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public IEnumerable<ICheckMode> TranslationModeList { get => this.translationModeList; }

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public IEnumerable<ICheckMode> ProgressModeList { get => this.progressModeList; }

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public CheckMode CurrentTranslation
    {
        get => this.currentTranslationMode;
        // Writes the choice straight into the config, so the next song line uses it; no change
        // notice is raised.
        set
        {
            this.currentTranslationMode = value;
            this.appConfig.TranslationMode = value.Value;
        }
    }

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public CheckMode CurrentProgress
    {
        get => this.currentProgressMode;
        set
        {
            this.currentProgressMode = value;
            this.appConfig.ProgressMode = value.Value;
        }
    }

    /// <summary>
    /// Set only inside this class, which raises the change notice itself on the UI thread.
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public string VersionName { get; private set; }

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public string QQGroup { get; private set; }
    #endregion
}

/// <summary>
/// A value-and-label pair for the two option lists; Value is what gets persisted.
/// </summary>
[Obfuscation(Exclude = true, ApplyToMembers = true)]
public class CheckMode : ICheckMode
{
    public int Value { get; set; }

    public string Content { get; set; }
}

/// <summary>
/// A new instance for each resolution, registered under "bgm.messagebox".
/// </summary>
[Inject(LifetimeType.InstancePerDependency, typeof(IViewModel), "bgm.messagebox")]
public class MessageBox : ViewModel, Abstract.IMessageBox
{
    #region Fields
    private System.Windows.Window window;
    #endregion

    #region Constructor
    public MessageBox()
    {
        this.TitleBarDrag = new CalabashCommand(OnTitleBarDrag);
        this.CloseClick = new CalabashCommand(OnCloseClick);
        this.OKClick = new CalabashCommand(OnOKClick);
        this.CancelClick = new CalabashCommand(OnCancelClick);
    }
    #endregion

    #region Method
    private void OnTitleBarDrag(object obj)
    {
        try
        {
            this.window?.DragMove();
        }
        catch
        {
        }
    }

    private void OnCloseClick(object obj)
    {
        // Closing without a choice leaves DialogResult unset, so ShowDialog returns false.
        this.window?.Close();
    }

    private void OnOKClick(object obj)
    {
        if (this.window != null)
        {
            // On a window shown with ShowDialog, setting DialogResult closes it and makes
            // ShowDialog return this value.
            this.window.DialogResult = true;
        }
    }

    private void OnCancelClick(object obj)
    {
        if (this.window != null)
        {
            this.window.DialogResult = false;
        }
    }
    #endregion

    #region IMessageBox
    public System.Windows.Window OwnerWindow
    {
        set
        {
            this.window = value;
        }
    }
    #endregion

    #region Property

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public System.Windows.Input.ICommand TitleBarDrag { get; }

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public System.Windows.Input.ICommand CloseClick { get; }

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public System.Windows.Input.ICommand OKClick { get; }

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public System.Windows.Input.ICommand CancelClick { get; }

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public string Content { get; set; }

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public string Title { get; set; }

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public int Mode { get; set; }
    #endregion
}
