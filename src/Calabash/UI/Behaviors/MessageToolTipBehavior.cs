using Calabash.Util.Win32;
using Microsoft.Xaml.Behaviors;
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Threading;

namespace Calabash.UI.Behaviors
{
    /// <summary>
    /// Attached to a toast's Popup: each time it opens, it re-applies the offsets, sets the popup
    /// window topmost or not, and closes the popup after TimeOut seconds.
    /// </summary>
    public class MessageToolTipBehavior : Behavior<FrameworkElement>
    {
        private DispatcherTimer timer;

        public bool IsPositionUpdate { get; set; }

        /// <summary>
        /// Seconds the popup stays open.
        /// </summary>
        public int TimeOut { get; set; }

        public bool Topmost { get; set; }

        protected override void OnAttached()
        {
            if (AssociatedObject is Popup popup)
            {
                popup.Opened += OnOpened;
            }
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject is Popup popup)
            {
                popup.Opened -= OnOpened;
            }
            timer?.Stop();
        }

        private void OnOpened(object sender, EventArgs e)
        {
            var popup = (Popup)AssociatedObject;
            if (IsPositionUpdate)
            {
                // The popup moves only when an offset changes, so each is nudged and set back.
                var horizontal_offset = popup.HorizontalOffset;
                var vertical_offset = popup.VerticalOffset;
                popup.HorizontalOffset = horizontal_offset + 1;
                popup.HorizontalOffset = horizontal_offset;
                popup.VerticalOffset = vertical_offset + 1;
                popup.VerticalOffset = vertical_offset;
            }

            if (popup.Child != null && PresentationSource.FromVisual(popup.Child) is HwndSource source)
            {
                Win32Helper.SetWindowPos(source.Handle, Topmost ? Win32Helper.HWND_TOPMOST : Win32Helper.HWND_NOTOPMOST, 0, 0, 0, 0,
                    Win32Helper.SWP_NOMOVE | Win32Helper.SWP_NOSIZE | Win32Helper.SWP_NOACTIVATE);
            }

            timer?.Stop();
            timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(TimeOut) };
            timer.Tick += (s, args) =>
            {
                timer.Stop();
                popup.IsOpen = false;
            };
            timer.Start();
        }
    }
}
