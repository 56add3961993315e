using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace bgm.Common
{
    /// <summary>
    /// Finds the main window of a supported player by its window class. The window's text is the
    /// song that plays.
    /// </summary>
    public class PlayerFind
    {
        private static readonly KeyValuePair<string, string>[] players =
        {
            new KeyValuePair<string, string>("kugou_ui", "酷狗音乐"),
            new KeyValuePair<string, string>("OrpheusBrowserHost", "网易云音乐"),
            new KeyValuePair<string, string>("QQMusic_Daemon_Wnd", "QQ音乐"),
        };

        [DllImport("user32", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        /// <summary>
        /// The first supported player's window and name, in the order above; IntPtr.Zero and a
        /// null name when none runs.
        /// </summary>
        private KeyValuePair<string, string> Find(out IntPtr handle)
        {
            foreach (var player in players)
            {
                handle = FindWindow(player.Key, null);
                if (handle != IntPtr.Zero)
                {
                    return player;
                }
            }
            handle = IntPtr.Zero;
            return default;
        }

        public IntPtr FindHandle()
        {
            Find(out IntPtr handle);
            return handle;
        }

        /// <summary>
        /// The running player's name, "" for none.
        /// </summary>
        public string GetMusicType()
        {
            return Find(out _).Value ?? "";
        }

        public string FindTitle(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                return "";
            }
            var title = new StringBuilder(512);
            GetWindowText(handle, title, title.Capacity);
            return title.ToString();
        }

        public string FindTitle()
        {
            return FindTitle(FindHandle());
        }
    }
}
