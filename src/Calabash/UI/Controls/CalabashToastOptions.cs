using Calabash.Common;
using Calabash.UI.Common;
using System;
using System.Windows;
using System.Windows.Media;

namespace Calabash.UI.Controls
{
    /// <summary>
    /// The icon the default toast style draws beside the message.
    /// </summary>
    public enum ToastIcons
    {
        None = 0,
        Information,
        Success,
        Warning,
        Error
    }

    /// <summary>
    /// Where a toast appears: relative to its owner window, or to the screen's work area.
    /// </summary>
    public enum ToastLocation
    {
        Default = 0,
        OwnerCenter,
        OwnerLeft,
        OwnerRight,
        OwnerTopLeft,
        OwnerTopCenter,
        OwnerTopRight,
        OwnerBottomLeft,
        OwnerBottomCenter,
        OwnerBottomRight,
        ScreenCenter,
        ScreenLeft,
        ScreenRight,
        ScreenTopLeft,
        ScreenTopCenter,
        ScreenTopRight,
        ScreenBottomLeft,
        ScreenBottomCenter,
        ScreenBottomRight
    }

    /// <summary>
    /// Options for one toast. A zero, null or default value leaves the style's value in place.
    /// </summary>
    public class CalabashToastOptions
    {
        /// <summary>
        /// The resource key of the toast's style; "DefaultToastStyle" when null.
        /// </summary>
        public string Style { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public Thickness Margin { get; set; }
        public ToastIcons Icon { get; set; }
        public double IconSize { get; set; }
        public ToastLocation Location { get; set; }

        /// <summary>
        /// Seconds before the toast closes.
        /// </summary>
        public int Time { get; set; }
        public bool TopMost { get; set; }
        public bool CanManualClose { get; set; }
        public EventHandler<EventArgs> Closed { get; set; }
        public EventHandler<EventArgs> Click { get; set; }
        public Brush Background { get; set; }
        public Brush Foreground { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public CornerRadius CornerRadius { get; set; }
        public FontFamily FontFamily { get; set; }
        public double FontSize { get; set; }
        public FontStyle FontStyle { get; set; } = SystemFonts.MessageFontStyle;
        public FontWeight FontWeight { get; set; } = SystemFonts.CaptionFontWeight;
        public FontStretch FontStretch { get; set; } = FontStretches.Normal;
        public HorizontalAlignment HorizontalContentAlignment { get; set; }
        public VerticalAlignment VerticalContentAlignment { get; set; }
    }

    /// <summary>
    /// Serves Calabash's own dictionaries, DefaultToastStyle among them, to the application.
    /// </summary>
    [Inject(LifetimeType.Singleton)]
    public class ToastResourceDictionariesProvider : ManifestResourceDictionariesProvider
    {
        public ToastResourceDictionariesProvider() : base(new[] { typeof(CalabashToast).Assembly }, "resource", "styles")
        {
        }
    }
}
