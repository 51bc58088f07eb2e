/*
 * Shows shunt technical data as a list next to the customer logo, and can copy the list to the
 * clipboard as tab-separated text. When every item's Count is an empty string, the first list
 * column is hidden and the copy leaves out the Count column, so the view and the clipboard match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Drawing = System.Drawing;
using BelviLix.Plugins.Models.Shunt;
using System.Windows.Controls;

namespace BelviLix.Plugins.Application.Shunt
{
    /// <summary>
    /// Interaction logic for ViewDataDialog.xaml
    /// </summary>    
    public partial class ViewDataDialog : Window
    {
        public ViewDataDialog(
            string applicationName,
            Drawing.Image customerLogo,
            List<ProductInfoItem> productInfoList)
        {
            InitializeComponent();

            Title = applicationName + " - Shunt technical data";

            ProductInfoList = productInfoList;
            listView.ItemsSource = ProductInfoList;

            // All returns true for an empty list as well, so an empty list also hides the column.
            if (ProductInfoList.All(i => i.Count == string.Empty))
            {
                var gridView = listView.View as GridView;
                if (gridView != null)
                {
                    // A width of 0 hides the first column without removing it from the GridView.
                    gridView.Columns[0].Width = 0;
                }
            }

            // Create the image.
            BrivoLin.Converters.ImageToImageSource converter = new BrivoLin.Converters.ImageToImageSource();
            // Set the image source.
            this.CustomerLogo.Source = converter.Convert(customerLogo, null, null, null) as System.Windows.Media.ImageSource;
        }

        public List<ProductInfoItem> ProductInfoList { get; private set; }

        private void CloseBtnClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CopyToClipboardBtnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var sb = new StringBuilder();
                string format;
                // For example, one item with an empty Count, Item "Flow" and Value "2" gives a
                // header line "Item, tab, Value" and then "Flow, tab, 2". A single non-empty Count
                // switches every row to three columns.
                if (ProductInfoList.All(i => i.Count == string.Empty))
                {
                    format = "{0}\t{1}\r\n";
                    sb.AppendFormat(format, "Item", "Value");
                    foreach (var p in ProductInfoList)
                    {
                        sb.AppendFormat(format, p.Item, p.Value);
                    }
                }
                else
                {
                    format = "{0}\t{1}\t{2}\r\n";
                    sb.AppendFormat(format, "Count", "Item", "Value");
                    foreach (var p in ProductInfoList)
                    {
                        sb.AppendFormat(format, p.Count, p.Item, p.Value);
                    }
                }
                // Any exception from building or setting the text is caught and shown in an error
                // box instead of the success message.
                System.Windows.Clipboard.SetText(sb.ToString());
                MessageBox.Show("Data copied to clipboard.", "Copy to clipboard", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Copy to clipboard", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
