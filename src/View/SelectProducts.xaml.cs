using System.Windows.Controls;
using MelvaRa.ViewModels;

namespace MelvaRa.View
{
    /// <summary>
    /// Логика взаимодействия для SelectProducts.xaml
    /// </summary>
    public partial class SelectProducts : UserControl
    {
        /// <summary>
        /// Every product found starts checked; one that is not found can't be chosen.
        /// </summary>
        public SelectProducts(MainViewModel mainViewModel)
        {
            mainViewModel.SelectAllFoundProducts();
            InitializeComponent();
            TbSelectProducts.Text = Langs.GetLangValue("SelectProducts");
            BtInstall.Content = Langs.GetLangValue("install");
            ChkRevit.IsEnabled = mainViewModel.ProductStorage.Revit.Count > 0;
            ChkAutoCAD.IsEnabled = mainViewModel.ProductStorage.Autocad.Count > 0;
            ChkRenga.IsEnabled = mainViewModel.ProductStorage.Renga.Count > 0;
            ChkNanoCAD.IsEnabled = mainViewModel.ProductStorage.Nanocad.Count > 0;
        }
    }
}
