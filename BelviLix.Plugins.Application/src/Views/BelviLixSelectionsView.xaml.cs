/*
 * Code-behind for the system selection control, with three tasks. It copies a combo box choice
 * into locked combo boxes that list the same system, refreshes the installation height text when
 * its visibility changes, and saves the AHU's connection systems as JSON in the current user's
 * registry. The registry key is named after the manufacturer and the value after the platform.
 */
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using Newtonsoft.Json;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BelviLix.Plugins.Common;

namespace BelviLix.Plugins.Application.Views
{
  /// <summary>
  /// Interaction logic for BelviLixSelectionsView.xaml
  /// </summary>
  public partial class BelviLixSelectionsView : UserControl
  {
    public BelviLixSelectionsView()
    {
      this.InitializeComponent();
    }

    private void MCSystemCombobox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      // Acts only when the selected grid row is not an AHU system. Every disabled combo box in the
      // grid that lists the chosen system is switched to it, so locked selections follow the
      // edited one.
      if (gridAhuSystems.SelectedItem is SystemSelectionViewModel selectedSystem && !selectedSystem.IsAhusSystem)
      {
        var comboBox = sender as ComboBox;
        var selectedComboBoxSystem = comboBox.SelectedItem as BelviLixProjectSystem;
        foreach (var cb in Utils.FindVisualChildren<ComboBox>(gridAhuSystems))
        {
          var systems = cb.Items.OfType<BelviLixProjectSystem>().ToList();
          if (systems.Contains(selectedComboBoxSystem) && !cb.IsEnabled)
            cb.SelectedItem = selectedComboBoxSystem;
        }
      }
    }

    private void InstallationHeightTb_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // Re-reads the bound source value into the text box each time its visibility changes.
      var binding = InstallationHeightTb.GetBindingExpression(TextBox.TextProperty);
      binding?.UpdateTarget();
    }

    private void SaveSystemsClick(object sender, RoutedEventArgs e)
    {
      BelviLixSelectionsViewModel belviLixSelectionsViewModel = this.DataContext as BelviLixSelectionsViewModel;
      if (belviLixSelectionsViewModel != null)
      {
        // Creates one SystemSetting per AHU connection, carrying its system id and system type id.
        var systems = belviLixSelectionsViewModel.Ahu.Connections.Select(connection => new SystemSetting()
                                                                                              {
                                                                                                SystemId = connection.SystemID,
                                                                                                SystemTypeId = connection.SystemTypeID
                                                                                              }).ToList();
        //for autocad, we save the AHU as well
        if (belviLixSelectionsViewModel.pluginPlatform == PluginPlatform.AutoCAD)
          systems.Add(new SystemSetting { SystemId = belviLixSelectionsViewModel.Ahu.SystemID, SystemTypeId = belviLixSelectionsViewModel.Ahu.SystemTypeID.ToString() });
        // With an empty list, the handler returns before the confirmation message, so nothing is
        // written or shown.
        if (systems.Count <= 0) return;
        string systemsJson = JsonConvert.SerializeObject(systems);
        if (!string.IsNullOrWhiteSpace(systemsJson))
        {
          // The value name includes the platform, so each platform keeps its own default systems
          // under the same key.
          WinRegistryReader.WriteToRegistry($@"HKEY_CURRENT_USER\SOFTWARE\{CustomerData.CustomerSpecificData.ManufacturerName} BelviLix plugin", $@"DefaultSystems_{belviLixSelectionsViewModel.pluginPlatform}", systemsJson);
        }
      }
      // Also shown when the DataContext is not a BelviLixSelectionsViewModel, even though nothing
      // was written then.
      MessageBox.Show("Default systems saved", CustomerData.CustomerSpecificData.ApplicationName, MessageBoxButton.OK);
    }
  }
}
