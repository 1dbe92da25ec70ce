/*
 * Final installer screen. The constructor fills every text block and the close button from Langs
 * lookups. The close button ends the process, and each other handler passes one fixed web address
 * to Process.Start.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Cursors = System.Windows.Input.Cursors;

namespace MelvaRa.View
{
    /// <summary>
    /// Логика взаимодействия для End.xaml
    /// </summary>
    public partial class End : UserControl
    {
        public End()
        {
            InitializeComponent();
            // Each lookup depends on Langs already knowing the current language, because the
            // strings are set only once, here.
            TbInstall6.Text = Langs.GetLangValue("install6");
            TbInstall7.Text = Langs.GetLangValue("install7");
            TbHasNoInstalledPlugins.Text = Langs.GetLangValue("HasNoInstalledPlugins");
            BtClose.Content = Langs.GetLangValue("close");
            TbJoin1.Text = Langs.GetLangValue("join1");
            TbJoin2.Text = Langs.GetLangValue("join2");
        }

        private void BtClose_OnClick(object sender, RoutedEventArgs e)
        {
            // Environment.Exit ends the process at once with code 0, so closing does not depend on
            // ShutdownMode or on which windows are still open.
            Environment.Exit(0);
        }

        private void BtSocialTelegram_OnClick(object sender, RoutedEventArgs e)
        {
            // Langs.IsCIS() chooses between two fixed channel addresses, one for each language
            // group.
            Process.Start(Langs.IsCIS() ? "https://t.me/ExampleSupport" : "https://t.me/ExampleSupportEn");
        }

        private void BtSocialVk_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start("https://vk.com/example_vendor");
        }

        private void BtSocialFacebook_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start("https://www.facebook.com/groups/example-vendor");
        }

        private void BtSocialYoutube_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start("https://www.youtube.com/c/ExampleVendor");
        }

        private void BtSocialLinkedIn_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start("https://www.linkedin.com/company/example-vendor");
        }

        private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start("https://vendor.example");
        }
    }
}
