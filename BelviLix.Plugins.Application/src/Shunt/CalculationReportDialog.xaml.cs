/*
 * Shows a window listing CalculationReportItem rows, with the customer logo and the application
 * name in the title. The rows first come from the list passed in. The update button calls the
 * supplied DrawingUpdater delegate, shows the rows it returns and then disables itself, so the
 * update can run only once per dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using BrivoLin.Converters;
using static BelviLix.Plugins.Models.CustomerData;

namespace BelviLix.Plugins.Application.Shunt
{
    /// <summary>
    /// Interaction logic for CalculationReportDialog.xaml
    /// </summary>
    public partial class CalculationReportDialog : Window
    {
        private readonly ShuntApplication.DrawingUpdater drawingUpdater;

        public CalculationReportDialog(System.Drawing.Image customerLogo, List<CalculationReportItem> calcReportList, ShuntApplication.DrawingUpdater drawingUpdater)
        {
            InitializeComponent();

            Title = CustomerSpecificData.ApplicationNameAndVersion + " - Calculation report";

            listView.ItemsSource = calcReportList;

            // Imgage converter
            this.drawingUpdater = drawingUpdater;

            ImageToImageSource imgToImgSrc = new ImageToImageSource();
            // The logo arrives as a System.Drawing.Image, so the ImageToImageSource converter
            // turns it into a WPF ImageSource; target type, parameter and culture are passed as
            // null.
            CustomerLogo.Source = imgToImgSrc.Convert(customerLogo, null, null, null) as System.Windows.Media.ImageSource;
        }

        private void UpdateDrawingBtnClick(object sender, RoutedEventArgs e)
        {
            // The delegate's result replaces the rows, and Refresh redraws them; the second
            // button's caption then changes to OK.
            listView.ItemsSource = drawingUpdater();
            listView.Items.Refresh();
            UpdateDrawingBtn.IsEnabled = false;
            OKCancelBtn.Content = "OK";
        }


        private void OKCancelBtnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }

    public class CalculationReportItem
    {
        public string ProductCode { get; set; }
        public string UserCode { get; set; }
        public string CalcStatus { get; set; }
        public string OperType { get; set; }
        public string UpdateStatus { get; set; }

    }
}
