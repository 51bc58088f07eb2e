/*
 * Modal dialog for picking default supply and return systems for all products. The constructor
 * binds the given view model and keeps a typed reference to it. OK closes with a true dialog
 * result only after the temperature checks pass, Cancel closes with false, and the opener reads
 * that result from ShowDialog.
 */
using System.Windows;
using System.Windows.Controls;
using BelviLix.Plugins.Application.ViewModels;
using static BelviLix.Plugins.Models.CustomerData;

namespace BelviLix.Plugins.Application.Ventilation
{
    /// <summary>
    /// Interaction logic for DefaultSystemSelectionView.xaml
    /// </summary>
    public partial class DefaultSystemSelectionView : Window
    {
        private DefaultSystemSelectionViewModel viewModel;

        /// <summary>
        /// DataContext is set before InitializeComponent so the XAML bindings find the view model
        /// as soon as they are created.
        /// </summary>
        public DefaultSystemSelectionView(DefaultSystemSelectionViewModel vm)
        {
            DataContext = vm;
            viewModel = vm;

            InitializeComponent();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (ValidateUserInputs())
            {
                DialogResult = true;
                Close();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Outside AutoCAD, cooling supply must be colder than cooling return and heating supply
        /// warmer than heating return; for example, cooling supply 16 with return 14 is rejected.
        /// If either selection is null, the lifted comparison is false and that check passes.
        /// </summary>
        private bool ValidateUserInputs()
        {
            if (!viewModel.IsAutoCad &&
                viewModel.SavedCoolingSupplyComboSelection?.Temp1 >=
                viewModel.SavedCoolingReturnComboSelection?.Temp1)
            {
                MessageBox.Show($"Cooling supply system temperature must be smaller than return system temperature.",
                    CustomerSpecificData.ApplicationName);
                return false;
            }

            if (!viewModel.IsAutoCad &&
                viewModel.SavedHeatingSupplyComboSelection?.Temp1 <=
                viewModel.SavedHeatingReturnComboSelection?.Temp1)
            {
                MessageBox.Show($"Heating supply system temperature must be higher than return system temperature.",
                    CustomerSpecificData.ApplicationName);
                return false;
            }

            return true;
        }
    }
}
