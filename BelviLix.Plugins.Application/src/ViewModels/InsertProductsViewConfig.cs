/*
 * Holds the switches that decide which columns, selectors and buttons the product insert view
 * shows. Symbol, airflow-arrow and data-set options start hidden, space, system and airflow
 * columns start shown, and the other flags start false.
 */
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Models.Ventilation;
using System.Windows;
using System.Windows.Media.Media3D;

namespace BelviLix.Plugins.Application.ViewModels
{
    public class InsertProductsViewConfig
    {
        public bool ShowProductsToDelete { get; set; }
        public bool ShowOperationColumn { get; set; }
        public bool ShowUserCodeColumn { get; set; }
        public bool ShowUpdateProductColumns { get; set; }
        public bool ShowSymbolSelection { get; set; } = false;
        public bool ShowAirflowArrowSelection { get; set; } = false;
        public bool ShowDefaultSystemButton { get; set; }
        public bool ShowSpaceColumn { get; set; } = true;
        public bool ShowSystemSelectionColumn { get; set; } = true;
        public bool ShowAirflowColumn { get; set; } = true;
        public bool ShowMcDataSetColumn { get; set; } = false;
    }
}
