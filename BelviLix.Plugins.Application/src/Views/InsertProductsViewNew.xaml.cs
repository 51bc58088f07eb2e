using System.Windows;
using System.Windows.Controls;
using BelviLix.Plugins.Application.ViewModels;
using static BelviLix.Plugins.Models.CustomerData;

namespace BelviLix.Plugins.Application.Views
{
    /// <summary>
    /// Products to insert, update or delete as a list; the systems, powers and height level of
    /// the selected rows are edited at the side.
    /// </summary>
    public partial class InsertProductsViewNew : Window
    {
        private readonly InsertProductsViewModelNew viewModel;

        public InsertProductsViewNew(InsertProductsViewModelNew vm)
        {
            DataContext = vm;
            viewModel = vm;
            InitializeComponent();
            Title = CustomerSpecificData.ApplicationName + " - " + (vm.Products?.Count > 1 ? Properties.Resources.InsertProductsViewTitleText : Properties.Resources.InsertText);
        }

        private void ProductList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            viewModel.LoadSelectedProductModelValues();
        }

        private void Insert_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
