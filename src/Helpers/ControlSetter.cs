namespace MelvaRa.Helpers
{
    using System;
    using MelvaRa.Models;
    using MelvaRa.ViewModels;

    /// <summary>Switches the pages of the main window</summary>
    public static class ControlSetter
    {
        /// <summary>Shows the page</summary>
        public static void SetControl(PageControl page, MainViewModel mainViewModel, bool hasLowerDisk = false)
        {
            throw new NotImplementedException("Pages: ControlSetter, the four missing views, and the bindings of the existing ones");
        }
    }
}
