using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace MelvaRa
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>Initializes a new instance of the <see cref="MainWindow"/> class.</summary>
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Pressing the left button anywhere on the border drags the window, which has no system
        /// title bar because WindowStyle is None.
        /// </summary>
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void BtClose_OnClick(object sender, RoutedEventArgs e)
        {
            // Closing the window shuts down the whole application rather than only this window.
            Application.Current.Shutdown();
        }

        private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start("https://lanletro.example");
        }
    }
}
