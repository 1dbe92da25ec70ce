using System.Windows;
using System.Windows.Controls;

namespace MelvaRa.View
{
    /// <summary>
    /// Логика взаимодействия для Update.xaml
    /// </summary>
    public partial class Update : UserControl
    {
        /// <summary>
        /// The move to AppData is offered only when the installation lies elsewhere.
        /// </summary>
        public Update(bool hasLowerDisk)
        {
            InitializeComponent();
            TbUpdate1.Text = Langs.GetLangValue("update1");
            TbUpdate2.Text = Langs.GetLangValue("update2");
            BtUpdate.Content = Langs.GetLangValue("update");
            BtDelete.Content = Langs.GetLangValue("delete");
            TbRecommendMoveToAppData.Text = Langs.GetLangValue("RecommendMoveToAppData");
            BtMoveToAppData.Content = Langs.GetLangValue("moveToAppData");
            PanelMoveToAppData.Visibility = hasLowerDisk ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
