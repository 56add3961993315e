using H.NotifyIcon;

namespace bgm.UI
{
    /// <summary>
    /// The root of notifyIcon.xaml. The tray icon shows only once it is Loaded or force created,
    /// and an element built by XamlReader is never Loaded, so it is created here.
    /// </summary>
    public class TrayIcon : TaskbarIcon
    {
        public TrayIcon()
        {
            ForceCreate(false);
        }
    }
}
