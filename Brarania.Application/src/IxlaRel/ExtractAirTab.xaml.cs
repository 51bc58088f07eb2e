using Brarania.Application.ViewModels;
using System.Windows.Controls;

namespace IxlaRel
{
    /// <summary>
    /// Interaction logic for ExtractAirTab.xaml
    /// </summary>
    public partial class ExtractAirTab : UserControl
    {

    }
}
