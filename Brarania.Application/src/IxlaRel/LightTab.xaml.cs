using Brarania.Application.ViewModels;
using System.Windows.Controls;

namespace IxlaRel
{
    /// <summary>
    /// Interaction logic for LightTab.xaml
    /// </summary>
    public partial class ElectricProductsTab : UserControl
    {
    }
}
