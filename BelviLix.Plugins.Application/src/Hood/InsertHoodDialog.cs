/*
 * Code-behind for a WPF dialog where the user picks supply, extract, drainage and water systems
 * for a hood and sets a user code, a description and top and bottom offsets. The constructor fills
 * a combo box only when the hood needs that kind of system and the list is non-empty. It
 * preselects when exactly one entry has an ID other than "-1", and it seeds the offsets and a
 * random user code. Every text or selection change stores the new value and reruns
 * ButtonOKHandler, which enables OK only when all checks pass. OK and Enter both pass through
 * ExitDialogWithOk, which adds a supply check before closing with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using BelviLix.Plugins.Common;
using static BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Models.Hood;
using BelviLixProjectSystem = BelviLix.Plugins.BelviLixProjectSystem;

namespace BelviLix.Plugins.Application.Hood
{
    public partial class InsertHoodDialog
    {
        /// <summary>
        /// Shortest text accepted in the user code box; the generated code is "CLH" plus seven
        /// digits, ten characters, so the default always passes.
        /// </summary>
        private static readonly int MinUserCodeLength = 5;
        public List<BelviLixProjectSystem> SupplySystems { get; }
        /// <summary>
        /// Null until a combo-box selection or the single-entry preselection sets it, and it stays
        /// null while the supply combo box is disabled; the other Selected*System properties follow
        /// the same rule.
        /// </summary>
        public BelviLixProjectSystem SelectedSupplySystem { get; private set; }
        public bool HoodHasSupplies { get; set; }
        public List<BelviLixProjectSystem> ExtractSystems { get; }
        public BelviLixProjectSystem SelectedExtractSystem { get; private set; }
        public List<BelviLixProjectSystem> DrainageSystems { get; set; }
        public BelviLixProjectSystem SelectedDrainageSystem { get; private set; }
        public List<BelviLixProjectSystem> WaterSystems { get; set; }
        public BelviLixProjectSystem SelectedWaterSystem { get; private set; }
        /// <summary>
        /// Starts as the generated code and then mirrors the text box on every edit.
        /// </summary>
        public string UserCode { get; private set;  }
        public string Description { get; private set; }
        /// <summary>
        /// Height of the first hood module, fixed for the dialog's lifetime and used as the
        /// constant gap between TopOffset and BottomOffset.
        /// </summary>
        public int HoodHeight { get; }
        public int TopOffset { get; private set; }
        public int BottomOffset { get; private set; }
        public bool HoodHasWaterConnections { get; private set; }
        public bool HoodHasDrainageConnections { get; private set; }

        public InsertHoodDialog(BelviLix.Plugins.Models.Hood.Hood hood, List<BelviLixProjectSystem> supplySystems,
            List<BelviLixProjectSystem> extractSystems, List<BelviLixProjectSystem> drainageSystems, List<BelviLixProjectSystem> waterSystems)
        {
            // Must run first, because every later step reads or writes named controls that it
            // creates.
            InitializeComponent();

            HoodHasSupplies = hood.HasSupplies;
            // These two flags decide, together with the platform, whether ButtonOKHandler demands
            // a non-dummy drainage or water selection.
            HoodHasDrainageConnections = hood.HoodModules.Any(module => module.HasDrainageConnections);
            HoodHasWaterConnections = hood.HoodModules.Any(module => module.HasWaterConnections);

            SupplySystems = supplySystems;
            ExtractSystems = extractSystems;
            DrainageSystems = drainageSystems;
            WaterSystems = waterSystems;

            Title = CustomerSpecificData.ApplicationNameAndVersion;
            // First throws InvalidOperationException when the hood has no modules, so the hood
            // passed in needs at least one module.
            HoodHeight = hood.HoodModules.First().Height;

            // Supply choices apply only when the hood has supplies and systems exist; otherwise
            // the controls are disabled and SelectedSupplySystem stays null.
            if (HoodHasSupplies && SupplySystems.Any())
            {
                // The items are system names, so SelectedValue later holds a name string that the
                // SelectionChanged handler maps back to a system.
                SupplySystemsComboBox.ItemsSource = SupplySystems.ToList().Select(sys => sys.Name);
                // Counts the systems whose ID is not "-1"; for example, IDs {"-1", "7"} give a
                // count of 1, so index 1 is selected.
                if (SupplySystems.Count(sys => !sys.ID.Equals("-1")) == 1)
                {
                    // Only one supply system available: preselect
                    SupplySystemsComboBox.SelectedIndex = 1;
                    // Set this also here. Despite the SelectionChanged event handler the proper system can
                    // still be null because SelectionChanged event handler is called after dialog has been
                    // already shown.
                    SelectedSupplySystem = SupplySystems.First(sys => !sys.ID.Equals("-1"));
                }
                else
                {
                    // With no such system, or several, index 0 is selected and the user must
                    // choose; ButtonOKHandler rejects dummy selections.
                    SupplySystemsComboBox.SelectedIndex = 0;
                }
            }
            else
            {
                SupplySystemsComboBox.IsEnabled = false;
                SupplySystemsLabel.IsEnabled = false;
                // The label is hidden, but its content is still filled in further down.
                SupplyFlowLabel.Visibility = Visibility.Hidden;
            }

            // Extract systems are offered whenever any exist; unlike the other three kinds, no
            // hood feature is required.
            if (ExtractSystems.Any())
            {
                ExtractSystemsComboBox.ItemsSource = extractSystems.ToList().Select(sys => sys.Name);
                if (ExtractSystems.Count(sys => !sys.ID.Equals("-1")) == 1)
                {
                    // Only one extract system available: preselect
                    ExtractSystemsComboBox.SelectedIndex = 1;
                    // Set this also here. Despite the SelectionChanged event handler the proper system can
                    // still be null because SelectionChanged event handler is called after dialog has been
                    // already shown.
                    SelectedExtractSystem = ExtractSystems.First(sys => !sys.ID.Equals("-1"));
                }
                else
                {
                    ExtractSystemsComboBox.SelectedIndex = 0;
                }
            }
            else
            {
                ExtractSystemsComboBox.IsEnabled = false;
                ExtractSystemsLabel.IsEnabled = false;
            }

            // Same condition as HoodHasDrainageConnections, recomputed from the modules.
            if (hood.HoodModules.Any(module => module.HasDrainageConnections) && DrainageSystems.Any())
            {
                DrainageSystemsComboBox.ItemsSource = DrainageSystems.ToList().Select(sys => sys.Name);
                if (DrainageSystems.Count(sys => !sys.ID.Equals("-1")) == 1)
                {
                    // Only one drainage system available: preselect
                    DrainageSystemsComboBox.SelectedIndex = 1;
                    // Set this also here. Despite the SelectionChanged event handler the proper system can
                    // still be null because SelectionChanged event handler is called after dialog has been
                    // already shown.
                    SelectedDrainageSystem = DrainageSystems.First(sys => !sys.ID.Equals("-1"));
                }
                else
                {
                    DrainageSystemsComboBox.SelectedIndex = 0;
                }
            }
            else
            {
                DrainageSystemsComboBox.IsEnabled = false;
                DrainageSystemsLabel.IsEnabled = false;
            }

            if (hood.HoodModules.Any(module => module.HasWaterConnections) && WaterSystems.Any())
            {
                WaterSystemsComboBox.ItemsSource = WaterSystems.ToList().Select(sys => sys.Name);
                if (WaterSystems.Count(sys => !sys.ID.Equals("-1")) == 1)
                {
                    // Only one water system available: preselect
                    WaterSystemsComboBox.SelectedIndex = 1;
                    // Set this also here. Despite the SelectionChanged event handler the proper system can
                    // still be null because SelectionChanged event handler is called after dialog has been
                    // already shown.
                    SelectedWaterSystem = WaterSystems.First(sys => !sys.ID.Equals("-1"));
                }
                else
                {
                    WaterSystemsComboBox.SelectedIndex = 0;
                }
            }
            else
            {
                WaterSystemsComboBox.IsEnabled = false;
                WaterSystemsLabel.IsEnabled = false;
            }

            // Flows are shown as plain numbers with an l/s suffix; for example, 120 becomes "120
            // l/s".
            SupplyFlowLabel.Content = hood.SupplyTotalFlow.ToString() + " l/s";
            ExtractFlowLabel.Content = hood.ExtractTotalFlow.ToString() + " l/s";
            BottomOffset = hood.BottomOffset;
            // Top is derived from bottom: a BottomOffset of 2000 with a HoodHeight of 500 gives a
            // TopOffset of 2500.
            TopOffset = BottomOffset + HoodHeight;
            BottomOffsetTextBox.Text = BottomOffset.ToString();
            TopOffsetTextBox.Text = TopOffset.ToString();

            var random = new Random();
            // The upper bound of Random.Next is exclusive, so the number lies in 1000000..9999998
            // and the code is always CLH plus seven digits, such as CLH4821937.
            UserCode = $"CLH{random.Next(1000000, 9999999)}";
            UserCodeTextBox.Text = UserCode;

            Description = hood.Description;
            DescriptionTextBox.Text = Description;

            // Runs the checks once so the OK button starts in the right state before any user
            // input.
            ButtonOKHandler();
        }

        private void ButtonOkClick(object sender, RoutedEventArgs e)
        {
            // OK is only clickable while ButtonOKHandler allows it, and it then still faces the
            // supply check.
            ExitDialogWithOk();
        }

        private void ButtonCancelClick(object sender, RoutedEventArgs e)
        {
            // Cancel closes with DialogResult false without any validation.
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// All four text boxes share the same Enter handling through TextBoxKeyDownHandler.
        /// </summary>
        private void UserCodeTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            TextBoxKeyDownHandler(e);
        }

        private void DescriptionTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            TextBoxKeyDownHandler(e); 
        }

        private void TopOffsetTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            TextBoxKeyDownHandler(e);
        }

        private void BottomOffsetTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            TextBoxKeyDownHandler(e);
        }
        private void ExitDialogWithOk()
        {
            var platformSettings = PlatformSettings.Get();
            // True when the hood has supplies and the selected supply system's ID is "-1" or no
            // supply systems exist. Because && short-circuits, SelectedSupplySystem is never read
            // on other platforms or for hoods without supplies.
            var supplyNotExists = HoodHasSupplies && (platformSettings.IsAutoCad || platformSettings.IsBricsCad) //supply system checkings only on AutoCAD and BricsCAD
                                  && (SelectedSupplySystem.ID.Equals("-1") || !SupplySystems.Any());
            if (supplyNotExists)
            {
                var message = @"Selected hood contains supply parts but BelviLix project does not contain supply systems." + Environment.NewLine;
                message += "Add supply system(s) to BelviLix project and try again.";
                string caption = CustomerSpecificData.ApplicationNameAndVersion;
                // After the message the dialog stays open, so the user can change the selection or
                // cancel.
                MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                // DialogResult true is the dialog's only signal of acceptance; the chosen values
                // stay readable through the public properties.
                DialogResult = true;
                Close();
            }
        }

        /// <summary>
        /// Enables OK only when the user code has at least MinUserCodeLength characters, both
        /// offset boxes parse as int and, on AutoCAD or BricsCAD, every needed system is selected
        /// and is not a dummy.
        /// </summary>
        private void ButtonOKHandler()
        { 
            // Starts true and is ANDed with each required check, so a single failed check disables
            // OK.
            bool IsSystemSelected = true;
            if(PlatformSettings.Get().IsAutoCad || PlatformSettings.Get().IsBricsCad)
            {
                if(HoodHasDrainageConnections)
                    IsSystemSelected &= SelectedDrainageSystem != null && !SelectedDrainageSystem.IsDummySystem;

                if(HoodHasWaterConnections)
                    IsSystemSelected &= SelectedWaterSystem != null && !SelectedWaterSystem.IsDummySystem;

                if(HoodHasSupplies)
                    IsSystemSelected &= SelectedSupplySystem != null && !SelectedSupplySystem.IsDummySystem;

                // Extract is required on these platforms for every hood, so with an empty extract
                // list SelectedExtractSystem stays null and OK stays disabled there.
                IsSystemSelected &= SelectedExtractSystem != null && !SelectedExtractSystem.IsDummySystem;
            }

            // Only parsability is tested here; the TextChanged handlers store the parsed values.
            var topOffsetOk = int.TryParse(TopOffsetTextBox.Text, out _);
            var bottomOffsetOk = int.TryParse(BottomOffsetTextBox.Text, out _);

            if (UserCodeTextBox.Text.Length >= MinUserCodeLength && topOffsetOk && bottomOffsetOk && IsSystemSelected)
                ButtonOk.IsEnabled = true;
            else
                ButtonOk.IsEnabled = false;
        }
        
        private void TextBoxKeyDownHandler(KeyEventArgs e)
        {
            // Enter submits only while OK is enabled, so the keyboard cannot skip
            // ButtonOKHandler's checks.
            if (e.Key == Key.Return && ButtonOk.IsEnabled)
            {
                ExitDialogWithOk(); 
            }
        }

        private void UserCodeTextBoxTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Any text is stored; the length rule is enforced only by disabling OK.
            UserCode = UserCodeTextBox.Text;
            ButtonOKHandler();
        }

        private void TopOffsetTextBoxTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Non-numeric input leaves both offsets at their last valid values, while
            // ButtonOKHandler disables OK.
            if (int.TryParse(TopOffsetTextBox.Text, out int topOffset))
            {
                TopOffset = topOffset;
                // Keeps the gap equal to HoodHeight: typing 3000 with a height of 500 sets
                // BottomOffset to 2500 and rewrites the bottom box.
                BottomOffset = TopOffset - HoodHeight;
                BottomOffsetTextBox.Text = BottomOffset.ToString();
            }
            ButtonOKHandler();
        }

        private void BottomOffsetTextBoxTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (int.TryParse(BottomOffsetTextBox.Text, out int bottomOffset))
            {
                BottomOffset = bottomOffset;
                // Mirror of the top handler: a bottom of 1800 with a height of 500 gives a top of
                // 2300.
                TopOffset = BottomOffset + HoodHeight;
                TopOffsetTextBox.Text = TopOffset.ToString();
            }
            ButtonOKHandler();
        }

        private void SupplySystemsComboBoxSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Matches the selected name string; with duplicate names Find returns the first match,
            // and with no match it returns null, which fails ButtonOKHandler on AutoCAD and
            // BricsCAD.
            SelectedSupplySystem = SupplySystems.Find(sys => sys.Name.Equals(SupplySystemsComboBox.SelectedValue));
            ButtonOKHandler();
        }

        private void ExtractSystemsComboBoxSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SelectedExtractSystem = ExtractSystems.Find(sys => sys.Name.Equals(ExtractSystemsComboBox.SelectedValue));
            ButtonOKHandler();
        }

        private void DrainageSystemsComboBoxSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SelectedDrainageSystem = DrainageSystems.Find(sys => sys.Name.Equals(DrainageSystemsComboBox.SelectedValue));
            ButtonOKHandler();
        }

        private void WaterSystemsComboBoxSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SelectedWaterSystem = WaterSystems.Find(sys => sys.Name.Equals(WaterSystemsComboBox.SelectedValue));
            ButtonOKHandler();
        }

        private void DescriptionTextBoxTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The description is not validated and does not affect the OK button.
            Description = DescriptionTextBox.Text;
        }
    }

}
