using System.Windows;
using System.Windows.Controls;

namespace IxlaRel
{
    /// <summary>
    /// Interaction logic for OtherPartTab.xaml
    /// </summary>
    public partial class OtherPartTab : UserControl
    {

    }
}
