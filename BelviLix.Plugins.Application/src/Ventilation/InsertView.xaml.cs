/*
 * Single-product insert dialog for entering air flow, offset and user code. Each TextChanged
 * handler recomputes one validity flag, and ButtonOkHandler then enables OK from the flags that
 * matter on the current platform. Enter in any box acts like OK while OK is enabled.
 * ExitDialogWithOk rounds the entered numbers, writes them back to the boxes and closes with a
 * true result.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BelviLix.Plugins.Application.ViewModels;

namespace BelviLix.Plugins.Application.Ventilation
{
    /// <summary>
    /// Interaction logic for InsertView.xaml
    /// </summary>
    public partial class InsertView : Window
    {
        /// <summary>
        /// DataContext is set before InitializeComponent, and the size and visibility adjustment
        /// runs after it because that step reads the named controls.
        /// </summary>
        public InsertView(InsertViewModel viewModel)
        {
            DataContext = viewModel;
            InsertViewModel = viewModel;
            InitializeComponent();
            InitializeVisibilityAndSize();
            Title = viewModel.DialogTitle;
        }

        private InsertViewModel InsertViewModel { get; }
        private bool AirFlowOk { get; set; }
        private bool OffsetOk { get; set; }
        private bool UserCodeOk { get; set; }

        /// <summary>
        /// The height always shrinks by the vertical gap between the user code and offset rows; for
        /// example, top margins 120 and 90 take 30 off. On AutoCAD the offset row is hidden and the
        /// user code row moves into its place. On Revit the user code row is hidden.
        /// </summary>
        private void InitializeVisibilityAndSize()
        {
            // Adjust/decrease depending upon what visibility settings would be given.
            Height -= UserCodeTextBox.Margin.Top - OffsetTextBox.Margin.Top;

            if (InsertViewModel.AutoCadPlatform)
            {
                OffsetLabel.Visibility = Visibility.Hidden;
                OffsetTextBox.Visibility = Visibility.Hidden;
                OffsetUnitLabel.Visibility = Visibility.Hidden;
                UserCodeLabel.Margin = OffsetLabel.Margin;
                UserCodeTextBox.Margin = OffsetTextBox.Margin;
            }

            if (InsertViewModel.RevitPlatform)
            {
                UserCodeLabel.Visibility = Visibility.Hidden;
                UserCodeTextBox.Visibility = Visibility.Hidden;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            ExitDialogWithOk();
        }

        /// <summary>
        /// Air flow must parse as a decimal in the current culture and be greater than zero, so 0
        /// is rejected. The offset handler below accepts zero but not negative values.
        /// </summary>
        private void AirFlowTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            AirFlowOk = false;
            if (decimal.TryParse(AirFlowTextBox.Text, out decimal item))
            {
                    if (item > 0)
                    {
                        AirFlowOk = true;
                    }
                }
            ButtonOkHandler();
        }

        private void OffsetTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            OffsetOk = false;
            if (decimal.TryParse(OffsetTextBox.Text, out decimal item))
            {
                    if (item >= 0)
                    {
                        OffsetOk = true;
                    }
                }
            ButtonOkHandler();
        }

        /// <summary>
        /// A user code is 1 to 10 ASCII letters, digits or underscores: AB_12 passes, while AB-12
        /// and any 11-character code fail.
        /// </summary>
        private void UserCodeTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            Regex PInvokeValidChars = new Regex(@"^[a-zA-Z0-9_]+$");

            if (UserCodeTextBox.Text.Length > 0 && UserCodeTextBox.Text.Length <= 10 && PInvokeValidChars.IsMatch(UserCodeTextBox.Text))
            {
                UserCodeOk = true;
            }
            else
            {
                UserCodeOk = false;
            }
            ButtonOkHandler();
        }

        private void AirFlowTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBoxKeyDownHandler(e);
        }

        private void OffsetTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBoxKeyDownHandler(e);
        }

        private void UserCodeTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBoxKeyDownHandler(e);
        }

        /// <summary>
        /// AutoCAD needs valid air flow and user code, and Revit needs valid air flow and offset.
        /// When neither platform flag is set the button keeps its current state, and when both are
        /// set the Revit check runs last and wins.
        /// </summary>
        private void ButtonOkHandler()
        {
            if (InsertViewModel.AutoCadPlatform)
            {
                if (AirFlowOk && UserCodeOk)
                {
                    OkButton.IsEnabled = true;
                }
                else
                {
                    OkButton.IsEnabled = false;
                }
            }
            
            if (InsertViewModel.RevitPlatform)
            {
                if (AirFlowOk && OffsetOk)
                {
                    OkButton.IsEnabled = true;
                }
                else
                {
                    OkButton.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Checking IsEnabled keeps Enter under the same validity rules as the OK button.
        /// </summary>
        private void TextBoxKeyDownHandler(KeyEventArgs e)
        {
            if (e.Key == Key.Return && OkButton.IsEnabled)
            {
                ExitDialogWithOk();
            }
        }

        /// <summary>
        /// Values are parsed with the current culture but written back in invariant format, rounded
        /// to even at the midpoint. Air flow is rounded to 4 decimals, so 0.123456 becomes 0.1235,
        /// and offset to 1 decimal, so 12.34 becomes 12.3.
        /// </summary>
        private void ExitDialogWithOk()
        {
            decimal airFlowToM3S = decimal.Parse(this.AirFlowTextBox.Text);
            AirFlowTextBox.Text = Math.Round(airFlowToM3S, 4).ToString(CultureInfo.InvariantCulture);
            decimal offset = decimal.Parse(this.OffsetTextBox.Text);
            OffsetTextBox.Text = Math.Round(offset, 1).ToString(CultureInfo.InvariantCulture);

            DialogResult = true;
            Close();
        }
    }
}
