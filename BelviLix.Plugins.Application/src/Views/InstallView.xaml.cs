/*
 * Install control with a PreviewContent dependency property for the host to fill. Its install
 * button asks the InstallViewModel to validate the system selections, then closes the hosting
 * window with a positive dialog result.
 */
using BelviLix.Plugins.Application.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BelviLix.Plugins.Application.Views
{
  /// <summary>
  /// Interaction logic for InstallView.xaml
  /// </summary>
  public partial class InstallView : UserControl
  {
    /// <summary>
    /// PreviewContent defaults to null.
    /// </summary>
    public static readonly DependencyProperty PreviewContentProperty =
            DependencyProperty.Register("PreviewContent", typeof(object), typeof(InstallView), new PropertyMetadata(null));

    public InstallView()
    {
      InitializeComponent();
    }

    public object PreviewContent
    {
      get { return GetValue(PreviewContentProperty); }
      set { SetValue(PreviewContentProperty, value); }
    }

    /// <summary>
    /// Validation runs only when the DataContext is an InstallViewModel; with any other
    /// DataContext, the window closes without checks.
    /// </summary>
    private void InstallB_Click(object sender, RoutedEventArgs e)
    {
      if (DataContext is InstallViewModel installViewModel)
      {
        //If the plug-in has no pre defined connections selected we show a warning
        if (!installViewModel.ValidateConnectionSystems())
        {
          MessageBox.Show("Please make sure that all system selections have been made for selected parts.", installViewModel.CustomerData.GetApplicationNameVersion());
          return;
        }
      }

      Window installWindow = null;
      // The hosting window is found through the keyboard-focused element, so nothing closes if
      // focus is not on a Control.
      Control ctrl = Keyboard.FocusedElement as Control;
      if (ctrl != null)
      {
        installWindow = Window.GetWindow(ctrl);
      }
      if (installWindow != null)
      {
        // The ShowDialog caller receives true, which marks the install as confirmed.
        installWindow.DialogResult = true;
        installWindow.Close();
      }
    }
  }
}
