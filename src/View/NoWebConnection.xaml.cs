using System.Windows;
using System.Windows.Controls;
using MelvaRa.ViewModels;

namespace MelvaRa.View
{
    /// <summary>
    /// Логика взаимодействия для NoWebConnection.xaml
    /// </summary>
    public partial class NoWebConnection : UserControl
    {
        public NoWebConnection()
        {
            InitializeComponent();
            TbErr2.Text = Langs.GetLangValue("err2");
            BtShowError.Content = Langs.GetLangValue("showError");
            ChkProxy1.Content = Langs.GetLangValue("proxy1");
            TbProxyAddress.Label = Langs.GetLangValue("proxy2");
            TbProxyPort.Label = Langs.GetLangValue("proxy3");
            TbProxy4.Text = Langs.GetLangValue("proxy4");
            TbProxyLogin.Label = Langs.GetLangValue("proxy5");
            TbProxy6.Text = Langs.GetLangValue("proxy6");
            BtRetry.Content = Langs.GetLangValue("retry");
        }

        /// <summary>
        /// A PasswordBox can't be bound, so the password is handed to the view model here.
        /// </summary>
        private void PbProxyPassword_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is MainViewModel mainViewModel)
                mainViewModel.ProxyPassword = PbProxyPassword.Password;
        }
    }
}
