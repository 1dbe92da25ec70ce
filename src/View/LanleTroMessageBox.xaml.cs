/*
 * Modal themed message box with one or two buttons. The private constructor maps the requested
 * button set to a primary and secondary result and to localized captions. Static Show is the only
 * entry point: it moves to the UI thread if needed, attaches an owner or centers on screen, and
 * shows the dialog modally. It then reads back whichever result the button, Escape key or window
 * close left in _result.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace MelvaRa.View
{
    /// <summary>
    /// Lightweight LanleTro message box for installer dialogs.
    /// </summary>
    public partial class LanleTroMessageBox
    {
        /// <summary>
        /// Results returned by the two buttons, fixed in the constructor; for Ok both are Ok.
        /// </summary>
        private readonly MelvaRa.Helpers.LanleTroMessageBoxResult _primaryResult;
        private readonly MelvaRa.Helpers.LanleTroMessageBoxResult _secondaryResult;
        /// <summary>
        /// Holds the value Show returns; starts as the secondary result so that closing without a
        /// button click counts as the secondary choice.
        /// </summary>
        private MelvaRa.Helpers.LanleTroMessageBoxResult _result;

        private LanleTroMessageBox(
            string message,
            MelvaRa.Helpers.LanleTroMessageBoxButtons buttons,
            MelvaRa.Helpers.LanleTroMessageBoxIcon icon)
        {
            InitializeComponent();

            TbMessage.Text = message;

            switch (buttons)
            {
                case MelvaRa.Helpers.LanleTroMessageBoxButtons.YesNo:
                    _primaryResult = MelvaRa.Helpers.LanleTroMessageBoxResult.Yes;
                    _secondaryResult = MelvaRa.Helpers.LanleTroMessageBoxResult.No;
                    BtPrimary.Content = Langs.GetLangValue("yes");
                    BtSecondary.Content = Langs.GetLangValue("no");
                    BtSecondary.Visibility = Visibility.Visible;
                    break;
                case MelvaRa.Helpers.LanleTroMessageBoxButtons.RetryCancel:
                    _primaryResult = MelvaRa.Helpers.LanleTroMessageBoxResult.Retry;
                    _secondaryResult = MelvaRa.Helpers.LanleTroMessageBoxResult.Cancel;
                    BtPrimary.Content = Langs.GetLangValue("retry");
                    BtSecondary.Content = Langs.GetLangValue("cancel");
                    BtSecondary.Visibility = Visibility.Visible;
                    break;
                // Covers Ok and any unlisted value: one button, and the secondary button is
                // collapsed so only Ok can be chosen.
                default:
                    _primaryResult = MelvaRa.Helpers.LanleTroMessageBoxResult.Ok;
                    _secondaryResult = MelvaRa.Helpers.LanleTroMessageBoxResult.Ok;
                    BtPrimary.Content = Langs.GetLangValue("ok");
                    BtSecondary.Visibility = Visibility.Collapsed;
                    break;
            }

            _result = _secondaryResult;

            // Escape acts like the secondary button, for example No for YesNo or Cancel for
            // RetryCancel.
            PreviewKeyDown += (_, args) =>
            {
                if (args.Key != Key.Escape)
                    return;

                _result = _secondaryResult;
                Close();
            };

            SetIcon(icon);
        }

        /// <summary>
        /// Returns None without showing anything when there is no Application; otherwise it blocks
        /// until the dialog closes.
        /// </summary>
        public static MelvaRa.Helpers.LanleTroMessageBoxResult Show(
            string message,
            MelvaRa.Helpers.LanleTroMessageBoxButtons buttons =
                MelvaRa.Helpers.LanleTroMessageBoxButtons.Ok,
            MelvaRa.Helpers.LanleTroMessageBoxIcon icon =
                MelvaRa.Helpers.LanleTroMessageBoxIcon.Information)
        {
            var app = Application.Current;
            if (app == null)
                return MelvaRa.Helpers.LanleTroMessageBoxResult.None;

            // Calls from other threads re-enter Show synchronously on the dispatcher thread and
            // return its result.
            if (!app.Dispatcher.CheckAccess())
            {
                return app.Dispatcher.Invoke(
                    new Func<MelvaRa.Helpers.LanleTroMessageBoxResult>(() =>
                        Show(message, buttons, icon)));
            }

            var ownerWindow = app.MainWindow;
            var window = new LanleTroMessageBox(message, buttons, icon);
            // A main window that is not loaded or not visible cannot serve as owner, so the dialog
            // centers on screen instead.
            if (ownerWindow != null && ownerWindow.IsLoaded && ownerWindow.IsVisible)
                window.Owner = ownerWindow;
            else
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            var previousShutdownMode = app.ShutdownMode;
            var ownerFallbackUsed = window.Owner == null;
            // With no owner, this dialog may be the only window, and closing it under
            // OnLastWindowClose or OnMainWindowClose would shut the application down; explicit
            // shutdown prevents that while it is open.
            if (ownerFallbackUsed)
            {
                app.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            }

            try
            {
                window.ShowDialog();
            }
            finally
            {
                if (ownerFallbackUsed)
                    app.ShutdownMode = previousShutdownMode;

                // WPF adopts the first window created as MainWindow when none is set, so the saved
                // reference is put back, null included.
                app.MainWindow = ownerWindow;
            }

            return window._result;
        }

        private void SetIcon(MelvaRa.Helpers.LanleTroMessageBoxIcon icon)
        {
            // None hides the whole icon area; every other value shows a glyph.
            if (icon == MelvaRa.Helpers.LanleTroMessageBoxIcon.None)
            {
                GridIcon.Visibility = Visibility.Collapsed;
                return;
            }

            switch (icon)
            {
                case MelvaRa.Helpers.LanleTroMessageBoxIcon.Question:
                    TbIcon.Text = "?";
                    break;
                case MelvaRa.Helpers.LanleTroMessageBoxIcon.Warning:
                case MelvaRa.Helpers.LanleTroMessageBoxIcon.Error:
                    TbIcon.Text = "!";
                    break;
                default:
                    TbIcon.Text = "i";
                    break;
            }

            // Warning and Error use the red resource; Question, Information and anything else use
            // blue.
            var colorKey = icon == MelvaRa.Helpers.LanleTroMessageBoxIcon.Warning ||
                           icon == MelvaRa.Helpers.LanleTroMessageBoxIcon.Error
                ? "MainRed"
                : "MainBlue";
            // If the resource is missing or is not a Brush, the ellipse keeps its XAML fill.
            if (TryFindResource(colorKey) is System.Windows.Media.Brush brush)
                EllipseIcon.Fill = brush;
        }

        private void BtPrimary_OnClick(object sender, RoutedEventArgs e)
        {
            _result = _primaryResult;
            Close();
        }

        private void BtSecondary_OnClick(object sender, RoutedEventArgs e)
        {
            _result = _secondaryResult;
            Close();
        }

        /// <summary>
        /// DragMove throws InvalidOperationException when the left button is no longer down; that
        /// case is ignored so a quick click does nothing.
        /// </summary>
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DragMove();
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
