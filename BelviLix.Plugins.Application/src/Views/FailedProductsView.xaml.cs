/*
 * A modal dialog that lists the products that failed and lets the user continue or cancel; the
 * choice is returned through DialogResult.
 */
using System.Collections.Generic;
using System.Windows;
using BelviLix.Plugins.Application.Properties;

using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Spaces;
using ListView = System.Windows.Controls.ListView;

namespace BelviLix.Plugins.Application.Views
{
  /// <summary>
  /// Interaction logic for FailedProductsView.xaml
  /// </summary>
  public partial class FailedProductsView : Window
  {
    public FailedProductsView(List<FailedProduct> failedProducts)
    {
      InitializeComponent();
      // Appends the application name to the title set in XAML.
      Title = Title + " - " + CustomerData.CustomerSpecificData.ApplicationName;
      ProductsList.ItemsSource = failedProducts;
    }

    private void ContinueButton_Click(object sender, RoutedEventArgs e)
    {
      // True tells the ShowDialog caller to continue; Cancel reports false.
      DialogResult = true;
      Close();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
      Close();
    }
  }
}
