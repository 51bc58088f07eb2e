/*
 * Shows one air device variant in a window whose bindings use an AxialFanViewModel built from the
 * fan and customer data; OK just closes it.
 */
using System.Windows;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Models.Ventilation;
using BelviLix.Plugins.Models;

namespace BelviLix.Plugins.Application.Views
{
    public partial class AxialFanView : Window
    {
        public AxialFanView(AirDeviceVariant fan, CustomerData customerData)
        {
            InitializeComponent();

            var viewModel = new AxialFanViewModel(fan, customerData);
            DataContext = viewModel;

            // The parameter list is given the view model's collection in code, not through a
            // binding.
            AdditionalParams.ItemsSource = viewModel.AdditionalParameters;
        }
        private void BtnOkClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
