/*
 * Shows a dialog where the user confirms or edits the sizing flow and total pressure used for pump
 * selection, in one of four rows: heating or cooling, hot water circulation, domestic water
 * booster and sprinkler. The constructor takes pipework data from the view model, and
 * SetDataForInputGrid builds the grid in code. The grid holds header labels with the platform's
 * units, one radio button per row, disabled "-" placeholders for rows that don't apply, and
 * editable text boxes plus a temperature label for the row matching the data's system type. Each
 * edit re-parses the edited box and enables or disables OK. On OK, the checked row's boxes are
 * parsed into the view model, with the temperature taken from the stored data. For domestic water
 * data flagged for circulation, the user can switch between the booster and circulation rows,
 * which changes which pair of boxes is editable.
 */
using BelviLix.Plugins.Application.Converters;
using BelviLix.Plugins.Application.Properties;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Converters;
using static BelviLix.Plugins.Models.CustomerData;
using BelviLix.Plugins.Models.Pump;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Button = System.Windows.Controls.Button;

namespace BelviLix.Plugins.Application.Views
{
    /// <summary>
    /// Interaction logic for PumpPipeworkSelectionView.xaml
    /// </summary>
    public partial class PumpPipeworkSelectionView : Window
    {
        /// <summary>
        /// Target of OkButtonClick, which writes GivenFlow, GivenPressureDrop and Temperature here;
        /// any value that fails to parse is left as it was.
        /// </summary>
        public PumpPipeworkSelectionViewModel ViewModel { get; set; }

        /// <summary>
        /// Source for every displayed value; OkButtonClick also reads SupplyTemp or
        /// CirculationSupplyTemp from it directly rather than from the temperature labels.
        /// </summary>
        public PumpPipeworkData PumpPipeworkData { get; set; }

        /// <summary>
        /// The four radio buttons share the group "PumpSystemSelection", so checking one unchecks
        /// the others; all start disabled, and the system-type switch enables only the matching
        /// ones.
        /// </summary>
        public System.Windows.Controls.RadioButton HeatingCoolingRadioButton { get; set; }

        public System.Windows.Controls.RadioButton DomesticWaterRadioButton { get; set; }

        public System.Windows.Controls.RadioButton HotWaterCirculationRadioButton { get; set; }

        public System.Windows.Controls.RadioButton SprinklerRadioButton { get; set; }

        /// <summary>
        /// Each of these text boxes stays null unless SetDataForInputGrid builds the editable cells
        /// for its row; the "-" placeholder cells of other rows are never stored in these
        /// properties.
        /// </summary>
        public TextBox SprinklerPressureTextBox { get; set; }
        public TextBox SprinklerFlowTextBox { get; set; }

        public TextBox DomesticWaterPressureTextBox { get; set; }
        public TextBox DomesticWaterFlowTextBox { get; set; }

        public TextBox HotWaterCirculationPressureTextBox { get; set; }
        public TextBox HotWaterCirculationFlowTextBox { get; set; }

        public TextBox HeatingAndCoolingPressureTextBox { get; set; }
        public TextBox HeatingAndCoolingFlowTextBox { get; set; }

        /// <summary>
        /// Temperature labels are display only; they are rounded to whole numbers and never read
        /// back.
        /// </summary>
        public Label HeatingAndCoolingTempLabel { get; set; }
        public Label DomesticWaterTempLabel { get; set; }
        public Label HotWaterCirculationTempLabel { get; set; }
        public Label SprinklerTempLabel { get; set; }

        /// <summary>
        /// Column indexes inside InputValuesGrid, passed to Grid.SetColumn for the header labels
        /// and for every row's cells.
        /// </summary>
        private const int TitleCol = 0;
        private const int FlowCol = 1;
        private const int PressureCol = 2;
        private const int TemperatureCol = 3;

        /// <summary>
        /// Row indexes inside InputValuesGrid; row 0 holds the column headers, and the circulation
        /// row sits above the domestic water row.
        /// </summary>
        private const int TitleRow = 0;
        private const int HeatingAndCoolingRow = 1;
        private const int HotWaterCircRow = 2;
        private const int DomesticWaterRow = 3;
        private const int SprinklerRow = 4;

