/*
 * Dialog logic for inserting a roof hood package, optionally with a roof inlet and exhaust and
 * outdoor systems. The constructor stores the view model, fills default offsets from its height
 * values, and only then subscribes the offset handlers, so the defaults do not cascade through
 * them. The four offset boxes stay linked: editing any one recomputes the others from HoodHeight
 * and InletHeight, with hood bottom and inlet top kept equal. Each handled input change re-runs
 * InsertButtonStatus, and Insert closes with DialogResult true for the caller to read.
 */
using System.Windows;
using System.Windows.Controls;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Models;

namespace BelviLix.Plugins.Application.Views
{
    public partial class InsertAirDevicePackageViewNew
    {
        public InsertAirDevicePackageViewNew(AirDevicePackageViewModel viewModel)
        {
            // ViewModel must be set before the defaults and button checks below, because both read
            // it.
            DataContext = viewModel;
            ViewModel = viewModel;
            InitializeComponent();
            // The title suffix comes from static customer data, not from the view model.
            Title = "Insert roof hood - " + CustomerData.CustomerSpecificData.ApplicationNameAndVersion;

            // With exactly two items, index 1 is picked, as it is the only real choice beyond
            // index 0. With three or more, index 0 stays selected, so InsertButtonStatus keeps
            // Insert disabled until the user picks (it needs SelectedIndex > 0).
            if (ComboBoxExhaustSystems != null && ComboBoxExhaustSystems.IsEnabled)
                ComboBoxExhaustSystems.SelectedIndex = ComboBoxExhaustSystems.Items.Count == 2 ? 1 : 0;
            if (ComboBoxOutdoorSystems != null && ComboBoxOutdoorSystems.IsEnabled)
                ComboBoxOutdoorSystems.SelectedIndex = ComboBoxOutdoorSystems.Items.Count == 2 ? 1 : 0;

            // Runs while the offset handlers are not yet subscribed, so these writes do not
            // trigger recalculation.
            SetDefaultOffsets();
            InsertButtonStatus();

            TextBoxHoodBottomOffset.TextChanged += TextBoxHoodBottomOffsetTextChanged;
            TextBoxHoodTopOffset.TextChanged += TextBoxHoodTopOffsetTextChanged;
            TextBoxInletTopOffset.TextChanged += TextBoxInletTopOffsetTextChanged;
            TextBoxInletBottomOffset.TextChanged += TextBoxInletBottomOffsetTextChanged;
        }

        public AirDevicePackageViewModel ViewModel { get; set; }

