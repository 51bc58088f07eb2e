/*
 * A dialog for choosing how rooms are selected and, for non-space types, a height level, with
 * every result written into the view model that is also the DataContext. OK stores the parsed
 * height and closes with true. Cancel and the tool button both close with false, setting SelType
 * to SelectNone or SelectTool, so callers tell them apart by SelType rather than by DialogResult.
 * As the combo moves into or out of the space type, the window height changes by fixed amounts.
 * spaceTypeLayout records whether the shrink is in effect, so each amount is applied once per
 * transition.
 */
using BelviLix.Plugins.Application.Converters;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Services;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using static BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Application.Properties;
using System.Windows.Controls;

namespace BelviLix.Plugins.Application.Views
{
    /// <summary>
    /// Interaction logic for RoomSelectionTypeView.xaml
    /// </summary>
    public partial class RoomSelectionTypeView : Window
    {
        RoomSelectionTypeViewModel vm;
        /// <summary>
        /// Pixels freed by collapsing ExplanationText; used on both platforms.
        /// </summary>
        private const int SpaceReservationExplanationText = 55;
        /// <summary>
        /// Pixels freed by collapsing the height-level row; added to the explanation amount only on
        /// non-AutoCAD layouts.
        /// </summary>
        private const int SpaceReservationRoomHeightField = 25;
        // True while the window is shrunk for the space type.
        private bool spaceTypeLayout;

        public RoomSelectionTypeView(RoomSelectionTypeViewModel viewModel, bool singleRoomOnly = false, bool firstSelection = true)
        {
            // vm is assigned before InitializeComponent and the SelectedIndex change. If
            // SelTypeCombo_SelectionChanged is attached, it can run during setup and reads
            // vm.IsAutoCAD.
            DataContext = viewModel;
            vm = viewModel;
            InitializeComponent();
            Title = CustomerSpecificData.ApplicationName;
            SelTypeCombo.SelectedIndex = 0;
            Icon = BitmapToImageSource.Convert(Properties.Resources.belvilixLogo);

            // When more than one room may be chosen, OK is relabelled and the tool button text
            // gets the module name appended. That button stays hidden on a first selection.
            if (!singleRoomOnly)
            {
                OkButton.Content = "Select Room";
                OpenSelToolButton.Content = $"{OpenSelToolButton.Content?.ToString()}{CustomerSpecificData.ModuleName}";
                OpenSelToolButton.Visibility = firstSelection ? Visibility.Hidden : Visibility.Visible;
            }

            HeightLevelTextBox.Text = viewModel.RoomHeightLevel.ToString();
            // Runs after the initial selection handling and overrides it, so the height row starts
            // visible only on AutoCAD.
            HeightLevelInputStatus(viewModel.IsAutoCAD ? Visibility.Visible : Visibility.Collapsed);

            if (vm.IsAutoCAD)
            {
                ExplanationText.Visibility = Visibility.Collapsed;
                this.Height -= SpaceReservationExplanationText;
            }
        }

        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is RoomSelectionTypeViewModel obj)
            {
                // Typed text holds only digits; pasted text that does not parse keeps the height.
                if (double.TryParse(this.HeightLevelTextBox.Text, out double level))
                    obj.RoomHeightLevel = level;
            }

            // The dialog closes with true even if the height text did not parse.
            DialogResult = true;
            Close();
        }

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            if (this.DataContext is RoomSelectionTypeViewModel vm)
            {
                // The pattern variable vm shadows the field inside this block.
                vm.SelectedType.SelType = RoomSelectionType.SelectNone;
            }
            Close();
        }

        private void HeightLevel_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Same digit-only filter as RoomHeightView: a rejected keystroke resets the whole box
            // to "0".
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
            if (e.Handled)
            {
                (sender as System.Windows.Controls.TextBox).Text = "0";
            }
        }

        private void HeightLevel_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An empty box becomes "0", so OK always has something to parse after keyboard edits.
            if ((sender as System.Windows.Controls.TextBox).Text == string.Empty)
            {
                (sender as System.Windows.Controls.TextBox).Text = "0";
            }
        }

        /// <summary>
        /// Height is adjusted by fixed amounts only when the choice moves to or from the space
        /// type: AutoCAD shrinks by 55, otherwise by 55 + 25 = 80, and grows back by as much for
        /// any other type.
        /// </summary>
        private void SelTypeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cb = (sender as ComboBox);
            var selVal = (cb?.SelectedValue as SelectionType);
            // The space type is recognised by comparing its display name with the resource string.
            // A null selection falls into the else branch and shows the height row.
            if(selVal != null && selVal.Name.Equals(Properties.Resources.RoomSelTypeSpaceText))
            {
                HeightLevelInputStatus(Visibility.Collapsed);

                if (vm.IsAutoCAD)
                {
                    ExplanationText.Visibility = Visibility.Collapsed;
                    // Picking the space type twice in a row shrinks the window only the first
                    // time, because spaceTypeLayout is already true.
                    if (!spaceTypeLayout) this.Height -= SpaceReservationExplanationText;
                }
                else
                {
                    ExplanationText.Visibility = Visibility.Collapsed;
                    if (!spaceTypeLayout) this.Height -= (SpaceReservationExplanationText + SpaceReservationRoomHeightField);
                }
                spaceTypeLayout = true;
            }
            else
            {
                HeightLevelInputStatus(Visibility.Visible);
                
                if (vm.IsAutoCAD)
                {
                    // On AutoCAD the explanation stays collapsed for every type, so only the
                    // height row toggles and only 55 is restored.
                    ExplanationText.Visibility = Visibility.Collapsed;
                    if (spaceTypeLayout) this.Height += SpaceReservationExplanationText;
                }
                else
                {
                    ExplanationText.Visibility = Visibility.Visible;
                    // Going from space to one type and then to another grows the window only on
                    // the first move, because spaceTypeLayout is cleared below.
                    if (spaceTypeLayout) this.Height += (SpaceReservationExplanationText + SpaceReservationRoomHeightField);
                }
                spaceTypeLayout = false;
            }
        }

        /// <summary>
        /// Shows or hides the textbox and both of its labels together, so the row is never half
        /// visible.
        /// </summary>
        private void HeightLevelInputStatus(Visibility status)
        {
            HeightLevelTextBox.Visibility = status;
            HeightLevelLabel.Visibility = status;
            HeightLevelUnitLabel.Visibility = status;
        }

        private void OpenSelToolButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            if (this.DataContext is RoomSelectionTypeViewModel vm)
            {
                // Like Cancel this returns false, but SelectTool tells the caller to open the
                // selection tool instead.
                vm.SelectedType.SelType = RoomSelectionType.SelectTool;
            }
            Close();
        }
    }
}
