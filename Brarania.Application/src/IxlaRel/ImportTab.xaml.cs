/*
 * Builds several WPF tab controls. Each constructor calls InitializeComponent to build its
 * XAML-defined tree, then sets DataContext to a view model. ImportTab and ExportTab create their
 * own view model, while the other tabs receive theirs from the caller. HoodsTab also selects the
 * text in its measurement fields when they get focus, and asks its HoodViewModel to redraw when a
 * check box is checked.
 */
using Brarania.Application.ViewModels;
using System.Windows.Controls;
using System.Windows.Interop;
using Autodesk.AutoCAD.DatabaseServices;

namespace IxlaRel
{
    /// <summary>
    /// Interaction logic for ImportTab.xaml
    /// </summary>
    public partial class ImportTab : UserControl
    {

        public ImportTab()

        {


            InitializeComponent();
            // Each ImportTab gets a fresh ImportViewModel, held only through DataContext.
            var mm = new ImportViewModel();
            DataContext = mm;

        }
    }


    public partial class OtherPartTab : UserControl
    {

        /// <summary>
        /// The caller supplies the view model, so the caller controls whether it is shared with
        /// other code.
        /// </summary>
        public OtherPartTab(OtherPartViewModel otherPartVM)

        {


            InitializeComponent();

            DataContext = otherPartVM;

        }
    }
    public partial class ExportTab : UserControl
    {

        public ExportTab()

        {


            InitializeComponent();

            DataContext = new FileTabViewModel();
        }
    }
    public partial class ElectricProductsTab : UserControl
    {
        public ElectricProductsTab(ElectricProductViewModel ElectricProductVM)

        {


            InitializeComponent();

            DataContext = ElectricProductVM;
        }
    }

    public partial class ExtractAirTab : UserControl
    {
        /// <summary>
        /// ExtractAirTab and SupplyAirTab both bind to a DeviceViewModel, and one instance may be
        /// passed to both.
        /// </summary>
        public ExtractAirTab(DeviceViewModel DeviceVM)

        {


            InitializeComponent();

            DataContext = DeviceVM;
        }

    }
    public partial class SupplyAirTab : UserControl
    {
        public SupplyAirTab(DeviceViewModel DeviceVM)

        {


            InitializeComponent();

            DataContext = DeviceVM;
        }

    }

    public partial class HoodsTab : UserControl
    {
        public HoodsTab(HoodViewModel hoodVM)

        {


            InitializeComponent();

            DataContext = hoodVM;
        }

        /// <summary>
        /// Selecting all text on focus lets typed input replace the current value instead of being
        /// inserted into it.
        /// </summary>
        private void HoodLengthValue_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            HoodLengthValue.SelectAll();
        }

        private void HoodWidthValue_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            HoodWidthValue.SelectAll();
        }
        private void HoodLengthExtraValue_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            HoodLengthExtraValue.SelectAll();
        }

        private void HoodWidthExtraValue_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            HoodWidthExtraValue.SelectAll();
        }
        private void HoodWidthExtraRightValue_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            HoodWidthRightValue.SelectAll();
        }

        private void HoodWidthExtraLeftValue_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            HoodWidthLeftValue.SelectAll();
        }
        private void HoodHeightValue_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            HoodHeightValue.SelectAll();
        }

        /// <summary>
        /// The as-cast yields null when DataContext is not a HoodViewModel, and in that case
        /// nothing is redrawn.
        /// </summary>
        private void Check_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            HoodViewModel hoodVM = this.DataContext as HoodViewModel;
            if (hoodVM != null)
            {
                hoodVM.DrawPicture();
            }


        }
    }
}
