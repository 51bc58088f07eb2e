/*
 * Code-behind for the multi-product insert dialog, which shows the view model's product list in a
 * grid. The constructor builds the title, shrinks the window by the width of each hidden column
 * and sets up the bulk-action buttons from the view configuration. Insert closes with a true
 * result only when ValidateUserInputs accepts every product. The default-systems button opens
 * DefaultSystemSelectionView and copies its choices to the products only on OK. When the window
 * closes, the paths held in symbolImageTempPaths are deleted.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using BelviLix.Plugins.Application.Converters;
using BelviLix.Plugins.Application.ViewModels;
using BelviLix.Plugins.Extensions;
using static BelviLix.Plugins.Models.CustomerData;
using System.IO;

namespace BelviLix.Plugins.Application.Ventilation
{
    /// <summary>
    /// Interaction logic for InsertProductsView.xaml
    /// </summary>
    public partial class InsertProductsView
    {
        private readonly Dictionary<int, string> symbolGroups = new Dictionary<int, string>();
        /// <summary>
        /// Paths of temporary PNG files; DeleteTempPngFiles removes them when the window closes.
        /// </summary>
        private List<string> symbolImageTempPaths = new List<string>();

        /// <summary>
        /// DataContext is set before InitializeComponent so bindings resolve, and then the grid is
        /// given the product models directly.
        /// </summary>
        public InsertProductsView(InsertProductsViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
            ProductList.ItemsSource = viewModel.ProductModels;

            // The title reads as application name, version text and action, and uses the plural
            // resource only when more than one product is inserted.
            var viewTitleText = viewModel.Products.Count > 1 ? Properties.Resources.InsertProductsViewTitleText : Properties.Resources.InsertText;
            var appVersion = BelviLix.Plugins.Models.CustomerData.CustomerSpecificData.PluginAppVersion;
            var appVersionAsStr = appVersion == null ? string.Empty : appVersion.ToStringType(".", 1);

            Title = CustomerSpecificData.ApplicationName + " " + appVersionAsStr + " - " + viewTitleText;

            // Each hidden column subtracts its fixed width from the XAML width; for example,
            // hiding only the user code and operation columns gives 110 + 95 = 205 less width.
            double dialogWidthDiff = 0;
            if (!viewModel.ViewConfig.ShowUpdateProductColumns) dialogWidthDiff += 210;
            if (!viewModel.VisibilitySpaceColumn) dialogWidthDiff += 125;
            if (!viewModel.VisibilityHeatingSupplySystemColumn) dialogWidthDiff += 110;
            if (!viewModel.VisibilityCoolingSupplySystemColumn) dialogWidthDiff += 110;
            if (!viewModel.VisibilityHeatingPowerColumn) dialogWidthDiff += 110;
            if (!viewModel.VisibilityCoolingPowerColumn) dialogWidthDiff += 110;
            if (!viewModel.VisibilityHeatingReturnSystemColumn) dialogWidthDiff += 110;
            if (!viewModel.VisibilityCoolingReturnSystemColumn) dialogWidthDiff += 110;
            if (!viewModel.ViewConfig.ShowUserCodeColumn) dialogWidthDiff += 110;
            if (!viewModel.ViewConfig.ShowOperationColumn) dialogWidthDiff += 95;
            if (!viewModel.ViewConfig.ShowSymbolSelection) dialogWidthDiff += 115;
            if (!viewModel.ViewConfig.ShowAirflowArrowSelection) dialogWidthDiff += 115;

            // A 450-wide variant column adds 170 back, so with every column shown the window grows
            // by 170.
            if (viewModel.VariantColumnWidth == 450)
            {
                dialogWidthDiff -= 170; // When variant column width is 450, it has more place in headers name column
            }

            Width -= dialogWidthDiff;

            this.Icon = BitmapToImageSource.Convert(BelviLix.Plugins.Application.Properties.Resources.belvilixLogo);

            // Each bulk button is enabled only when at least one product has
            // ArrowSymbolButtonEnabled. When the configuration turns a selection off, its button
            // is hidden rather than collapsed, so it still keeps its layout space.
            if (viewModel.ViewConfig.ShowSymbolSelection)
            {
                SymbolForAllButton.IsEnabled = viewModel.ProductModels.Exists(prod => prod.ArrowSymbolButtonEnabled);
            }
            else
            {
                SymbolForAllButton.Visibility = Visibility.Hidden;
                DefaultSystemsAllButton.Visibility = Visibility.Hidden;
            }

            if (viewModel.ViewConfig.ShowAirflowArrowSelection)
            {
                SymbolArrowAllButton.IsEnabled = viewModel.ProductModels.Exists(prod => prod.ArrowSymbolButtonEnabled);
            }
            else
            {
                SymbolArrowAllButton.Visibility = Visibility.Hidden;
            }

            // The final visibility of the default-systems button comes from
            // ShowDefaultSystemButton alone, because this assignment runs after the branches
            // above.
            DefaultSystemsAllButton.Visibility = viewModel.ViewConfig.ShowDefaultSystemButton ? Visibility.Visible : Visibility.Hidden;
        }

        private void Insert_Click(object sender, RoutedEventArgs e)
        {
            // A failed check leaves the dialog open, and the user has already seen the message
            // from ValidateUserInputs.
            if (!ValidateUserInputs()) { return; };

            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Closing without setting DialogResult makes ShowDialog return false to the caller.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Paths that no longer exist are skipped. The first exception ends the loop and is shown
        /// to the user, so any later paths in the list stay on disk.
        /// </summary>
        private void DeleteTempPngFiles()
        {
            try
            {
                foreach (string filePath in symbolImageTempPaths)
                {
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Products are checked in list order, and the check stops at the first failure with one
        /// message for it. On AutoCAD each product needs a user code, a ventilation system when its
        /// systems combo is enabled, and cooling or heating systems matching its device type. On
        /// other platforms only the supply/return temperature order is checked, for cooling and
        /// heating devices.
        /// </summary>
        private bool ValidateUserInputs()
        {
            var viewModel = (InsertProductsViewModel)DataContext;

            foreach (ProductModel product in viewModel.ProductModels)
            {
                if (viewModel.IsAutoCad)
                {
                    if (string.IsNullOrEmpty(product.UserCode))
                    {
                        MessageBox.Show(
                            $"User code must be set for all products.",
                            CustomerSpecificData.ApplicationName);
                        return false;
                    }
                    if (product.SelectedSystem is null && product.SystemsComboEnabled)
                    {
                        MessageBox.Show(
                            $"Ventilation system must be selected for all products.",
                            CustomerSpecificData.ApplicationName);
                        return false;
                    }
                    if (product.IsCoolingDevice && product.SelectedCoolingSystem is null)
                    {
                        MessageBox.Show(
                            $"Cooling system must be selected for climate beams with cooling function.",
                            CustomerSpecificData.ApplicationName);
                        return false;
                    }
                    if (product.IsHeatingDevice && product.SelectedHeatingSystem is null)
                    {
                        MessageBox.Show($"Heating system must be selected for climate beams with heating function..",
                            CustomerSpecificData.ApplicationName);
                        return false;
                    }
                }
                else
                {
                    // Cooling supply 16 with return 14 fails because 16 >= 14, and heating supply
                    // 40 with return 45 fails because 40 <= 45. A missing supply or return makes
                    // the lifted comparison false, so the product passes.
                    if (product.IsCoolingDevice && product.SelectedCoolingSystem?.Temp1 >= product.SelectedCoolingRetSystem?.Temp1)
                    {
                        MessageBox.Show(
                            $"Cooling supply system temperature must be smaller than return system temperature.",
                            CustomerSpecificData.ApplicationName);
                        return false;
                    }
                    if (product.IsHeatingDevice && product.SelectedHeatingSystem?.Temp1 <= product.SelectedHeatingRetSystem?.Temp1)
                    {
                        MessageBox.Show(
                            $"Heating supply system temperature must be higher than return system temperature.",
                            CustomerSpecificData.ApplicationName);
                        return false;
                    }
                }

            }

            return true;
        }

        private void SymbolForAllButtonClick(object sender, RoutedEventArgs e)
        {
            SelectSymbolForAll(false);
        }

        private void SelectSymbolForAll(bool arrowSymbol)
        {
        }

        private void SymbolButtonClick(object sender, RoutedEventArgs e)
        {
            OpenSymbolSelectionView(sender, false);
        }

        private void ArrowSymbolButtonClick(object sender, RoutedEventArgs e)
        {
            OpenSymbolSelectionView(sender, true);
        }

        /// <summary>
        /// The sub-dialog gets its own view model built from this one. ShowDialog returns a
        /// nullable bool, and only an explicit true, set by that dialog's OK after validation,
        /// copies the chosen defaults to the products.
        /// </summary>
        private void DefaultSystemsAllButtonClick(object sender, RoutedEventArgs e)
        {
            var viewModel = (InsertProductsViewModel)DataContext;
            var defaultSystemSelectionViewModel = new DefaultSystemSelectionViewModel(viewModel);
            var defaultSystemSelectionView = new DefaultSystemSelectionView(defaultSystemSelectionViewModel);

            var result = defaultSystemSelectionView.ShowDialog();
            if (result == true)
            {
                viewModel.SetSelectedDefaultValuesToProducts(defaultSystemSelectionViewModel);
            }
        }

        private void OpenSymbolSelectionView(object sender, bool arrowSelection)
        {
        }

        /// <summary>
        /// The file is copied into memory so the file stream closes at the end of the using block
        /// while the bitmap reads from the copy. Position is reset to 0 because CopyTo leaves it at
        /// the end, where the bitmap would otherwise start reading. Errors are shown in a message
        /// box, and the image keeps its previous source.
        /// </summary>
        private void SetImageSource(string pngFilePath, Image symbolImage)
        {
            try
            {
                var memoryStream = new MemoryStream();
                using (var fileStream = new FileStream(pngFilePath, FileMode.Open, FileAccess.Read))
                {
                    fileStream.CopyTo(memoryStream);
                    memoryStream.Position = 0;
                    BitmapImage logo = new BitmapImage();

                    logo.BeginInit();
                    logo.StreamSource = memoryStream;
                    logo.EndInit();

                    symbolImage.Source = logo;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, CustomerSpecificData.ApplicationName);
            }
        }

        /// <summary>
        /// Walks the visual tree depth-first and lazily, yielding each match before searching its
        /// descendants, so a matching element's own matching children come right after it.
        /// </summary>
        private IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                if (child != null && child is T)
                {
                    yield return (T)child;
                }

                foreach (T childOfChild in FindVisualChildren<T>(child))
                {
                    yield return childOfChild;
                }
            }
        }
        private void SymbolArrowAllButtonClick(object sender, RoutedEventArgs e)
        {
            SelectSymbolForAll(true);
        }

        /// <summary>
        /// Runs on every close, whether the dialog ended by Insert or Cancel, so the temporary PNG
        /// paths are removed either way.
        /// </summary>
        private void WindowClosed(object sender, EventArgs e)
        {
            DeleteTempPngFiles();
        }
    }
}
