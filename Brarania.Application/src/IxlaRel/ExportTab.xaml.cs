using System.Windows;
using System.Windows.Controls;

namespace IxlaRel
{
    /// <summary>
    /// Interaction logic for FileTab.xaml
    /// </summary>
    public partial class ExportTab : UserControl
    {

    }
}