        /// <summary>
        /// Hood bottom and inlet top both start at HeightLevel; the hood rises above and the inlet
        /// hangs below. With HeightLevel 3000, HoodHeight 500 and InletHeight 400, this gives hood
        /// 3000/3500 and inlet 3000/2600. Any exception leaves whatever was filled so far.
        /// </summary>
        private void SetDefaultOffsets()
        {
            try
            {
                TextBoxHoodBottomOffset.Text = ViewModel.HeightLevel.ToString();
                // An empty hood top fails the int check in InsertButtonStatus only when
                // HoodHeightEnabled is true, and that is also the only case where it is filled.
                TextBoxHoodTopOffset.Text = ViewModel.HoodHeightEnabled ? (ViewModel.HeightLevel + ViewModel.HoodHeight).ToString() : string.Empty;
                if (!ViewModel.IncludesRoofInlet) return;
                TextBoxInletTopOffset.Text = ViewModel.HeightLevel.ToString();
                TextBoxInletBottomOffset.Text = (ViewModel.HeightLevel - ViewModel.InletHeight).ToString();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Enables Insert only when every required input is valid, combining the checks with AND.
        /// User codes must be 1 to 10 characters, offsets and airflows must parse as int, and the
        /// system combos must be past index 0. Each check applies only when the view model includes
        /// that part.
        /// </summary>
        private void InsertButtonStatus()
        {
            try
            {
                // Handlers can fire before the window finishes initializing, when the controls are
                // not yet usable.
                if (!IsInitialized) return;
                var value = true;
                value &= !string.IsNullOrEmpty(TextBoxHoodUserCode.Text);
                value &= TextBoxHoodUserCode.Text.Length <= 10; // limit 10 caharcters
                int tempValue;
                if (ViewModel.HoodHeightEnabled)                         
                    value &= int.TryParse(TextBoxHoodTopOffset.Text, out tempValue);
                value &= int.TryParse(TextBoxHoodBottomOffset.Text, out tempValue);
                if (ViewModel.IncludesExhaust)
                {
                    value &= ComboBoxExhaustSystems.SelectedIndex > 0;
                    value &= int.TryParse(TextBoxExhaustAirFlow.Text, out tempValue);
                }
                if (ViewModel.IncludesOutdoor)
                {
                    value &= ComboBoxOutdoorSystems.SelectedIndex > 0;
                    value &= int.TryParse(TextBoxOutdoorAirFlow.Text, out tempValue);
                }
                if (ViewModel.IncludesRoofInlet)
                {
                    value &= !string.IsNullOrEmpty(TextBoxInletUserCode.Text);
                    value &= TextBoxInletUserCode.Text.Length <= 10; // limit 10 caharcters
                    value &= int.TryParse(TextBoxInletTopOffset.Text, out tempValue);
                    if (ViewModel.InletHeightEnabled)
                        value &= int.TryParse(TextBoxInletBottomOffset.Text, out tempValue);
                }
                // If any check throws, the catch skips this line and the button keeps its previous
                // state.
                ButtonInsert.IsEnabled = value;
            }
            catch
            {
            }
        }

        private void ButtonInsertClick(object sender, RoutedEventArgs e)
        {
            // Lets the code that opened the dialog tell Insert from Cancel, which leaves
            // DialogResult unset.
            DialogResult = true;
            Close();
        }

        private void ButtonCancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void TextBoxExhaustAirFlowTextChanged(object sender, TextChangedEventArgs e)
        {
            InsertButtonStatus();
        }

        private void TextBoxOutdoorAirFlowTextChanged(object sender, TextChangedEventArgs e)
        {
            InsertButtonStatus();
        }

        /// <summary>
        /// Hood bottom is the anchor. Typing 3000 with HoodHeight 500 and InletHeight 400 gives
        /// hood top 3500, inlet top 3000 and inlet bottom 2600. Text that does not parse changes
        /// nothing else, but the button state is still re-evaluated.
        /// </summary>
        private void TextBoxHoodBottomOffsetTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                int tempValue;
                var textBox = sender as TextBox;
                if (textBox != null && int.TryParse(textBox.Text, out tempValue))
                {
                    if (ViewModel.HoodHeightEnabled)
                        TextBoxHoodTopOffset.Text = (tempValue + ViewModel.HoodHeight).ToString();

                    if (ViewModel.IncludesRoofInlet)
                    {
                        TextBoxInletTopOffset.Text = tempValue.ToString();
                        if (ViewModel.InletHeightEnabled)
                            TextBoxInletBottomOffset.Text = (tempValue - ViewModel.InletHeight).ToString();
                    }
                }
                InsertButtonStatus();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Works backwards from the top: 3500 minus HoodHeight 500 gives bottom 3000. The inlet top
        /// then copies that text and is parsed again to derive its bottom.
        /// </summary>
        private void TextBoxHoodTopOffsetTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                int tempValue;
                var textBox = sender as TextBox;
                if (textBox != null && int.TryParse(textBox.Text, out tempValue))
                {
                    TextBoxHoodBottomOffset.Text = (tempValue - ViewModel.HoodHeight).ToString();

                    if (ViewModel.IncludesRoofInlet)
                    {
                        TextBoxInletTopOffset.Text = TextBoxHoodBottomOffset.Text;
                        int tempInletTop;
                        if (int.TryParse(TextBoxInletTopOffset.Text, out tempInletTop))
                            TextBoxInletBottomOffset.Text = (tempInletTop - ViewModel.InletHeight).ToString();
                    }
                }
                InsertButtonStatus();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Inlet top 3000 sets inlet bottom 2600 (InletHeight 400), hood bottom 3000 and hood top
        /// 3500 (HoodHeight 500).
        /// </summary>
        private void TextBoxInletTopOffsetTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                int tempValue;
                var textBox = sender as TextBox;
                if (textBox != null && int.TryParse(textBox.Text, out tempValue))
                {
                    TextBoxInletBottomOffset.Text = (tempValue - ViewModel.InletHeight).ToString();
                    TextBoxHoodBottomOffset.Text = tempValue.ToString();
                    TextBoxHoodTopOffset.Text = (tempValue + ViewModel.HoodHeight).ToString();
                }
                InsertButtonStatus();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Adds InletHeight to get the inlet top, then reuses that value for the hood: 2600 gives
        /// inlet top 3000, hood bottom 3000 and hood top 3500.
        /// </summary>
        private void TextBoxInletBottomOffsetTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                int tempValue;
                var textBox = sender as TextBox;
                if (textBox != null && int.TryParse(textBox.Text, out tempValue))
                {
                    TextBoxInletTopOffset.Text = (tempValue + ViewModel.InletHeight).ToString();
                    int tempInletTop;
                    if (int.TryParse(TextBoxInletTopOffset.Text, out tempInletTop))
                    {
                        TextBoxHoodBottomOffset.Text = tempInletTop.ToString();
                        TextBoxHoodTopOffset.Text = (tempInletTop + ViewModel.HoodHeight).ToString();
                    }
                }
                InsertButtonStatus();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Combo and user-code changes affect only validity, so these handlers just re-run the
        /// check.
        /// </summary>
        private void ComboBoxExhaustSystemsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            InsertButtonStatus();
        }

        private void ComboBoxOutdoorSystemsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            InsertButtonStatus();
        }

        private void TextBoxHoodUserCodeTextChanged(object sender, TextChangedEventArgs e)
        {
            InsertButtonStatus();
        }

        private void TextBoxInletUserCodeTextChanged(object sender, TextChangedEventArgs e)
        {
            InsertButtonStatus();
        }
    }
}
