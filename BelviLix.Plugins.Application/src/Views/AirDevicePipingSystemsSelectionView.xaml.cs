/*
 * A dialog where the user picks the heating and cooling pipe systems for an air device. The view
 * model supplies the starting combo indices and the platform flags. Off Revit, the return combos
 * are hidden and the layout is shrunk, so each supply combo stands for supply and return. Closing
 * any drop-down first checks supply and return temperatures, then, if they are valid, rebuilds the
 * product type text and the OK state. OK stamps a system type on each selected system and refills
 * PreSelectedSystems before closing with true.
 */
using System;
using System.Windows;

using BelviLix.Plugins.Application.Converters;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Application.Properties;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Extensions;

namespace BelviLix.Plugins.Application.Views
{
  /// <summary>
  /// Interaction logic for AirDevicePipingSystemsSelectionView.xaml
  /// </summary>
  public partial class AirDevicePipingSystemsSelectionView : System.Windows.Window
  {
    public AirDevicePipingSystemsSelectionView(ref AirDevicePipingSystemsSelectionViewModel viewModel)
    {
      // DataContext is set before InitializeComponent so bindings resolve against the view model
      // from the start; ViewModel is read back from it so every handler uses the same instance.
      DataContext = viewModel;
      InitializeComponent();
      this.ViewModel = DataContext as AirDevicePipingSystemsSelectionViewModel;
      this.Title = CustomerData.CustomerSpecificData.ApplicationName + " " + CustomerData.CustomerSpecificData.PluginAppVersion.ToStringType(".", 1);
      this.Icon = Converters.BitmapToImageSource.Convert(Properties.Resources.belvilixLogo);

      // Reads ViewModel, so it must run after ViewModel is assigned above.
      PlatformSpecificAdjustments();
      HeatingSupplySystemsCombo.SelectedIndex = viewModel.HeatingSupplyIndex;
      CoolingSupplySystemsCombo.SelectedIndex = viewModel.CoolingSupplyIndex;
      // Return combos receive indices only on Revit; on other platforms they are hidden by
      // PlatformSpecificAdjustments.
      if (viewModel.RevitPlatform)
      {
        HeatingReturnSystemsCombo.SelectedIndex = viewModel.HeatingReturnIndex;
        CoolingReturnSystemsCombo.SelectedIndex = viewModel.CoolingReturnIndex;
      }

      string infoText;
      if (viewModel.UserHasSelectedPipes)
      {
        if (viewModel.DistinctiveSelection)
        {
          infoText = "Selected pipes contains a distinctive information of systems and those are pre-selected.";
        }
        else
        {
          infoText = "Selected pipes does not contain a distinctive system information." + Environment.NewLine;
          infoText += "Please select the heating and / or cooling systems to be used with the product.";
        }
      }
      else
      {
        infoText = "No pipes selected. Please select the heating and / or cooling systems to be used with the product.";
      }
      // Appended in every branch, so the product-type hint always ends the message.
      infoText += Environment.NewLine + Environment.NewLine + "Product type is selected according to the systems selection.";
      InfoLabel.Content = infoText;

      // Computes the product label and OK state from the indices just applied.
      SetProductTypeInfoLabel();
    }

    public AirDevicePipingSystemsSelectionViewModel ViewModel { get; set; }

    private void PlatformSpecificAdjustments()
    {
      if (ViewModel.RevitPlatform)
        return;

      HeatingReturnSystemsCombo.Visibility = Visibility.Hidden;
      HeatingReturnSystemsLabel.Visibility = Visibility.Hidden;
      CoolingReturnSystemsCombo.Visibility = Visibility.Hidden;
      CoolingReturnSystemsLabel.Visibility = Visibility.Hidden;
      HeatingSupplySystemsLabel.Content = "Heating supply and return:";
      CoolingSupplySystemsLabel.Content = "Cooling supply and return:";

      // Two rows are hidden, so the window and group box lose 60 and the cooling row moves up 30
      // to close the gap.
      Height -= 60;
      SystemsGroupBox.Height -= 60;

      var newMargin = CoolingSupplySystemsLabel.Margin;
      newMargin.Top -= 30;
      CoolingSupplySystemsLabel.Margin = newMargin;

      newMargin = CoolingSupplySystemsCombo.Margin;
      newMargin.Top -= 30;
      CoolingSupplySystemsCombo.Margin = newMargin;
    }

