/*
 * License page that loads a language-specific RTF offer into a RichTextBox. When Loaded fires, the
 * text is downloaded through the view model's proxy settings while the shared progress indicator
 * is shown. Any failure replaces the content with a localized note and a clickable link. The open
 * button saves the displayed document to a temp file and hands it to the shell.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MelvaRa.Helpers;
using MelvaRa.ViewModels;
using Microsoft.Win32;

namespace MelvaRa.View
{
    using Hyperlink = System.Windows.Documents.Hyperlink;
    using Path = System.IO.Path;

    /// <summary>
    /// Логика взаимодействия для License.xaml
    /// </summary>
    public partial class License
    {
        public License()
        {
            InitializeComponent();
            TbLicense1.Text = Langs.GetLangValue("license1");
            ChkAccept.Content = Langs.GetLangValue("license2");
            TbNext.Text = Langs.GetLangValue("next");
            BtOpenInNotepad.ToolTip = Langs.GetLangValue("license3");
            TbOpenInNotepad.Text = Langs.GetLangValue("open");
            Loaded += OnLoaded;
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Assumes DataContext is already a MainViewModel when Loaded fires; any other value
            // throws here, before the try block.
            var context = (MainViewModel)DataContext;
            context.MainProgressVisibility = Visibility.Visible;

            try
            {
                using var httpClientHandler = new HttpClientHandler();
                Proxy.SetProxy(httpClientHandler, context, false);

                using var client = new HttpClient(httpClientHandler);
                using var stream = await client.GetStreamAsync(
                    $"https://vendor.example/Downloads/PublicOffer/{Langs.LangName}.rtf");

                var rng = new TextRange(RichTextBox.Document.ContentStart, RichTextBox.Document.ContentEnd);
                rng.Load(stream, DataFormats.Rtf);
                // Enabled only after a successful load, so saving an empty document is possible
                // only through the fallback path.
                BtOpenInNotepad.IsEnabled = true;
            }
            catch
            {
                // Any exception, network or RTF parsing alike, leads to the same fallback.
                ShowPublicOfferLink();
            }
            finally
            {
                // Runs on success and on failure, so the progress indicator never stays visible.
                context.MainProgressVisibility = Visibility.Hidden;
            }
        }

        private static string GetPublicOfferUrl()
        {
            // Keeps only the part before the first hyphen, lowercased: "ru-RU" gives "ru". A null
            // or empty name splits to an empty first part, which becomes "en".
            var currentLangCode = (Langs.LangName ?? string.Empty).Split('-')[0].ToLowerInvariant();
            if (string.IsNullOrEmpty(currentLangCode))
                currentLangCode = "en";

            return $"https://vendor.example/{currentLangCode}/publicoffer";
        }

        private void ShowPublicOfferLink()
        {
            var publicOfferUrl = GetPublicOfferUrl();
            var hyperlink = new Hyperlink(new Run(publicOfferUrl))
            {
                NavigateUri = new Uri(publicOfferUrl)
            };
            hyperlink.RequestNavigate += Hyperlink_OnRequestNavigate;

            var paragraph = new Paragraph();
            paragraph.Inlines.Add(new Run(Langs.GetLangValue("license4")));
            paragraph.Inlines.Add(new LineBreak());
            paragraph.Inlines.Add(hyperlink);

            // Clearing first drops any partial content a failed load may have left.
            RichTextBox.Document.Blocks.Clear();
            RichTextBox.Document.Blocks.Add(paragraph);
        }

        private void Hyperlink_OnRequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(e.Uri.AbsoluteUri);
            }
            catch (Exception exception)
            {
                MessageUtils.ShowException(exception);
            }

            // Marked handled even after a failure, so the RichTextBox does not try to navigate on
            // its own.
            e.Handled = true;
        }

        private void BtOpenInNotepad_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // FileMode.Create overwrites the same temp file on every click.
                var filepath = Path.Combine(Path.GetTempPath(), "MelvaRa.License.rtf");
                var rng = new TextRange(RichTextBox.Document.ContentStart, RichTextBox.Document.ContentEnd);
                using (var stream = new FileStream(filepath, FileMode.Create))
                {
                    rng.Save(stream, DataFormats.Rtf);
                }

                // Opens the saved file with the program the system associates with RTF.
                Process.Start(filepath);
            }
            catch (Exception exception)
            {
                MessageUtils.ShowException(exception);
            }
        }
    }
}