        public PumpPipeworkSelectionView(ref PumpPipeworkSelectionViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            ViewModel = DataContext as PumpPipeworkSelectionViewModel;

            // Without pipework data there is nothing to show, so the window is closed and the grid
            // is never built; every radio button and text box property then stays null.
            if (ViewModel?.PumpPipeworkData == null) { Close(); return; }
            // Cached here because SetDataForInputGrid, SetInitialValuesForGridObjects and
            // OkButtonClick all read it.
            PumpPipeworkData = ViewModel.PumpPipeworkData;

            Title = CustomerSpecificData.ApplicationName;
            InfoLabel.Content = "Selected pipe contains the following sizing flow, total pressure and system temperature data." + Environment.NewLine;
            if (PumpPipeworkData.HotWaterCirculationSystemType)
            {
                // Added only when the circulation flag is set, which is the one case where a
                // second radio button can be enabled and the user has to choose between rows.
                InfoLabel.Content += "Please select the correct input data for pump selection." + Environment.NewLine;
            }
            InfoLabel.Content += "The input data can be modified if necessary and the values given here will be used for pump sizing." + Environment.NewLine;
            PipeworkDataGroupBox.Header = "Pump type and data selection";
            Icon = BitmapToImageSource.Convert(Properties.Resources.belvilixLogo);

            // Must run after PumpPipeworkData is assigned, because the grid contents depend on its
            // system type and circulation flag.
            SetDataForInputGrid();
        }