    /// <summary>
    /// Index 0 counts as no system chosen; any index above 0 counts as a choice. On AutoCAD,
    /// heating at index 2 and cooling at 0 gives "Insert heating type product.", and both at 0
    /// disables OK. On Revit, a kind counts only when its supply and return are both above 0.
    /// </summary>
    private void SetProductTypeInfoLabel()
    {
      OkButton.IsEnabled = true;
      string productTypeText = "Insert {heating cooling} type product.";
      // The two platform flags are checked separately; if neither is true, the placeholder text
      // with braces is shown and OK stays enabled.
      if (ViewModel.AutoCadPlatform)
      {
        if (HeatingSupplySystemsCombo.SelectedIndex > 0 && CoolingSupplySystemsCombo.SelectedIndex > 0)
        {
          productTypeText = productTypeText.Replace("{heating cooling}", "heating and cooling");
        }
        else if (HeatingSupplySystemsCombo.SelectedIndex > 0)
        {
          productTypeText = productTypeText.Replace("{heating cooling}", "heating");
        }
        else if (CoolingSupplySystemsCombo.SelectedIndex > 0)
        {
          productTypeText = productTypeText.Replace("{heating cooling}", "cooling");
        }
        else
        {
          productTypeText = "Please select system(s) to insert the product.";
          OkButton.IsEnabled = false;
        }
      }

      if (ViewModel.RevitPlatform)
      {
        if (HeatingSupplySystemsCombo.SelectedIndex > 0 &&
            HeatingReturnSystemsCombo.SelectedIndex > 0 &&
            CoolingSupplySystemsCombo.SelectedIndex > 0 &&
            CoolingReturnSystemsCombo.SelectedIndex > 0)
        {
          productTypeText = productTypeText.Replace("{heating cooling}", "heating and cooling");
        }
        else if (HeatingSupplySystemsCombo.SelectedIndex > 0 &&
            HeatingReturnSystemsCombo.SelectedIndex > 0)
        {
          productTypeText = productTypeText.Replace("{heating cooling}", "heating");
        }
        else if (CoolingSupplySystemsCombo.SelectedIndex > 0 &&
          CoolingReturnSystemsCombo.SelectedIndex > 0)
        {
          productTypeText = productTypeText.Replace("{heating cooling}", "cooling");
        }
        else
        {
          productTypeText = "Please select system(s) to insert the product.";
          OkButton.IsEnabled = false;
        }
      }

      ProductTypeLabel.Content = productTypeText;
    }

    private void CancelButtonClick(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
    }

    /// <summary>
    /// Both kinds receive a type and are added whatever their combo index, so PreSelectedSystems
    /// holds 2 entries on AutoCAD and 4 on Revit, cooling before heating.
    /// </summary>
    private void OkButtonClick(object sender, RoutedEventArgs e)
    {
      if (ViewModel.AutoCadPlatform)
      {
        ViewModel.SelectedCoolingSupplySystem.PluginSystemType = PluginSystemTypes.CoolingSupply;
        ViewModel.SelectedHeatingSupplySystem.PluginSystemType = PluginSystemTypes.HeatingSupply;
      }
      if (ViewModel.RevitPlatform)
      {
        ViewModel.SelectedCoolingSupplySystem.PluginSystemType = PluginSystemTypes.CoolingSupply;
        ViewModel.SelectedCoolingReturnSystem.PluginSystemType = PluginSystemTypes.CoolingReturn;
        ViewModel.SelectedHeatingSupplySystem.PluginSystemType = PluginSystemTypes.HeatingSupply;
        ViewModel.SelectedHeatingReturnSystem.PluginSystemType = PluginSystemTypes.HeatingReturn;
      }

      // Cleared first so the list holds only this dialog's choices.
      ViewModel.PreSelectedSystems.Clear();
      if (ViewModel.AutoCadPlatform)
      {
        ViewModel.PreSelectedSystems.Add(ViewModel.SelectedCoolingSupplySystem);
        ViewModel.PreSelectedSystems.Add(ViewModel.SelectedHeatingSupplySystem);
      }
      if (ViewModel.RevitPlatform)
      {
        ViewModel.PreSelectedSystems.Add(ViewModel.SelectedCoolingSupplySystem);
        ViewModel.PreSelectedSystems.Add(ViewModel.SelectedCoolingReturnSystem);
        ViewModel.PreSelectedSystems.Add(ViewModel.SelectedHeatingSupplySystem);
        ViewModel.PreSelectedSystems.Add(ViewModel.SelectedHeatingReturnSystem);
      }

      DialogResult = true;
    }

