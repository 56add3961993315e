/*
 * Shows a short message as a fading, borderless popup placed against an owner window or against
 * the screen's work area. The constructor applies a style and any non-default options, measures
 * the message to set the width, wraps the control in a Popup and attaches a MessageToolTipBehavior
 * that carries the timeout. The static Show overloads then run on the application dispatcher, and
 * ShowToast chooses the placement, hooks the owner's move and resize events, computes offsets in
 * SetPopupOffset and opens the popup. The toast closes when the owner window closes, when the
 * popup closes, when it is clicked with manual close enabled, or when Close is called; each path
 * ends by setting IsOpen false and detaching the owner handlers. The owner window and the popup
 * are the state these steps share.
 */
using Calabash.UI.Behaviors;
using Calabash.UI.Common;
using Calabash.Util.Win32;
using Microsoft.Xaml.Behaviors;
using System;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace Calabash.UI.Controls
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class CalabashToast : UserControl
	{

        #region DependencyProperty
        /// <summary>
        /// Each Register call creates a new DependencyProperty owned by CalabashToast, so Width,
        /// Height, Background, BorderBrush and the others here are separate objects from the
        /// inherited properties of the same name. Foreground, FontSize, FontFamily, Margin and
        /// Padding are not registered again, so those still use the inherited ones.
        /// </summary>
        [Obfuscation(Exclude = true)] private static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(CalabashToast), new PropertyMetadata(string.Empty));
        [Obfuscation(Exclude = true)] private static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(CalabashToast), new PropertyMetadata(new CornerRadius(5)));
        [Obfuscation(Exclude = true)] private static readonly DependencyProperty IconSizeProperty = DependencyProperty.Register("IconSize", typeof(double), typeof(CalabashToast), new PropertyMetadata(26d));
        /// <summary>
        /// These default brushes are parsed once, when the class is first initialised, and every
        /// toast shares them as metadata defaults.
        /// </summary>
        [Obfuscation(Exclude = true)] private static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(CalabashToast), new PropertyMetadata(new BrushConverter().ConvertFromString("#FFFFFF") as Brush));
        [Obfuscation(Exclude = true)] private static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(CalabashToast), new PropertyMetadata(new Thickness(0)));
        [Obfuscation(Exclude = true)] private static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(CalabashToast), new PropertyMetadata(new BrushConverter().ConvertFromString("#2E2929") as Brush));
        [Obfuscation(Exclude = true)] private static readonly DependencyProperty HorizontalContentAlignmentProperty = DependencyProperty.Register("HorizontalContentAlignment", typeof(HorizontalAlignment), typeof(CalabashToast), new PropertyMetadata(HorizontalAlignment.Left));
        [Obfuscation(Exclude = true)] private static readonly DependencyProperty VerticalContentAlignmentProperty = DependencyProperty.Register("VerticalContentAlignment", typeof(VerticalAlignment), typeof(CalabashToast), new PropertyMetadata(VerticalAlignment.Center));
        /// <summary>
        /// The 200 default width is normally replaced by the measured text width in
        /// InitFontWidthHeight. The 48 default height is kept unless the options give a non-zero
        /// height.
        /// </summary>
        [Obfuscation(Exclude = true)] private static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(CalabashToast), new PropertyMetadata(200d));
        [Obfuscation(Exclude = true)] private static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(CalabashToast), new PropertyMetadata(48d));
        [Obfuscation(Exclude = true)] private static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(ToastIcons), typeof(CalabashToast), new PropertyMetadata(ToastIcons.None));
        /// <summary>
        /// This value is passed unchanged to the behavior when the popup is created.
        /// </summary>
        [Obfuscation(Exclude = true)] private static readonly DependencyProperty TimeOutProperty = DependencyProperty.Register("TimeOut", typeof(int), typeof(CalabashToast), new PropertyMetadata(5));
        /// <summary>
        /// Default is handled the same way as OwnerCenter in SetPopupOffset, and
        /// GetPopupPlacementTarget maps it to the owner window.
        /// </summary>
        [Obfuscation(Exclude = true)] private static readonly DependencyProperty LocationProperty = DependencyProperty.Register("Location", typeof(ToastLocation), typeof(CalabashToast), new PropertyMetadata(ToastLocation.Default));
        /// <summary>
        /// This value is read only once, in the constructor after Init, to decide whether a click
        /// closes the popup. Changing it later has no effect.
        /// </summary>
        [Obfuscation(Exclude = true)] private static readonly DependencyProperty CanManualCloseProperty = DependencyProperty.Register("CanManualClose", typeof(bool), typeof(CalabashToast), new PropertyMetadata(false));
        #endregion

        #region Properties
        /// <summary>
        /// Message must be set before the text is measured. A null message makes FormattedText
        /// throw inside InitFontWidthHeight, and the width then keeps its earlier value.
        /// </summary>
        private string Message { get { return (string)GetValue(MessageProperty); } set { SetValue(MessageProperty, value); } }
        [Obfuscation(Exclude = true)] private CornerRadius CornerRadius { get { return (CornerRadius)GetValue(CornerRadiusProperty); } set { SetValue(CornerRadiusProperty, value); } }
        [Obfuscation(Exclude = true)] private double IconSize { get { return (double)GetValue(IconSizeProperty); } set { SetValue(IconSizeProperty, value); } }
        [Obfuscation(Exclude = true)] private Brush BorderBrush { get { return (Brush)GetValue(BorderBrushProperty); } set { SetValue(BorderBrushProperty, value); } }
        [Obfuscation(Exclude = true)] private Thickness BorderThickness { get { return (Thickness)GetValue(BorderThicknessProperty); } set { SetValue(BorderThicknessProperty, value); } }
        [Obfuscation(Exclude = true)] private Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }
        [Obfuscation(Exclude = true)] private HorizontalAlignment HorizontalContentAlignment { get { return (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); } set { SetValue(HorizontalContentAlignmentProperty, value); } }
        [Obfuscation(Exclude = true)] private VerticalAlignment VerticalContentAlignment { get { return (VerticalAlignment)GetValue(VerticalContentAlignmentProperty); } set { SetValue(VerticalContentAlignmentProperty, value); } }
        /// <summary>
        /// Inside this class, this private wrapper hides the inherited Width. Plain assignments to
        /// Width here, such as the measured width, therefore write WidthProperty and not the layout
        /// width.
        /// </summary>
        [Obfuscation(Exclude = true)] private double Width { get { return (double)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
        [Obfuscation(Exclude = true)] private double Height { get { return (double)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }
        [Obfuscation(Exclude = true)] private ToastIcons Icon { get { return (ToastIcons)GetValue(IconProperty); } set { SetValue(IconProperty, value); } }
        [Obfuscation(Exclude = true)] private int TimeOut { get { return (int)GetValue(TimeOutProperty); } set { SetValue(TimeOutProperty, value); } }
        [Obfuscation(Exclude = true)] private ToastLocation Location { get { return (ToastLocation)GetValue(LocationProperty); } set { SetValue(LocationProperty, value); } }
        [Obfuscation(Exclude = true)] private bool CanManualClose { get { return (bool)GetValue(CanManualCloseProperty); } set { SetValue(CanManualCloseProperty, value); } }

        #endregion

        #region Fields
        /// <summary>
        /// Only the parameterised constructor assigns this. When no owner is passed, it is the
        /// application's main window. Its Closed, LocationChanged and SizeChanged handlers are
        /// attached here and in ShowToast, and removed in Close.
        /// </summary>
        private readonly Window owner;
        /// <summary>
        /// The popup hosts this control as its Child. Its size is fixed when it is built, but its
        /// offsets are recomputed each time the owner moves or resizes.
        /// </summary>
        private readonly System.Windows.Controls.Primitives.Popup popup;
        #endregion

        #region Events
        /// <summary>
        /// This event is private, so its only handler is options.Closed, added in Init. It is
        /// raised from Popup_Closed, which also runs when Close or Owner_Closed shuts an open
        /// popup.
        /// </summary>
        private event EventHandler<EventArgs> Closed;


        /// <summary>
        /// Rasies the <see cref="Closed"/> event when the toast popup is closed
        /// </summary>
        /// <param name="e">Event Args for the event</param>
        private void RaiseClosed(EventArgs e)
        {
            Closed?.Invoke(this, e);
        }

        /// <summary>
        /// This event is private, so its only handler is options.Click. It is raised only on the
        /// first press of a click sequence.
        /// </summary>
        private event EventHandler<EventArgs> Click;

        /// <summary>
        /// Raises the <see cref="Click"/> event when the toast is clicked
        /// </summary>
        /// <param name="e">Event Args for the event</param>
        private void RaiseClick(EventArgs e)
        {
            Click?.Invoke(this, e);
        }

        #endregion

        #region Ctor
        /// <summary>
        /// Default Ctor
        /// </summary>
        public CalabashToast()
        {

        }

        /// <summary>
        /// Creates a new instance of CalabashToast
        /// </summary>
        /// <param name="owner">The owner window of the toast</param>
        /// <param name="message">The message used for the toast</param>
        /// <param name="options">options to change the style of the calabashtoast</param>
        public CalabashToast(Window owner, string message, CalabashToastOptions options = null)
        {
            // Message is assigned first because InitFontWidthHeight measures it.
            Message = message;
            // Show(msg, options) passes null here, so those toasts are attached to the main
            // window.
            this.owner = owner ?? Application.Current.MainWindow;
            this.owner.Closed += Owner_Closed;
            // Init runs before the measurement so that font options from the caller change the
            // measured width. The measurement then replaces any Width that came from options,
            // unless the measurement throws.
            Init(options);
            InitFontWidthHeight();
            // BeginInit holds back the control's initialisation notification until EndInit, which
            // runs after the popup and behavior are attached.
            this.BeginInit();
            // The popup copies Width and Height once, here, so this must follow the measurement.
            // Later changes to them do not resize the popup. The offsets are computed from both.
            popup = new System.Windows.Controls.Primitives.Popup
            {
                Width = Width,
                Height = Height,
                PopupAnimation = PopupAnimation.Fade,
                AllowsTransparency = true,
                StaysOpen = true,
                IsOpen = false,
                Child = this
            };

            // The behavior is attached to the popup, not to this control. Topmost is true only
            // when options is non-null and options.TopMost is true.
            CreateBehavior(popup, TimeOut, options?.TopMost == true);

            this.EndInit();
            // This handler raises Click. The manual-close handler below is added after it, so on
            // the same press Click is raised before the popup closes.
            MouseLeftButtonDown += UserControl_MouseLeftButtonDown;
            if (CanManualClose)
            {
                // Setting IsOpen false fires popup.Closed, which reaches Popup_Closed. That raises
                // Closed and then calls Close to detach the owner handlers.
                MouseLeftButtonDown += (s, e) => { popup.IsOpen = false; };
            }
        }
        #endregion

        /// <summary>
        /// Each option is applied only when it differs from a sentinel: zero, zero thickness or
        /// corner radius, null, false, or the matching system font value. So an option that equals
        /// its sentinel cannot be applied this way, and the toast keeps its own default. An
        /// exception at any step silently skips all the options after it.
        /// </summary>
        private void Init(CalabashToastOptions options = null)
        {
            try
            {
                // When options or options.Style is null, the resource key "DefaultToastStyle" is
                // used.
                var style = options?.Style ?? "DefaultToastStyle";
                // TryFindResource returns null when the key is not found, which clears Style. A
                // style for another type throws; the options below are applied all the same.
                try
                {
                    Style = TryFindResource(style) as Style;
                }
                catch
                {
                    // ignored
                }
                // With no options, only the style is applied, and every property keeps its
                // registered default.
                if (options == null)
                {
                    return;
                }
                #region 初始化属性
                // Height feeds the popup size and every vertical offset in SetPopupOffset.
                if (options.Height != 0)
                {
                    Height = options.Height;
                }
                if (options.Width != 0)
                {
                    Width = options.Width;
                }

                // Margin is the inherited property. SetPopupOffset reads its Top and Left values
                // only for OwnerTopCenter.
                if (options.Margin != new Thickness(0, 0, 0, 0))
                {
                    Margin = options.Margin;
                }

                if (options.Icon != 0)
                {
                    Icon = options.Icon;
                }

                if (options.Location != 0)
                {
                    Location = options.Location;
                }

                // A Time of 0 keeps the default of 5. The value ends up in the behavior through
                // CreateBehavior.
                if (options.Time != 0)
                {
                    TimeOut = options.Time;
                }

                if (options.Closed != null)
                {
                    Closed += options.Closed;
                }

                if (options.Click != null)
                {
                    Click += options.Click;
                }

                if (options.Background != null)
                {
                    Background = options.Background;
                }

                if (options.Foreground != null)
                {
                    Foreground = options.Foreground;
                }

                // This and the FontWeight check compare against system font values. A style equal
                // to SystemFonts.MessageFontStyle, or a weight equal to
                // SystemFonts.CaptionFontWeight, is therefore not applied.
                if (options.FontStyle != SystemFonts.MessageFontStyle)
                {
                    FontStyle = options.FontStyle;
                }

                if (options.FontStretch != FontStretches.Normal)
                {
                    FontStretch = options.FontStretch;
                }

                if (options.FontSize != 0)
                {
                    FontSize = options.FontSize;
                }

                if (options.FontFamily != null)
                {
                    FontFamily = options.FontFamily;
                }

                if (options.FontWeight != SystemFonts.CaptionFontWeight)
                {
                    FontWeight = options.FontWeight;
                }

                if (options.IconSize != 0)
                {
                    IconSize = options.IconSize;
                }

                if (options.BorderBrush != null)
                {
                    BorderBrush = options.BorderBrush;
                }

                if (options.BorderThickness != new Thickness(0, 0, 0, 0))
                {
                    BorderThickness = options.BorderThickness;
                }

                if (options.HorizontalContentAlignment != 0)
                {
                    HorizontalContentAlignment = options.HorizontalContentAlignment;
                }

                if (options.VerticalContentAlignment != 0)
                {
                    VerticalContentAlignment = options.VerticalContentAlignment;
                }

                if (options.CornerRadius != new CornerRadius(0, 0, 0, 0))
                {
                    CornerRadius = options.CornerRadius;
                }

                // Only true is ever copied, because false is already the default.
                if (options.CanManualClose != false)
                {
                    CanManualClose = options.CanManualClose;
                }
                #endregion
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// 初始化Toast文字宽度
        /// </summary>
        public void InitFontWidthHeight()
        {
            // The width is the measured text width plus the left and right Padding plus 5. For
            // example, text 150 wide with a padding of 10 on each side gives 150 + 10 + 10 + 5 =
            // 175. Height is not measured. Any exception, such as a null Message or no main
            // window, leaves Width unchanged.
            try
            {
                // The DPI is taken from the main window, even when the toast has a different
                // owner.
                var dpi = VisualTreeHelper.GetDpi(Application.Current.MainWindow).PixelsPerDip;
                // When FontFamily is null, the typeface is built from "Yahei". The brush only
                // satisfies the constructor and does not change the measured width.
                FormattedText formattedText = new FormattedText(Message, CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, new Typeface(FontFamily?.Source ?? "Yahei"), FontSize, Brushes.Black, dpi);

                Width = formattedText.Width + Padding.Left + Padding.Right + 5;
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Event that fires when the parent window is closed
        /// Sets <see cref="System.Windows.Controls.Primitives.Popup.IsOpen"/> prop to false
        /// and raises the <see cref="Closed"/> event
        /// </summary>
        /// <param name="sender">Owner window</param>
        /// <param name="e">EventArgs for the event</param>
        private void Owner_Closed(object sender, EventArgs e)
        {
            // If the popup is open, Close shuts it, and Popup_Closed then raises Closed for
            // subscribers.
            Close();
        }

        /// <summary>
        /// Show a toast with the specified message a options.
        /// The owner window will be the main window.
        /// </summary>
        /// <param name="msg">Text of the message</param>
        /// <param name="options">Optional <see cref="CalabashToastOptions"/>></param>
        public static void Show(string msg, CalabashToastOptions options = null)
        {
            // Dispatcher.Invoke runs the delegate synchronously, so the control is created on the
            // UI thread. When Application.Current is null, no toast is created and nothing is
            // shown.
            Application.Current?.Dispatcher.Invoke(new Action(() =>
            {
                ShowToast(new CalabashToast(null, msg, options));

            }));

        }

        /// <summary>
        /// Show a toast with the specified parent window, message and options
        /// </summary>
        /// <param name="owner">Parent window that calls the toast</param>
        /// <param name="msg">Text of the message</param>
        /// <param name="options">Optional <see cref="CalabashToastOptions"/></param>
        public static void Show(Window owner, string msg, CalabashToastOptions options = null)
        {
            // A null owner falls back to the main window in the constructor, the same as the other
            // overload.
            Application.Current?.Dispatcher.Invoke(new Action(() =>
            {
                ShowToast(new CalabashToast(owner, msg, options));

            }));

        }

        /// <summary>
        /// IsPositionUpdate, TimeOut and Topmost are passed straight to the behavior. Adding it to
        /// Interaction.GetBehaviors(element) attaches it to the popup.
        /// </summary>
        private void CreateBehavior(FrameworkElement element, int timeout, bool topMost = false)
        {
            MessageToolTipBehavior behavior = new MessageToolTipBehavior
            {
                IsPositionUpdate = true,
                TimeOut = timeout,
                Topmost = topMost
            };


            Interaction.GetBehaviors(element).Add(behavior);

        }



        /// <summary>
        /// Creates a <see cref="System.Windows.Controls.Primitives.Popup"/> to 
        /// display the toast and position it
        /// </summary>
        /// <param name="toast">Toast to show</param>
        private static void ShowToast(CalabashToast toast)
        {
            // The Show overloads already call this on the dispatcher thread, and Invoke from that
            // thread runs the delegate right away. The placement target must be set before
            // SetPopupOffset, because that method checks for a null target to choose between the
            // owner size and the work-area size.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                toast.popup.Placement = GetPopupPlacementMode(toast);
                toast.popup.PlacementTarget = GetPopupPlacementTarget(toast);
                // These handlers keep the toast next to a moving or resizing owner. Close removes
                // them.
                toast.owner.LocationChanged += toast.UpdatePosition;
                toast.owner.SizeChanged += toast.UpdatePosition;
                SetPopupOffset(toast.popup, toast);
                // The static Popup_Closed handler is added only here, so only toasts that have
                // been shown raise Closed.
                toast.popup.Closed += Popup_Closed;
                // The popup opens last, so it first appears at the offsets just computed.
                toast.popup.IsOpen = true;
            });

        }

        /// <summary>
        /// Updates the popup's location if the window moves or resizes
        /// </summary>
        /// <param name="sender">Owner window</param>
        /// <param name="e">Args for the event</param>
        private void UpdatePosition(object sender, EventArgs e)
        {
            // Only the offsets change. The popup's width and height stay as they were built.
            SetPopupOffset(popup, this);
        }


        /// <summary>
        /// This fills rect with the screen rectangle of the popup's native window. If the child has
        /// no presentation source yet, for example before the first opening, or the handle is zero,
        /// rect stays all zero, and the caller's check on rect.right &gt; rect.left then fails.
        /// </summary>
        private void GetPopupLocation(ref Win32Helper.RECT rect)
        {
            if (popup?.Child != null && owner != null)
            {
                var source = (HwndSource)PresentationSource.FromVisual(popup.Child);
                if (source != null)
                {
                    var hwnd = source.Handle;
                    if (hwnd == IntPtr.Zero)
                    {
                        return;
                    }

                    Win32Helper.GetWindowRect(hwnd, ref rect);
                }
            }
        }
        /// <summary>
        /// Event that fires when the <see cref="System.Windows.Controls.Primitives.Popup"/>
        /// is closed. Calls the <see cref="Close"/> method
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void Popup_Closed(object sender, EventArgs e)
        {
            // One static handler serves every toast and finds its toast through popup.Child.
            // Closed is raised first, then Close detaches the owner handlers. Close may run a
            // second time here after an earlier Close; by then the popup is already closed, and
            // removing handlers that are not attached does nothing.
            if (sender is Popup popup)
            {
                var child = popup.Child as CalabashToast;
                child?.RaiseClosed(e);
                child?.Close();
            }
        }

        /// <summary>
        /// Event that fires when the left mouse button is pressed, raise the click
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Args object</param>
        private void UserControl_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // On a double-click the second press has ClickCount 2, so Click is raised once.
            if (e.ClickCount == 1)
            {
                RaiseClick(e);
            }
        }

        /// <summary>
        /// Gets the placement mode for the popup
        /// </summary>
        /// <param name="toast">Toast message object</param>
        /// <returns>PlacementMode for the popup</returns>
        private static PlacementMode GetPopupPlacementMode(CalabashToast toast)
        {
            // With Left placement, the popup's right edge lines up with the target's left edge.
            // That is why most offsets in SetPopupOffset add popup.Width: it moves the popup back
            // so its left edge sits at the intended point.
            return PlacementMode.Left;
        }

        /// <summary>
        /// Gets the popup placment target, if the user selects a screen position, the owner does not have to be set
        /// </summary>
        /// <param name="toast">Toast message object</param>
        /// <returns>PlacementTarget for the popup</returns>
        private static UIElement GetPopupPlacementTarget(CalabashToast toast)
        {
            // Screen locations use a null target, which makes SetPopupOffset measure against the
            // work area. All other values, Default included, are placed against the owner.
            switch (toast.Location)
            {
                case ToastLocation.ScreenBottomCenter:
                case ToastLocation.ScreenLeft:
                case ToastLocation.ScreenCenter:
                case ToastLocation.ScreenRight:
                case ToastLocation.ScreenTopLeft:
                case ToastLocation.ScreenTopCenter:
                case ToastLocation.ScreenTopRight:
                case ToastLocation.ScreenBottomLeft:
                case ToastLocation.ScreenBottomRight:
                    return null;
                default:
                    return toast.owner;
            }
        }

        /// <summary>
        /// Determines the Horizontal and Vertical offset of the popup
        /// </summary>
        /// <param name="popup">Popup control</param>
        /// <param name="toast">Toast message object</param>
        private static void SetPopupOffset(Popup popup, CalabashToast toast)
        {
            // These are the owner's actual size in device-independent units. For screen locations
            // they are replaced by the work-area size, and the work-area origin is added to those
            // offsets.
            var width = toast.owner.ActualWidth;
            var height = toast.owner.ActualHeight;
            var workleft = SystemParameters.WorkArea.X;
            var worktop = SystemParameters.WorkArea.Y;
            if (popup.PlacementTarget == null)
            {
                width = SystemParameters.WorkArea.Size.Width;
                height = SystemParameters.WorkArea.Size.Height;
            }

            Win32Helper.RECT rect = new Win32Helper.RECT();
            toast.GetPopupLocation(ref rect);
            int fac = 1;
            try
            {
                var pt = toast.owner.PointToScreen(new System.Windows.Point(0, 0));
                // fac becomes -1 when the popup's window exists and its current left edge, less its
                // current offset, lies at or right of the owner's top-left on screen. Only
                // OwnerTopCenter uses fac. Any failure in this block leaves fac at 1.
                if (rect.right > rect.left && rect.left - popup.HorizontalOffset >= pt.X) //floating on the right hand side
                {
                    fac = -1;
                }
            }
            catch
            {
                // ignored
            }

            // Worked example for OwnerCenter: owner 800 by 600, popup 200 by 48. Horizontal = 200
            // + (800 - 200 - 16) / 2 = 492, and vertical = (600 - 48 - 38) / 2 = 257. Owner cases
            // subtract 16 from the width and 38 from the height; screen cases do not, and add the
            // work-area origin instead. A location not listed here leaves both offsets unchanged.
            switch (toast.Location)
            {
                case ToastLocation.OwnerLeft:
                    // Adding popup.Width cancels the Left placement, so the popup's left edge
                    // lines up with the owner's left edge.
                    popup.HorizontalOffset = popup.Width;
                    popup.VerticalOffset = (height - popup.Height - 38) / 2;
                    break;
                case ToastLocation.ScreenLeft:
                    popup.HorizontalOffset = popup.Width + workleft;
                    popup.VerticalOffset = (height - popup.Height) / 2 + worktop;
                    break;
                case ToastLocation.OwnerRight:
                    popup.HorizontalOffset = width - 16;
                    popup.VerticalOffset = (height - popup.Height - 38) / 2;
                    break;
                case ToastLocation.ScreenRight:
                    popup.HorizontalOffset = width + workleft;
                    popup.VerticalOffset = (height - popup.Height) / 2 + worktop;
                    break;
                case ToastLocation.OwnerTopLeft:
                    // OwnerTopLeft and OwnerTopRight set only the horizontal offset. The vertical
                    // offset keeps its current value, which is 0 unless it was set before.
                    popup.HorizontalOffset = popup.Width;
                    break;
                case ToastLocation.ScreenTopLeft:
                    popup.HorizontalOffset = popup.Width + workleft;
                    popup.VerticalOffset = worktop;
                    break;
                case ToastLocation.OwnerTopCenter:
                    popup.VerticalOffset = toast.Margin.Top;
                    // The whole sum is multiplied by fac. For example, with an owner 800 wide, a
                    // popup 200 wide, a left margin of 10 and fac of -1, the result is -(200 + 292
                    // + 10) = -502.
                    popup.HorizontalOffset = (popup.Width + (width - popup.Width - 16) / 2 + toast.Margin.Left) * fac;
                    break;
                case ToastLocation.ScreenTopCenter:
                    popup.HorizontalOffset = popup.Width + (width - popup.Width) / 2 + workleft;
                    popup.VerticalOffset = worktop;
                    break;
                case ToastLocation.OwnerTopRight:
                    popup.HorizontalOffset = width - 16;
                    break;
                case ToastLocation.ScreenTopRight:
                    popup.HorizontalOffset = width + workleft;
                    popup.VerticalOffset = worktop;
                    break;
                case ToastLocation.OwnerBottomLeft:
                    popup.HorizontalOffset = popup.Width;
                    popup.VerticalOffset = height - popup.Height - 38;
                    break;
                case ToastLocation.ScreenBottomLeft:
                    popup.HorizontalOffset = popup.Width + workleft;
                    popup.VerticalOffset = height - popup.Height + worktop;
                    break;
                case ToastLocation.OwnerBottomCenter:
                    popup.HorizontalOffset = popup.Width + (width - popup.Width - 16) / 2;
                    popup.VerticalOffset = height - popup.Height - 38;
                    break;
                case ToastLocation.ScreenBottomCenter:
                    popup.HorizontalOffset = popup.Width + (width - popup.Width) / 2 + workleft;
                    popup.VerticalOffset = height - popup.Height + worktop;
                    break;
                case ToastLocation.OwnerBottomRight:
                    // This simplifies to width - 16, the same horizontal offset as OwnerRight.
                    popup.HorizontalOffset = popup.Width + (width - popup.Width - 16);
                    popup.VerticalOffset = height - popup.Height - 38;
                    break;
                case ToastLocation.ScreenBottomRight:
                    // This simplifies to width + workleft, the same horizontal offset as
                    // ScreenRight.
                    popup.HorizontalOffset = popup.Width + (width - popup.Width) + workleft;
                    popup.VerticalOffset = height - popup.Height + worktop;
                    break;
                case ToastLocation.ScreenCenter:
                    popup.HorizontalOffset = popup.Width + (width - popup.Width) / 2 + workleft;
                    popup.VerticalOffset = (height - popup.Height) / 2 + worktop;
                    break;
                case ToastLocation.OwnerCenter:
                case ToastLocation.Default:
                    popup.HorizontalOffset = popup.Width + (width - popup.Width - 16) / 2;
                    popup.VerticalOffset = (height - popup.Height - 38) / 2;
                    break;
            }
        }

        /// <summary>
        /// close the toast
        /// </summary>
        public void Close()
        {
            // If the popup was open, this raises popup.Closed, which reaches Popup_Closed. The
            // owner handlers are then detached so the owner no longer holds on to this toast.
            popup.IsOpen = false;
            owner.Closed -= Owner_Closed;
            owner.LocationChanged -= UpdatePosition;
            owner.SizeChanged -= UpdatePosition;
        }
    }
}