        private void SetDataForInputGrid()
        {
            // This variable is reused for all four header labels; each new Label is placed and
            // added to the grid before the variable is reassigned.
            var pumpSystemTypeDescription = new Label
            {
                Content = "Pump type"
            };
            Grid.SetColumn(pumpSystemTypeDescription, TitleCol);
            Grid.SetRow(pumpSystemTypeDescription, TitleRow);
            InputValuesGrid.Children.Add(pumpSystemTypeDescription);

            HeatingCoolingRadioButton = new System.Windows.Controls.RadioButton
            {
                Content = "Heating or cooling pump",
                GroupName = "PumpSystemSelection",
                VerticalAlignment = VerticalAlignment.Center,
                IsEnabled = false
            };
            // Heating and sprinkler radios get no click handler, because neither is ever enabled
            // together with another radio, so the user can't switch to or away from them.
            Grid.SetColumn(HeatingCoolingRadioButton, TitleCol);
            Grid.SetRow(HeatingCoolingRadioButton, HeatingAndCoolingRow);
            InputValuesGrid.Children.Add(HeatingCoolingRadioButton);

            HotWaterCirculationRadioButton = new System.Windows.Controls.RadioButton
            {
                Content = "Hot water circulation pump",
                GroupName = "PumpSystemSelection",
                VerticalAlignment = VerticalAlignment.Center,
                IsEnabled = false
            };
            // Only the circulation and domestic water radios can both be enabled at the same time,
            // so only they need click handlers to swap which row is editable.
            HotWaterCirculationRadioButton.Click += HotWaterCirculationRadioButtonClick;
            Grid.SetColumn(HotWaterCirculationRadioButton, TitleCol);
            Grid.SetRow(HotWaterCirculationRadioButton, HotWaterCircRow);
            InputValuesGrid.Children.Add(HotWaterCirculationRadioButton);

            string descripText;
            // The domestic water radio label depends on the data type; for example, heating data
            // shows the disabled radio as "Hot or cold water booster pump".
            switch (PumpPipeworkData.PumpSystemType)
            {
                case MagiDefines.EWA_SystemType.EWA_Flt_Ctw:
                    descripText = "Hot water booster pump";
                    break;
                case MagiDefines.EWA_SystemType.EWA_Flt_Chw:
                    descripText = "Cold water booster pump";
                    break;
                default:
                    descripText = "Hot or cold water booster pump";
                    break;
            }

            DomesticWaterRadioButton = new System.Windows.Controls.RadioButton
            {
                Content = descripText,
                GroupName = "PumpSystemSelection",
                VerticalAlignment = VerticalAlignment.Center,
                IsEnabled = false
            };
            DomesticWaterRadioButton.Click += DomesticWaterRadioButtonClick;
            Grid.SetColumn(DomesticWaterRadioButton, TitleCol);
            Grid.SetRow(DomesticWaterRadioButton, DomesticWaterRow);
            InputValuesGrid.Children.Add(DomesticWaterRadioButton);

            SprinklerRadioButton = new System.Windows.Controls.RadioButton
            {
                Content = "Sprinkler pump",
                GroupName = "PumpSystemSelection",
                VerticalAlignment = VerticalAlignment.Center,
                IsEnabled = false
            };
            Grid.SetColumn(SprinklerRadioButton, TitleCol);
            Grid.SetRow(SprinklerRadioButton, SprinklerRow);
            InputValuesGrid.Children.Add(SprinklerRadioButton);


            // Supplies the flow, pressure and temperature unit strings and the IsAutoCad switch
            // that decides whether the values below are converted.
            var platformParams = PlatformSettings.Get();

            var flowUnit = platformParams.LiquidFlowUnit.Value;
            pumpSystemTypeDescription = new Label()
            {
                Content = "Sizing flow (" + flowUnit + ")"
            };
            Grid.SetColumn(pumpSystemTypeDescription, FlowCol);
            Grid.SetRow(pumpSystemTypeDescription, TitleRow);
            InputValuesGrid.Children.Add(pumpSystemTypeDescription);

            var pressureUnit = platformParams.LiquidPressureUnit.Value;
            pumpSystemTypeDescription = new Label()
            {
                Content = "Total pressure (" + pressureUnit + ")"
            };
            Grid.SetColumn(pumpSystemTypeDescription, PressureCol);
            Grid.SetRow(pumpSystemTypeDescription, TitleRow);
            InputValuesGrid.Children.Add(pumpSystemTypeDescription);

            // An empty temperature unit is shown as "-", and that same "-" string is what gets
            // passed to CelsiusToTargetUnit below.
            var temperatureUnit = (String.IsNullOrEmpty(platformParams.LiquidTemperatureUnit.Value))
                ? "-"
                : platformParams.LiquidTemperatureUnit.Value;
            pumpSystemTypeDescription = new Label()
            {
                Content = "Temperature (" + temperatureUnit + ")"
            };
            Grid.SetColumn(pumpSystemTypeDescription, TemperatureCol);
            Grid.SetRow(pumpSystemTypeDescription, TitleRow);
            InputValuesGrid.Children.Add(pumpSystemTypeDescription);

            // On AutoCAD, stored values go through UnitConverter's liters-per-second, pascal and
            // Celsius conversions into the configured units; elsewhere they are only narrowed to
            // float and shown as stored. The flow and pressure typed back on OK are therefore in
            // the displayed units.
            float flow = platformParams.IsAutoCad ? UnitConverter.LitersPerSecondToTargetUnit((float)PumpPipeworkData.Flow, flowUnit) : (float)PumpPipeworkData.Flow;
            float pressure = platformParams.IsAutoCad ? UnitConverter.PascalsToTargetUnit((float)PumpPipeworkData.PressureDrop, pressureUnit) : (float)PumpPipeworkData.PressureDrop;
            float circulationFlow = platformParams.IsAutoCad ? UnitConverter.LitersPerSecondToTargetUnit((float)PumpPipeworkData.CirculationFlow, flowUnit) : (float)PumpPipeworkData.CirculationFlow;
            float circulationPressure = platformParams.IsAutoCad ? UnitConverter.PascalsToTargetUnit((float)PumpPipeworkData.CirculationPressureDrop, pressureUnit) : (float)PumpPipeworkData.CirculationPressureDrop;
            float temperature = platformParams.IsAutoCad ? UnitConverter.CelsiusToTargetUnit((float)PumpPipeworkData.SupplyTemp, temperatureUnit) : (float)PumpPipeworkData.SupplyTemp;
            float circulationTemperature = platformParams.IsAutoCad ? UnitConverter.CelsiusToTargetUnit((float)PumpPipeworkData.CirculationSupplyTemp, temperatureUnit) : (float)PumpPipeworkData.CirculationSupplyTemp;

            // Fills with disabled placeholders every row that the switch below will not populate,
            // so it must run before the switch and keep the same conditions.
            SetInitialValuesForGridObjects();
            // Any system type other than the four handled cases gets no enabled or checked radio
            // and no editable boxes. OK then changes nothing in the view model, because every
            // IsChecked test fails.
            switch (PumpPipeworkData.PumpSystemType)
            {
                case MagiDefines.EWA_SystemType.EWA_Hea:
                    HeatingCoolingRadioButton.IsEnabled = true;
                    HeatingCoolingRadioButton.IsChecked = true;
                    // NewTextBox sets the text before TextChanged is subscribed on the next line,
                    // so filling in the initial value does not change the OK button state.
                    HeatingAndCoolingFlowTextBox = NewTextBox(flow);
                    HeatingAndCoolingFlowTextBox.TextChanged += HeatingAndCoolingFlowTextBoxChanged;
                    Grid.SetColumn(HeatingAndCoolingFlowTextBox, FlowCol);
                    Grid.SetRow(HeatingAndCoolingFlowTextBox, HeatingAndCoolingRow);
                    InputValuesGrid.Children.Add(HeatingAndCoolingFlowTextBox);

                    HeatingAndCoolingPressureTextBox = NewTextBox(pressure);
                    HeatingAndCoolingPressureTextBox.TextChanged += HeatingAndCoolingPressureTextBoxChanged;
                    Grid.SetColumn(HeatingAndCoolingPressureTextBox, PressureCol);
                    Grid.SetRow(HeatingAndCoolingPressureTextBox, HeatingAndCoolingRow);
                    InputValuesGrid.Children.Add(HeatingAndCoolingPressureTextBox);

                    // Rounded to zero decimals by NewLabel; for example, a converted 59.5 is shown
                    // as 60.
                    HeatingAndCoolingTempLabel = NewLabel(temperature);
                    Grid.SetColumn(HeatingAndCoolingTempLabel, TemperatureCol);
                    Grid.SetRow(HeatingAndCoolingTempLabel, HeatingAndCoolingRow);
                    InputValuesGrid.Children.Add(HeatingAndCoolingTempLabel);
                    break;
                // Hot and cold water boosters share one row; they differ only in the radio text
                // chosen earlier.
                case MagiDefines.EWA_SystemType.EWA_Flt_Ctw:
                case MagiDefines.EWA_SystemType.EWA_Flt_Chw:
                    DomesticWaterRadioButton.IsEnabled = true;
                    DomesticWaterRadioButton.IsChecked = true;
                    DomesticWaterFlowTextBox = NewTextBox(flow);
                    DomesticWaterFlowTextBox.TextChanged += DomesticWaterFlowTextBoxChanged;
                    Grid.SetColumn(DomesticWaterFlowTextBox, FlowCol);
                    Grid.SetRow(DomesticWaterFlowTextBox, DomesticWaterRow);
                    InputValuesGrid.Children.Add(DomesticWaterFlowTextBox);

                    DomesticWaterPressureTextBox = NewTextBox(pressure);
                    DomesticWaterPressureTextBox.TextChanged += DomesticWaterPressureTextBoxChanged;
                    Grid.SetColumn(DomesticWaterPressureTextBox, PressureCol);
                    Grid.SetRow(DomesticWaterPressureTextBox, DomesticWaterRow);
                    InputValuesGrid.Children.Add(DomesticWaterPressureTextBox);

                    DomesticWaterTempLabel = NewLabel(temperature);
                    Grid.SetColumn(DomesticWaterTempLabel, TemperatureCol);
                    Grid.SetRow(DomesticWaterTempLabel, DomesticWaterRow);
                    InputValuesGrid.Children.Add(DomesticWaterTempLabel);

                    // With the circulation flag, the circulation row is filled from the
                    // circulation flow, pressure and temperature and becomes the checked default
                    // instead of the booster row.
                    if (PumpPipeworkData.HotWaterCirculationSystemType)
                    {
                        HotWaterCirculationRadioButton.IsEnabled = true;
                        HotWaterCirculationRadioButton.IsChecked = true;
                        DomesticWaterRadioButton.IsChecked = false;
                        HotWaterCirculationFlowTextBox = NewTextBox(circulationFlow);
                        HotWaterCirculationFlowTextBox.TextChanged += HotWaterCirculationFlowTextBoxChanged;
                        Grid.SetColumn(HotWaterCirculationFlowTextBox, FlowCol);
                        Grid.SetRow(HotWaterCirculationFlowTextBox, HotWaterCircRow);
                        InputValuesGrid.Children.Add(HotWaterCirculationFlowTextBox);

                        HotWaterCirculationPressureTextBox = NewTextBox(circulationPressure);
                        HotWaterCirculationPressureTextBox.TextChanged += HotWaterCirculationPressureTextBoxChanged;
                        Grid.SetColumn(HotWaterCirculationPressureTextBox, PressureCol);
                        Grid.SetRow(HotWaterCirculationPressureTextBox, HotWaterCircRow);
                        InputValuesGrid.Children.Add(HotWaterCirculationPressureTextBox);

                        HotWaterCirculationTempLabel = NewLabel(circulationTemperature);
                        Grid.SetColumn(HotWaterCirculationTempLabel, TemperatureCol);
                        Grid.SetRow(HotWaterCirculationTempLabel, HotWaterCircRow);
                        InputValuesGrid.Children.Add(HotWaterCirculationTempLabel);
                    }
                    // IsChecked is a nullable bool, so both HasValue and Value are tested. The
                    // checked row becomes editable and the other is disabled; for example, with
                    // the flag set, the booster boxes start disabled.
                    if (HotWaterCirculationRadioButton.IsChecked.HasValue && HotWaterCirculationRadioButton.IsChecked.Value)
                    {
                        EnableHotWaterCirculationElements();
                    }
                    else
                    {
                        EnableDomesticWaterElements();
                    }
                    break;
                // The sprinkler row has no temperature: its label is a "-" placeholder, and
                // OkButtonClick sets no temperature for it.
                case MagiDefines.EWA_SystemType.EWA_Spr:
                    SprinklerRadioButton.IsEnabled = true;
                    SprinklerRadioButton.IsChecked = true;
                    SprinklerFlowTextBox = NewTextBox(flow);
                    SprinklerFlowTextBox.TextChanged += SprinklerFlowTextBoxCHanged;
                    Grid.SetColumn(SprinklerFlowTextBox, FlowCol);
                    Grid.SetRow(SprinklerFlowTextBox, SprinklerRow);
                    InputValuesGrid.Children.Add(SprinklerFlowTextBox);

                    SprinklerPressureTextBox = NewTextBox(pressure);
                    SprinklerPressureTextBox.TextChanged += SprinklerPressureTextBoxChanged;
                    Grid.SetColumn(SprinklerPressureTextBox, PressureCol);
                    Grid.SetRow(SprinklerPressureTextBox, SprinklerRow);
                    InputValuesGrid.Children.Add(SprinklerPressureTextBox);

                    SprinklerTempLabel = InitialLabel();
                    Grid.SetColumn(SprinklerTempLabel, TemperatureCol);
                    Grid.SetRow(SprinklerTempLabel, SprinklerRow);
                    InputValuesGrid.Children.Add(SprinklerTempLabel);
                    break;
            }
        }

