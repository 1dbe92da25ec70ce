using System.Windows.Controls;
using MelvaRa.ViewModels;

namespace MelvaRa.View
{
    /// <summary>
    /// Логика взаимодействия для Welcome.xaml
    /// </summary>
    public partial class Welcome : UserControl
    {
        /// <summary>
        /// The language starts at the installer's own, because Uninstall and Registration read
        /// SelectedLanguage also in silent mode, where nobody chooses it.
        /// </summary>
        public Welcome(MainViewModel mainViewModel)
        {
            mainViewModel.SelectedLanguage ??= Langs.LangName;
            InitializeComponent();
            TbWelcome1.Text = Langs.GetLangValue("welcome1");
            TbWelcome2.Text = Langs.GetLangValue("welcome2");
            TbLang1.Text = Langs.GetLangValue("lang1");
            BtNext.Content = Langs.GetLangValue("next");
        }
    }
}
