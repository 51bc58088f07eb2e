/*
 * Warning window whose button closes it with DialogResult true, so a ShowDialog caller can tell an
 * acknowledgement apart from closing the window another way.
 */
using System.Windows;

namespace BelviLix.Plugins.Application.Views
{
  /// <summary>
  /// Interaction logic for WarningView.xaml
  /// </summary>
  public partial class WarningView : Window
  {
    public WarningView()
    {
      this.InitializeComponent();
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      this.DialogResult = true;
      this.Close();
    }
  }
}