        /// <summary>
        /// Each row gets a disabled flow box, pressure box and temperature label showing "-" unless
        /// the switch in SetDataForInputGrid will build real controls there. The circulation row
        /// depends only on the flag, not on the system type. These placeholders are added to the
        /// grid but not kept in any property.
        /// </summary>
        private void SetInitialValuesForGridObjects()
        {
            TextBox tb;
            Label l;
            if (PumpPipeworkData.PumpSystemType != MagiDefines.EWA_SystemType.EWA_Hea)
            {
                tb = InitialTextBox();
                Grid.SetColumn(tb, FlowCol);
                Grid.SetRow(tb, HeatingAndCoolingRow);
                InputValuesGrid.Children.Add(tb);

                tb = InitialTextBox();
                Grid.SetColumn(tb, PressureCol);
                Grid.SetRow(tb, HeatingAndCoolingRow);
                InputValuesGrid.Children.Add(tb);

                l = InitialLabel();
                Grid.SetColumn(l, TemperatureCol);
                Grid.SetRow(l, HeatingAndCoolingRow);
                InputValuesGrid.Children.Add(l);
            }

            if (!PumpPipeworkData.HotWaterCirculationSystemType)
            {
                tb = InitialTextBox();
                Grid.SetColumn(tb, FlowCol);
                Grid.SetRow(tb, HotWaterCircRow);
                InputValuesGrid.Children.Add(tb);

                tb = InitialTextBox();
                Grid.SetColumn(tb, PressureCol);
                Grid.SetRow(tb, HotWaterCircRow);
                InputValuesGrid.Children.Add(tb);

                l = InitialLabel();
                Grid.SetColumn(l, TemperatureCol);
                Grid.SetRow(l, HotWaterCircRow);
                InputValuesGrid.Children.Add(l);
            }

            if (PumpPipeworkData.PumpSystemType != MagiDefines.EWA_SystemType.EWA_Flt_Ctw
                && PumpPipeworkData.PumpSystemType != MagiDefines.EWA_SystemType.EWA_Flt_Chw)
            {
                tb = InitialTextBox();
                Grid.SetColumn(tb, FlowCol);
                Grid.SetRow(tb, DomesticWaterRow);
                InputValuesGrid.Children.Add(tb);

                tb = InitialTextBox();
                Grid.SetColumn(tb, PressureCol);
                Grid.SetRow(tb, DomesticWaterRow);
                InputValuesGrid.Children.Add(tb);

                l = InitialLabel();
                Grid.SetColumn(l, TemperatureCol);
                Grid.SetRow(l, DomesticWaterRow);
                InputValuesGrid.Children.Add(l);
            }

            if (PumpPipeworkData.PumpSystemType != MagiDefines.EWA_SystemType.EWA_Spr)
            {
                tb = InitialTextBox();
                Grid.SetColumn(tb, FlowCol);
                Grid.SetRow(tb, SprinklerRow);
                InputValuesGrid.Children.Add(tb);

                tb = InitialTextBox();
                Grid.SetColumn(tb, PressureCol);
                Grid.SetRow(tb, SprinklerRow);
                InputValuesGrid.Children.Add(tb);

                l = InitialLabel();
                Grid.SetColumn(l, TemperatureCol);
                Grid.SetRow(l, SprinklerRow);
                InputValuesGrid.Children.Add(l);
            }
        }

