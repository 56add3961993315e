/*
 * Hosts the WPF application for the plugin console. The constructor reads the command-line
 * arguments first: it decodes the packed version, starts a watcher that shuts the app down when a
 * named exit event fires, and starts a listener for a named show-window event. OnStartup merges
 * the resource dictionaries, subscribes to bus messages and then initializes the components,
 * passing their progress to the startup controller. When initialization completes, the notify icon
 * is created; when it fails, startup is aborted and the app shuts down. The main window is built
 * lazily on the first show request, and the app ends only through an explicit Shutdown.
 */
using Calabash.Common;
using Calabash.UI;
using Calabash.UI.Common;
using Calabash.UI.Win32;
using bgm.Abstract;
using System;
using System.Linq;
using System.Threading;
using bgm.UI.ViewModels;
using Calabash.Common.Messages;
using bgm.Common;
using Calabash.Util.Win32;
using obsplus.UI;
using System.Threading.Tasks;
using Calabash.Util;

namespace bgm.UI
{
    /// <summary>
    /// A singleton resolved from the container; ICalabashApplication.Run and Shutdown are explicit
    /// members that forward to the WPF base methods.
    /// </summary>
    [Inject(LifetimeType.Singleton)]
    class App : System.Windows.Application, ICalabashApplication
    {
        private readonly ILogger logger;
        private readonly ICalabashServiceProvider serviceProvider;
        private readonly IComponentManger componentManager;
        private readonly IMessageBus messageBus;
        private readonly IStartupController startupController;
        private readonly ICalabashModule module;
        private readonly IAppConfig appConfig;
        private readonly IBgmShowService showService;
        private readonly IApplicationHostConfigure hostConfigure;
        private readonly IMessageHelper messageHelper;

        /// <summary>
        /// Stays null until component initialization completes and CreateNotifyIcon succeeds;
        /// OnExit disposes it only if the created element implements IDisposable.
        /// </summary>
        private System.Windows.UIElement notifyIcon;
        public ICalabashServiceProvider ServiceProvider { get => serviceProvider; }
        private string AppName = "小葫芦BGM插件控制台";

        public App(ICalabashServiceProvider serviceProvider, ILoggerProvider loggerProvider, ICalabashModule calabashModule, IComponentManger componentManager, IMessageBus messageBus, IAppConfig appConfig, IBgmShowService showService, IApplicationHostConfigure hostConfigure, IMessageHelper messageHelper, IAppCommandLineArgs args)
        {
            this.logger = loggerProvider.GetLogger("BGM.App");
            this.messageBus = messageBus;
            this.serviceProvider = serviceProvider;
            this.startupController = serviceProvider.GetService<IStartupController>();
            this.componentManager = componentManager;
            this.module = calabashModule;
            this.appConfig = appConfig;
            this.showService = showService;
            this.hostConfigure = hostConfigure;
            this.messageHelper = messageHelper;
            // Runs before OnStartup, so any window request made here is only queued on the
            // dispatcher, as ShowMainWindow's own comment explains.
            ReadArgs(args);
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
        }

        /// <summary>
        /// Any exception is caught and logged only, and it skips every step after the throw: a
        /// malformed --obs-version stops the exit watcher, the show-window handling and the
        /// WatchEvent listener from starting.
        /// </summary>
        private void ReadArgs(IAppCommandLineArgs args)
        {
            try
            {
                var obsVersionText = "";
                var obsProcessId = "";
                var obsExitEventName = "";
                var showWindowStr = "";
                if (args.TryGetValue("--obs-version", out var versionStr))
                {
                    // The integer packs major in the bits above 24, minor in the next 8 and patch
                    // in the low 16. For example, 469827586 (0x1C010002) decodes to "28.1.2";
                    // major is shifted but not masked.
                    int version = int.Parse(versionStr);
                    int major = (version >> 24);
                    int minor = (version >> 16) & 0xFF;
                    int patch = version & 0xFFFF;
                    obsVersionText = $"{major}.{minor}.{patch}";
                }
                // The process id is read only so it can be logged below.
                args.TryGetValue("--obs-process-id", out obsProcessId);
                if (args.TryGetValue("--obs-exit-event-name", out obsExitEventName))
                {
                    WatchOBS(obsExitEventName);
                }
                if (args.TryGetValue("--show_window", out showWindowStr))
                {
                    // bool.Parse accepts "true" or "false" in any letter case; any other text
                    // throws into the catch, which skips WatchEvent.
                    ShowMainWindow(bool.Parse(showWindowStr));
                }

                WatchEvent();

                logger.Debug($"args obs-version:{versionStr}({obsVersionText}) obs-porcess-id:{obsProcessId} obs-exit-event-name:{obsExitEventName} show_window:{showWindowStr}");
            }
            catch(Exception e)
            {
                logger.Error($"ReadArgs Exception：{e.Message}");
            }
        }

