/*
 * Screen telling the user a newer installer exists. Its link opens the download page and then
 * shuts this installer down.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace MelvaRa.View
{
    /// <summary>
    /// Логика взаимодействия для NewVersion.xaml
    /// </summary>
    public partial class NewVersion : UserControl
    {
        public NewVersion()
        {
            InitializeComponent();
            TbNewVersion1.Text = Langs.GetLangValue("newVersion1");
            TbNewVersion2.Text = Langs.GetLangValue("newVersion2");
            TbNewVersion3.Text = Langs.GetLangValue("newVersion3");
        }

        private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            // The browser is launched first, then Shutdown ends this application through the
            // normal WPF shutdown path.
            Process.Start("https://vendor.example/installer");
            Application.Current.Shutdown();
        }
    }
}