        /// <summary>
        /// Disabled "-" box used for flow or pressure cells of rows that don't apply.
        /// </summary>
        private TextBox InitialTextBox()
        {
            return new TextBox
            {
                Text = "-",
                TextAlignment = TextAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                IsEnabled = false
            };
        }

        /// <summary>
        /// Disabled "-" label used for temperature cells of rows that don't apply, and for the
        /// sprinkler temperature.
        /// </summary>
        private Label InitialLabel()
        {
            return new Label
            {
                Content = "-",
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                IsEnabled = false
            };
        }

        /// <summary>
        /// Shows the value rounded to three decimals with invariant formatting, so the decimal
        /// point is "." and matches the invariant parsing in the TextChanged handlers and on OK;
        /// for example, 1.23456 becomes "1.235".
        /// </summary>
        private TextBox NewTextBox(float value)
        {
            return new TextBox()
            {
                Text = RoundValue(value).ToString(CultureInfo.InvariantCulture),
                TextAlignment = TextAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                IsEnabled = true
            };
        }

        /// <summary>
        /// Content is the rounded double itself; with zero decimals it shows as a whole number, and
        /// for example -0.5 becomes -1.
        /// </summary>
        private Label NewLabel(double value)
        {
            return new Label
            {
                Content = RoundValue(value, 0),
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                IsEnabled = true
            };
        }

