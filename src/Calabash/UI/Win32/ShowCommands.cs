namespace Calabash.UI.Win32
{
    /// <summary>
    /// How a window that the shell opens is shown.
    /// </summary>
    public enum ShowCommands : int
    {
        SW_SHOWNORMAL = 1
    }
}
