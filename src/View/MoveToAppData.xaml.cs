/*
 * Closing screen shown after the move to AppData. Its button ends the process.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MelvaRa.View
{
    /// <summary>
    /// Логика взаимодействия для MoveToAppData.xaml
    /// </summary>
    public partial class MoveToAppData : UserControl
    {
        public MoveToAppData()
        {
            InitializeComponent();
            BtClose.Content = Langs.GetLangValue("close");
            TbMoveToAppDataEnd.Text = Langs.GetLangValue("moveToAppDataEnd");
        }

        private void BtClose_OnClick(object sender, RoutedEventArgs e)
        {
            // Exits with code 0 directly, regardless of the application's shutdown settings.
            Environment.Exit(0);
        }
    }
}