        /// <summary>
        /// Rounds midpoints away from zero instead of the default to-even rule; for example, 2.5
        /// with zero decimals gives 3 rather than 2.
        /// </summary>
        private double RoundValue(double value, int decimals = 3)
        {
            return Math.Round(value, decimals, MidpointRounding.AwayFromZero);
        }


        /// <summary>
        /// Reads only the checked row's boxes. Because the radios share one group, at most one of
        /// the four blocks below runs, and each value stays null unless that block sets it.
        /// </summary>
        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            double? flow = null;
            double? pressure = null;
            double? temp = null;
            // Invariant culture matches the text written by NewTextBox, so "." is always the
            // decimal separator whatever the user's locale.
            var invariant = CultureInfo.InvariantCulture;

            if (HeatingCoolingRadioButton.IsChecked.HasValue && HeatingCoolingRadioButton.IsChecked.Value)
            {
                // NumberStyles.Any allows thousands separators, so an invariant parse reads "1,5"
                // as 15 here, while the TextChanged handlers' NumberStyles.Float refuses it.
                if (double.TryParse(HeatingAndCoolingFlowTextBox.Text, NumberStyles.Any, invariant, out var testFlow))
                {
                    flow = testFlow;
                }
                if (double.TryParse(HeatingAndCoolingPressureTextBox.Text, NumberStyles.Any, invariant,
                    out var testPressure))
                {
                    pressure = testPressure;
                }
                // The temperature comes from the stored data, not from the label, so it is neither
                // rounded nor passed through the AutoCAD unit conversion.
                temp = PumpPipeworkData.SupplyTemp;
            }
            if (HotWaterCirculationRadioButton.IsChecked.HasValue && HotWaterCirculationRadioButton.IsChecked.Value)
            {
                if (double.TryParse(HotWaterCirculationFlowTextBox.Text, NumberStyles.Any, invariant,
                    out var testFlow))
                {
                    flow = testFlow;
                }
                if (double.TryParse(HotWaterCirculationPressureTextBox.Text, NumberStyles.Any, invariant,
                    out var testPressure))
                {
                    pressure = testPressure;
                }
                // Circulation uses its own stored supply temperature, matching the value shown in
                // the circulation row.
                temp = PumpPipeworkData.CirculationSupplyTemp;
            }
            if (DomesticWaterRadioButton.IsChecked.HasValue && DomesticWaterRadioButton.IsChecked.Value)
            {
                if (double.TryParse(DomesticWaterFlowTextBox.Text, NumberStyles.Any, invariant, out var testFlow))
                {
                    flow = testFlow;
                }
                if (double.TryParse(DomesticWaterPressureTextBox.Text, NumberStyles.Any, invariant,
                    out var testPressure))
                {
                    pressure = testPressure;
                }
                temp = PumpPipeworkData.SupplyTemp;
            }

