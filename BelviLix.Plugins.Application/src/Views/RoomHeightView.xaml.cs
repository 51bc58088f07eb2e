/*
 * A modal dialog that asks for a room height level, keeps keyboard input to whole digits, and
 * hands the parsed number back through RoomHeightLevel. OK closes with DialogResult true only when
 * the text parses; Cancel closes with false and leaves RoomHeightLevel untouched.
 */
using BelviLix.Plugins.Application.Converters;
using BelviLix.Plugins.Application.Properties;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace BelviLix.Plugins.Application.Views
{
    /// <summary>
    /// Interaction logic for RoomHeightView.xaml
    /// </summary>
    public partial class RoomHeightView : Window
    {
        public RoomHeightView()
        {
            InitializeComponent();

            Icon = BitmapToImageSource.Convert(Properties.Resources.belvilixLogo);
        }

        /// <summary>
        /// Written only on a successful OK, so callers should read it only after ShowDialog returns
        /// true.
        /// </summary>
        public double RoomHeightLevel { get; set; }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // The input filter keeps typed text to digits and never empty; pasted text may still
            // not parse, in which case the dialog stays open.
            double level;
            if (!double.TryParse(this.HeightLevel.Text, out level))
            {
                return;
            }
            RoomHeightLevel = level;
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void HeightLevel_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Any non-digit in the typed text, a decimal point included, rejects the keystroke and
            // also resets the whole box to "0": typing "a" after "12" leaves "0", not "12".
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
            if (e.Handled)
            {
                (sender as System.Windows.Controls.TextBox).Text = "0";
            }
        }

        private void HeightLevel_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Clearing the box writes "0" back, which raises TextChanged once more; that pass sees
            // "0" and stops.
            if ((sender as System.Windows.Controls.TextBox).Text == string.Empty)
            {
                (sender as System.Windows.Controls.TextBox).Text = "0";
            }
        }
    }
}
