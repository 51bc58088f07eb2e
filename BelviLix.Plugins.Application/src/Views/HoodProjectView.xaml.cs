/*
 * A dialog for a hood project in which each listed hood has an expander. Opening one collapses the
 * others and selects its hood, and a side panel shows the view model's preview image. OK is
 * accepted only when every hood marked for insert, with extract or supply systems enabled, has a
 * real system chosen; an ID of "-1" means none is chosen.
 */
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.HoodProject;

using System.Windows;
using System.Windows.Controls;

namespace BelviLix.Plugins.Application.Views
{
  /// <summary>
  /// Interaction logic for HoodProjectView.xaml
  /// </summary>
  public partial class HoodProjectView : System.Windows.Window
  {
    public HoodProjectView(HoodProjectViewModel viewModel)
    {
      InitializeComponent();

      DataContext = viewModel;
      Title = CustomerData.CustomerSpecificData.GetApplicationNameVersion();
    }

    /// <summary>
    /// Walks every list item; items with no generated container are skipped, so their expanders are
    /// left as they are.
    /// </summary>
    private void HoodExpander(object sender, RoutedEventArgs e)
    {
      var viewModel = DataContext as HoodProjectViewModel;
      foreach (var entry in Hoods.Items)
      {
        var listViewItem = Hoods.ItemContainerGenerator.ContainerFromItem(entry);
        if (listViewItem == null) continue;

        var expander = Utils.FindChild<Expander>(listViewItem);
        // A reference comparison with the sender identifies the clicked expander, whose hood
        // becomes the selected item.
        if (expander == sender)
        {
          Hoods.SelectedItem = entry;
          continue;
        }

        if (expander != null)
          expander.IsExpanded = false;
      }

      var selectedExpander = (Expander)sender;
      // When the sender is collapsed, only the loop above has any effect.
      if (!selectedExpander.IsExpanded)
        return;

      // FindName searches the expander's name scope; the layout changes only when both panels are
      // found.
      var leftPanel = selectedExpander.FindName("LeftPanel") as StackPanel;
      var rightPanel = selectedExpander.FindName("RightPanel") as StackPanel;
      if (leftPanel != null && rightPanel != null)
      {
        // A visible left panel receives the preview image and the right panel spans 2 columns;
        // otherwise the left panel is collapsed and the right spans 1.
        if (leftPanel.Visibility == Visibility.Visible)
        {
          leftPanel.Visibility = Visibility.Visible;
          rightPanel.SetValue(Grid.ColumnSpanProperty, 2);
          var imageContent = Utils.FindChild<ContentControl>(leftPanel);
          if (imageContent != null)
          {
            imageContent.Content = viewModel?.PreviewImage;
          }
        }
        else
        {
          leftPanel.Visibility = Visibility.Collapsed;
          rightPanel.SetValue(Grid.ColumnSpanProperty, 1);
        }
      }
    }

    private void ButtonOkClick(object sender, RoutedEventArgs e)
    {
      if (!(DataContext is HoodProjectViewModel projectData))
        return;

      // Both flags are gathered over all hoods, and one message covers either case.
      var (missingExtractSystem, missingSupplySystem) = CheckSystemsAvailability(projectData);
      if (!missingExtractSystem && !missingSupplySystem)
      {
        ExitDialogWithOk();
      }
      else
      {
        System.Windows.MessageBox.Show("Please select system(s) for all hoods "
          + "which are selected for insert operation.",
          CustomerData.CustomerSpecificData.ApplicationNameAndVersion,
          System.Windows.MessageBoxButton.OK,
          System.Windows.MessageBoxImage.Asterisk);
      }
    }

    private void ButtonCancelClick(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
      Close();
    }

    private void ExitDialogWithOk()
    {
      DialogResult = true;
      Close();
    }

    /// <summary>
    /// A hood is checked only when InsertHood and the matching systems-enabled flag are both true.
    /// A selected system whose ID is "-1" sets the flag, and a null selected system throws.
    /// </summary>
    private (bool, bool) CheckSystemsAvailability(HoodProjectViewModel projectData)
    {
      var missingExtractSystem = false;
      var missingSupplySystem = false;

      foreach (var hood in projectData.HoodProject.Hoods)
      {
        if (hood.ExtractSystemsEnabled && hood.InsertHood)
        {
          BelviLixProjectSystem foundSystem = hood.SelectedExtractSystem;
          if (foundSystem.ID == "-1") missingExtractSystem = true;
        }
        if (hood.SupplySystemsEnabled && hood.InsertHood)
        {
          BelviLixProjectSystem foundSystem = hood.SelectedSupplySystem;
          if (foundSystem.ID == "-1") missingSupplySystem = true;
        }
      }

      return (missingExtractSystem, missingSupplySystem);
    }
  }
}