    /// <summary>
    /// Uses Temp1: cooling supply must be strictly below cooling return, and heating supply
    /// strictly above heating return. Cooling supply 7 with return 12 passes; heating supply 40
    /// with return 45 fails. When all four are chosen, both checks run and their messages are
    /// joined by a newline. On failure, the error replaces the product label and OK is disabled.
    /// </summary>
    private bool SetProductTypeInfoLabelBySystemsSelection()
    {
      string error = string.Empty;
      if (HeatingSupplySystemsCombo.SelectedIndex > 0 &&
          HeatingReturnSystemsCombo.SelectedIndex > 0 &&
          CoolingSupplySystemsCombo.SelectedIndex > 0 &&
          CoolingReturnSystemsCombo.SelectedIndex > 0)
      {
        if (ViewModel.SelectedCoolingSupplySystem.Temp1 >= ViewModel.SelectedCoolingReturnSystem.Temp1)
          error = "Selected cooling systems supply temperature can't be higher or equal to return temperature.";
        if (ViewModel.SelectedHeatingSupplySystem.Temp1 <= ViewModel.SelectedHeatingReturnSystem.Temp1)
        {
          if (string.IsNullOrEmpty(error))
            error = "Selected heating systems supply temperature can't be lower or equal to return temperature.";
          else
            error += Environment.NewLine + "Selected heating systems supply temperature can't be lower or equal to return temperature.";
        }
      }
      else if (CoolingSupplySystemsCombo.SelectedIndex > 0 &&
          CoolingReturnSystemsCombo.SelectedIndex > 0)
      {
        if (ViewModel.SelectedCoolingSupplySystem.Temp1 >= ViewModel.SelectedCoolingReturnSystem.Temp1)
          error = "Selected cooling systems supply temperature can't be higher or equal to return temperature.";
      }
      else if (HeatingSupplySystemsCombo.SelectedIndex > 0 &&
          HeatingReturnSystemsCombo.SelectedIndex > 0)
      {
        if (ViewModel.SelectedHeatingSupplySystem.Temp1 <= ViewModel.SelectedHeatingReturnSystem.Temp1)
          error = "Selected heating systems supply temperature can't be lower or equal to return temperature.";
      }

      if (string.IsNullOrEmpty(error))
        return true;

      ProductTypeLabel.Content = error;
      OkButton.IsEnabled = false;

      return false;
    }

    /// <summary>
    /// All four drop-down handlers do the same thing: the product label is rebuilt only after
    /// validation passes, so an error message stays until the selection is valid.
    /// </summary>
    private void HeatingSupplySystemsCombo_DropDownClosed(object sender, EventArgs e)
    {
      if (SetProductTypeInfoLabelBySystemsSelection())
        SetProductTypeInfoLabel();
    }

    private void HeatingReturnSystemsComboDropDownClosed(object sender, EventArgs e)
    {
      if (SetProductTypeInfoLabelBySystemsSelection())
        SetProductTypeInfoLabel();
    }

    private void CoolingSupplySystemsComboDropDownClosed(object sender, EventArgs e)
    {
      if (SetProductTypeInfoLabelBySystemsSelection())
        SetProductTypeInfoLabel();
    }

    private void CoolingReturnSystemsComboDropDownClosed(object sender, EventArgs e)
    {
      if (SetProductTypeInfoLabelBySystemsSelection())
        SetProductTypeInfoLabel();
    }
  }
}
