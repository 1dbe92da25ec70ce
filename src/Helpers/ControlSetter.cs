namespace MelvaRa.Helpers
{
    using System;
    using System.Windows.Controls;
    using MelvaRa.Models;
    using MelvaRa.View;
    using MelvaRa.ViewModels;

    /// <summary>Switches the pages of the main window</summary>
    public static class ControlSetter
    {
        /// <summary>
        /// Shows the page in the main window in place of the one before, bound to the view model.
        /// It runs the same in silent mode, where the window is hidden.
        /// </summary>
        /// <param name="page">Page</param>
        /// <param name="mainViewModel">Main VM</param>
        /// <param name="hasLowerDisk">True - the installation can be moved to AppData (Update page)</param>
        public static void SetControl(PageControl page, MainViewModel mainViewModel, bool hasLowerDisk = false)
        {
            UserControl control;
            switch (page)
            {
                case PageControl.Welcome:
                    control = new Welcome(mainViewModel);
                    break;
                case PageControl.License:
                    control = new License();
                    break;
                case PageControl.SelectProducts:
                    control = new SelectProducts(mainViewModel);
                    break;
                case PageControl.Update:
                    control = new Update(hasLowerDisk);
                    break;
                case PageControl.MoveToAppData:
                    control = new MoveToAppData();
                    break;
                case PageControl.Installation:
                    control = new Installation();
                    break;
                case PageControl.End:
                    control = new End();
                    break;
                case PageControl.NewVersion:
                    control = new NewVersion();
                    break;
                case PageControl.NoWebConnection:
                    control = new NoWebConnection();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(page), page, null);
            }

            control.DataContext = mainViewModel;
            mainViewModel.MainWindow.GridContent.Children.Clear();
            mainViewModel.MainWindow.GridContent.Children.Add(control);
        }
    }
}
