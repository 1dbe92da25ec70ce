/*
 * Installation progress screen whose constructor sets its five text blocks from Langs once, in
 * order install1 to install5, right after InitializeComponent creates them.
 */
using System.Windows.Controls;

namespace MelvaRa.View
{
    /// <summary>
    /// Логика взаимодействия для Installation.xaml
    /// </summary>
    public partial class Installation : UserControl
    {
        public Installation()
        {
            InitializeComponent();
            TbInstall1.Text = Langs.GetLangValue("install1");
            TbInstall2.Text = Langs.GetLangValue("install2");
            TbInstall3.Text = Langs.GetLangValue("install3");
            TbInstall4.Text = Langs.GetLangValue("install4");
            TbInstall5.Text = Langs.GetLangValue("install5");
        }
    }
}