        /// <summary>
        /// Opening and waiting happen on a pool thread. An exception from OpenExisting, for example
        /// when no event has that name, stays inside the task and never reaches ReadArgs' handler.
        /// </summary>
        private void WatchOBS(string obsExitEventName)
        {
            if (string.IsNullOrEmpty(obsExitEventName)) return;
            Task.Run(() =>
            {
                using var exitEvent = EventWaitHandle.OpenExisting(obsExitEventName);
                // Blocks that pool thread for as long as the other process leaves the event
                // unsignalled.
                exitEvent.WaitOne();
                logger.Debug("OBS Exit!");
                // Shutdown is only allowed on the UI thread.
                this.Dispatcher.Invoke(() => Shutdown());
            });
        }

        /// <summary>
        /// Any process that sets the event named after the application mutex plus ".ShowMainWindow"
        /// forces the window forward. The loop never ends, so it holds one pool thread for the life
        /// of the process.
        /// </summary>
        private void WatchEvent()
        {
            Task.Run(() =>
            {
                var eventName = $"{hostConfigure.ApplicationMutexName}.ShowMainWindow";
                // Reuses the event if it already exists; otherwise creates it as auto-reset, so
                // each Set wakes exactly one WaitOne.
                if (!EventWaitHandle.TryOpenExisting(eventName, out var showWindowEvent))
                {
                    showWindowEvent = new EventWaitHandle(false, EventResetMode.AutoReset, eventName);
                }
                // Clears a signal left from before this listener started, so that signal does not
                // pop the window up at once.
                showWindowEvent.Reset();
                while (true)
                {
                    showWindowEvent.WaitOne();
                    ShowMainWindow(true);
                }
            });
        }

        /// <summary>
        /// The condition reduces to isForceShow || !IsConfigured. A forced call always shows the
        /// window; an unforced one shows it only while IsConfigured is still false. Example: with
        /// --show_window false on a first run the window opens and IsConfigured becomes true, and
        /// the same argument on a later launch does nothing.
        /// </summary>
        private void ShowMainWindow(bool isForceShow)
        {
            var oldConfig = appConfig.IsConfigured;
            if (isForceShow || (!isForceShow && !oldConfig))
            {
                //使用过后，配置过了
                appConfig.IsConfigured = true;
                // Callers include pool threads and message-bus handlers, so window access is
                // marshalled onto the UI thread. It is queued, so a call from the constructor runs
                // after OnStartup has merged the resources and initialized the components.
                this.Dispatcher.InvokeAsync(() =>
                {
                    // Reuses the existing window: restores it from minimized, makes it visible
                    // again after the close button hid it, and activates it.
                    if (this.MainWindow != null)
                    {
                        this.MainWindow.WindowState = System.Windows.WindowState.Normal;
                        this.MainWindow.Visibility = System.Windows.Visibility.Visible;
                        this.MainWindow.Show();
                        this.MainWindow.Activate();
                    }
                    else
                    {
                        CreateMainWindow();
                    }
                }
                );
            }
        }

