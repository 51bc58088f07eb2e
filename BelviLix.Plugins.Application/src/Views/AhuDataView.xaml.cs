/*
 * Code-behind for an AHU data control that opens a clicked hyperlink in the system's default
 * handler.
 */
using System.Windows.Controls;

namespace BelviLix.Plugins.Application.Views
{
  /// <summary>
  /// Interaction logic for AhuDataView.xaml
  /// </summary>
  public partial class AhuDataView : UserControl
  {
    public AhuDataView()
    {
      this.InitializeComponent();
    }

    private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
    {
      try
      {
        // UseShellExecute passes the URL to the shell. If that fails, a message is shown instead
        // of throwing, and e.Handled is set only on success.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        e.Handled = true;
      }
      catch (System.Exception)
      {
        System.Windows.MessageBox.Show("Cannot open the link.");
      }
    }
  }
}