            // The sprinkler branch leaves temp null, so the view model's Temperature is not
            // touched for sprinkler pumps.
            if (SprinklerRadioButton.IsChecked.HasValue && SprinklerRadioButton.IsChecked.Value)
            {
                if (double.TryParse(SprinklerFlowTextBox.Text, NumberStyles.Any, invariant, out var testFlow))
                {
                    flow = testFlow;
                }
                if (double.TryParse(SprinklerPressureTextBox.Text, NumberStyles.Any, invariant, out var testPressure))
                {
                    pressure = testPressure;
                }
            }

            // A box that failed to parse leaves its value null, and the matching view model
            // property keeps whatever it held before.
            if (flow.HasValue)
            {
                // Narrowed to float for the view model; the double parse keeps more precision than
                // float can hold.
                ViewModel.GivenFlow = (float)flow.Value;
            }

            if (pressure.HasValue)
            {
                ViewModel.GivenPressureDrop = (float)pressure.Value;
            }

            if (temp.HasValue)
            {
                ViewModel.Temperature = (float)temp.Value;
            }

            // In WPF, setting DialogResult works only on a window shown with ShowDialog, and it
            // closes that window itself; true signals that the values were accepted.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// The radio is enabled only when the circulation row was built, so its text box properties
        /// are non-null whenever this can be clicked.
        /// </summary>
        private void HotWaterCirculationRadioButtonClick(object sender, RoutedEventArgs e)
        {
            EnableHotWaterCirculationElements();
        }