        /// <summary>
        /// Only logs the message and stack trace; an AppDomain unhandled-exception handler cannot
        /// stop the process from terminating.
        /// </summary>
        private void OnUnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject != null && e.ExceptionObject is Exception error)
            {
                logger.Error(error.Message);
                logger.Error(error.StackTrace);
            }
        }

        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            // Hiding or closing windows does not end the app. Only Shutdown calls do: the
            // exit-event watcher, an initialization error or the notify icon's Exit command.
            this.ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;

            // Resources are merged before any component or window is created, so XAML built later
            // can resolve shared styles.
            AddResourceDictionary();

            // Subscriptions are made before AppStarting is published and before Initialize, so
            // messages raised during initialization reach these handlers.
            this.messageBus.Subscre<DefaultVersionInfo>(OnDefaultVersionTip, 9999);
            this.messageBus.Subscre<ShowMainWindow>(OnShowMainWindow, 9999);
            this.messageBus.Subscre<MainWindowClose>(OnMainWindowClose, 9999);
            this.messageBus.Subscre<ComponetInitializeError>(OnComponetInitializeError, 9999);
            this.messageBus.Subscre<ComponetInitializeCompleted>(OnComponetInitializeCompleted, 1);
            this.messageBus.Publish<AppStarting>(new AppStarting());

            this.componentManager.OnProgress += OnStartupProgress;
            this.componentManager.OnMessage += OnStartupMessage;
            componentManager.Initialize();
        }

        private void AddResourceDictionary()
        {
            // Application.Current is this instance, so the Clear and the later Adds through
            // base.Resources act on the same collection; every provider's dictionaries are
            // flattened into one list.
            System.Windows.Application.Current.Resources.MergedDictionaries.Clear();
            var resources = serviceProvider.GetServices<IResourceDictionaryProvider>()
                                .SelectMany(p => p.Resources)
                                .ToList();
            foreach (var d in resources)
            {
                base.Resources.MergedDictionaries.Add(d);
            }
        }

        private void OnStartupMessage(string message)
        {
            startupController.Message(message);
        }

        private void OnStartupProgress(int total, int completed)
        {
            // Maps component progress onto the range 9 to 99. Example: total 4 and completed 2
            // gives 2/4*90+9 = 54; the cast to Double keeps the division from truncating to zero.
            var progress = (Double)completed / total * 90 + 9;
            startupController.Process((int)progress);
        }

        private void OnDefaultVersionTip(DefaultVersionInfo message)
        {
            var downloadLink = message.DownloadLink;
            // Invoke is synchronous, so the publishing thread waits until the user answers; only
            // an OK result opens the download link through the shell.
            base.Dispatcher.Invoke(() =>
            {
                var ret = messageHelper.ShowQuestion(null, $"当前播放器版本暂时未兼容，是否下载兼容版本？", "提示");
                if (ret == System.Windows.MessageBoxResult.OK)
                {
                    Win32Helper.ShellExecute(IntPtr.Zero, "open", downloadLink, null, null, ShowCommands.SW_SHOWNORMAL);
                }
            });
        }

        private void OnShowMainWindow(ShowMainWindow message)
        {
            ShowMainWindow(true);
        }

        private void OnMainWindowClose(MainWindowClose closeMessage)
        {
        }

        /// <summary>
        /// Detaches the progress handlers first, so that no later updates reach the aborted startup
        /// screen; shutdown is then marshalled onto the UI thread.
        /// </summary>
        private void OnComponetInitializeError(ComponetInitializeError msg)
        {
            this.componentManager.OnProgress -= OnStartupProgress;
            this.componentManager.OnMessage -= OnStartupMessage;

            serviceProvider.GetService<IStartupController>().Abort($"组件初始化失败！\n组件名称：{msg.ComponentName}\n错误信息：{msg.Error.Message}", AppName);
            this.Dispatcher.Invoke(() =>
            {
                this.Shutdown();
            });
        }
        /// <summary>
        /// Only the notify icon is created here; the main window waits for a show request.
        /// </summary>
        private void OnComponetInitializeCompleted(ComponetInitializeCompleted obj)
        {
            this.componentManager.OnProgress -= OnStartupProgress;
            this.componentManager.OnMessage -= OnStartupMessage;

            CreateNotifyIcon();
        }

        private void CreateMainWindow()
        {
            // When this is reached from ShowMainWindow's queued delegate, it is already on the UI
            // thread and Invoke runs inline.
            base.Dispatcher.Invoke(() =>
            {
                try
                {
                    var mainWindow = UIHelper.CreateWindow(module, "main.xaml", "bgm.main");
                    mainWindow.Show();
                    mainWindow.Activate();
                    // MainWindow is set only after Show succeeds. If creation throws, it stays
                    // null and the next show request tries to create the window again.
                    this.MainWindow = mainWindow;
                }
                catch (Exception e)
                {
                    logger.Error($"CreateMainWindow Exception：{e.Message} - {e.StackTrace}");
                }
            });
        }

        private void CreateNotifyIcon()
        {
            base.Dispatcher.Invoke(() =>
            {
                try
                {
                    var element = module.CreateUIElement("notifyIcon.xaml");
                    var factory = serviceProvider.GetService<IViewModelFactory>();
                    // The key "bgm.notifyicon" matches the key in NotifyIcon's Inject attribute.
                    element.DataContext = factory.Create("bgm.notifyicon");
                    this.notifyIcon = element;
                }
                catch (Exception e)
                {
                    logger.Error($"CreateNotifyIcon Exception：{e.Message} - {e.StackTrace}");
                }
            });
        }

        protected override void OnExit(System.Windows.ExitEventArgs e)
        {
            try
            {
                // Components are shut down before the icon is disposed; an exception from ShutDown
                // skips the disposal and is only logged.
                this.componentManager.ShutDown();
                if (notifyIcon is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
            }
        }

        int ICalabashApplication.Run()
        {
            return base.Run();
        }

        void ICalabashApplication.Shutdown(int exitCode)
        {
            base.Shutdown(exitCode);
        }
    }
}
