/*
 * A dialog for choosing ventilation supply and extract systems and heating and cooling piping
 * systems, opening with each combo on the index the view model supplies. OK closes with true only
 * after validation passes. The no-systems button also closes with true but sets
 * OpenWithoutSystems, so callers must check both values. On AutoCAD the return combos are hidden
 * and the supply combos stand for supply and return together, with the layout shrunk to match.
 */
using BelviLix.Plugins.Application.Converters;
using BelviLix.Plugins.Application.ViewModels;
using System.Windows;
using BelviLix.Plugins.Application.Properties;
using static BelviLix.Plugins.Models.CustomerData;

namespace BelviLix.Plugins.Application.Views
{
    /// <summary>
    /// Interaction logic for VentilationSystemsSelectionView.xaml
    /// </summary>
    public partial class VentilationSystemsSelectionView : Window
    {
        VentilationSystemsSelectionViewModel vm;
        /// <summary>
        /// Set only by ButtonNoSystems_OnClick. It is the only way to tell that exit apart from OK,
        /// since both return true.
        /// </summary>
        public bool OpenWithoutSystems { get; set; } = false;
        
        public VentilationSystemsSelectionView(VentilationSystemsSelectionViewModel viewModel)
        {
            DataContext = viewModel;
            vm = viewModel;
            InitializeComponent();
            Title = CustomerSpecificData.ApplicationName;
            
            Icon = BitmapToImageSource.Convert(Properties.Resources.belvilixLogo);
            // Runs before the indices are applied, so the hidden return combos on AutoCAD still
            // get their view model indices.
            PlatformSpecificAdjustments(viewModel.IsAutoCadPlatform);
            VentilationSupplyComboBox.SelectedIndex = viewModel.VentilationSupplyIndex;
            VentilationExtractComboBox.SelectedIndex = viewModel.VentilationExtractIndex;
            PipingHeatingSupplyComboBox.SelectedIndex = viewModel.HeatingSupplyIndex;
            PipingHeatingReturnComboBox.SelectedIndex = viewModel.HeatingReturnIndex;
            PipingCoolingSupplyComboBox.SelectedIndex = viewModel.CoolingSupplyIndex;
            PipingCoolingReturnComboBox.SelectedIndex = viewModel.CoolingReturnIndex;
        }
        
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // If validation fails, a message is shown and the dialog stays open.
            if (ValidateSelections())
            {
                DialogResult = true;
                Close();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        
        private void ButtonNoSystems_OnClick(object sender, RoutedEventArgs e)
        {
            OpenWithoutSystems = true;
            DialogResult = true;
            Close();
        }
        
        private bool ValidateSelections()
        {
            // Only Revit is checked; any other platform always passes. Checks stop at the first
            // failure.
            if(vm.IsRevitPlatform)
            {
                // Heating supply must be strictly hotter than return: 70 against 70 fails, 70
                // against 50 passes.
                if(vm.SelectedHeatingSupplySystem.Temp1 <= vm.SelectedHeatingReturnSystem.Temp1)
                {
                    System.Windows.MessageBox.Show("Heating supply system temperature must be higher than return system temperature.", CustomerSpecificData.ApplicationName);
                    return false;
                }
                else if(vm.SelectedCoolingSupplySystem.Temp1 >= vm.SelectedCoolingReturnSystem.Temp1)
                {
                    System.Windows.MessageBox.Show("Cooling supply system temperature must be smaller than return system temperature.", CustomerSpecificData.ApplicationName);
                    return false;
                }
            }

            return true;
        }

        private void PlatformSpecificAdjustments(bool isAutoCadPlatform)
        {
            if(isAutoCadPlatform)
            {
                PipingHeatingReturnLabel.Visibility = Visibility.Hidden;
                PipingCoolingReturnLabel.Visibility = Visibility.Hidden;
                PipingHeatingReturnComboBox.Visibility = Visibility.Hidden;
                PipingCoolingReturnComboBox.Visibility = Visibility.Hidden;
                PipingHeatingSupplyLabel.Content = "Heating supply & return:";
                PipingCoolingSupplyLabel.Content = "Cooling supply & return:";
                // Window and group box both lose 65, so the group box keeps its place inside the
                // smaller window.
                Height -= 65;
                PipingSystemsGroupBox.Height -= 65;
                // Thickness is a struct, so the margin is copied, changed and assigned back.
                // Setting Margin.Top directly would not compile.
                var margin = PipingCoolingSupplyLabel.Margin;
                margin.Top -= 35;
                PipingCoolingSupplyLabel.Margin = margin;
                // The cooling supply combo is lifted by the same 35 as its label, so the two stay
                // level.
                var combomargin = PipingCoolingSupplyComboBox.Margin;
                combomargin.Top -= 35;
                PipingCoolingSupplyComboBox.Margin = combomargin;
            }
        }
    }
}