        /// <summary>
        /// The circulation controls are assigned first; if they were null, the first line would
        /// throw and the exception would be swallowed, so none of the booster controls would be
        /// disabled.
        /// </summary>
        private void EnableHotWaterCirculationElements()
        {
            try
            {
                HotWaterCirculationFlowTextBox.IsEnabled = true;
                HotWaterCirculationPressureTextBox.IsEnabled = true;
                HotWaterCirculationTempLabel.IsEnabled = true;
                DomesticWaterFlowTextBox.IsEnabled = false;
                DomesticWaterPressureTextBox.IsEnabled = false;
                DomesticWaterTempLabel.IsEnabled = false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Clicking the booster radio makes its row editable and greys out the circulation row.
        /// </summary>
        private void DomesticWaterRadioButtonClick(object sender, RoutedEventArgs e)
        {
            EnableDomesticWaterElements();
        }

        /// <summary>
        /// The booster controls are set first on purpose. When there is no circulation row, its
        /// fields are null and the first circulation line throws. By then the booster row is
        /// already enabled, and the empty catch discards the exception.
        /// </summary>
        private void EnableDomesticWaterElements()
        {
            try
            {
                DomesticWaterFlowTextBox.IsEnabled = true;
                DomesticWaterPressureTextBox.IsEnabled = true;
                DomesticWaterTempLabel.IsEnabled = true;
                HotWaterCirculationFlowTextBox.IsEnabled = false;
                HotWaterCirculationPressureTextBox.IsEnabled = false;
                HotWaterCirculationTempLabel.IsEnabled = false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Uses float.TryParse with the invariant culture and no thousands separators, so a comma is
        /// refused rather than read as a group separator on OK. The result comes only from the box
        /// just edited.
        /// </summary>
        private void HeatingAndCoolingFlowTextBoxChanged(object sender, TextChangedEventArgs e)
        {
            SetOkButtonState(float.TryParse(HeatingAndCoolingFlowTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number));
        }

        private void HeatingAndCoolingPressureTextBoxChanged(object sender, TextChangedEventArgs e)
        {
            // All eight handlers follow this pattern, and the parsed number is discarded. For
            // example, typing "abc" in flow disables OK, but then typing "2.5" in pressure enables
            // it again; OK's parse of "abc" then fails and GivenFlow keeps its earlier value.
            SetOkButtonState(float.TryParse(HeatingAndCoolingPressureTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number));
        }

        private void DomesticWaterFlowTextBoxChanged(object sender, TextChangedEventArgs e)
        {
            SetOkButtonState(float.TryParse(DomesticWaterFlowTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number));
        }

        private void DomesticWaterPressureTextBoxChanged(object sender, TextChangedEventArgs e)
        {
            SetOkButtonState(float.TryParse(DomesticWaterPressureTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number));
        }

        private void HotWaterCirculationFlowTextBoxChanged(object sender, TextChangedEventArgs e)
        {
            SetOkButtonState(float.TryParse(HotWaterCirculationFlowTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number));
        }

        private void HotWaterCirculationPressureTextBoxChanged(object sender, TextChangedEventArgs e)
        {
            SetOkButtonState(float.TryParse(HotWaterCirculationPressureTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number));
        }

        private void SprinklerFlowTextBoxCHanged(object sender, TextChangedEventArgs e)
        {
            SetOkButtonState(float.TryParse(SprinklerFlowTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number));
        }

        private void SprinklerPressureTextBoxChanged(object sender, TextChangedEventArgs e)
        {
            SetOkButtonState(float.TryParse(SprinklerPressureTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number));
        }

        /// <summary>
        /// The only place in this code that changes the OK button's enabled state; its initial
        /// state comes from the window markup.
        /// </summary>
        private void SetOkButtonState(bool isEnabled)
        {
            OkButton.IsEnabled = isEnabled;
        }
    }
}
