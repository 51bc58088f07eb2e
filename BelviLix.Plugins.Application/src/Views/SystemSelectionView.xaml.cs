using System.Windows.Controls;

namespace BelviLix.Plugins.Application.Views
{
  /// <summary>
  /// Interaction logic for SystemSelectionView.xaml
  /// </summary>
  public partial class SystemSelectionView : UserControl
  {
    public SystemSelectionView()
    {
      this.InitializeComponent();
    }
  }
}
