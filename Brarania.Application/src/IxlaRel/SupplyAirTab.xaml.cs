using Brarania.Application.ViewModels;
using System.Windows.Controls;

namespace IxlaRel
{
    /// <summary>
    /// Interaction logic for SupplyAirTab.xaml
    /// </summary>
    public partial class SupplyAirTab : UserControl
    {

    }
}
