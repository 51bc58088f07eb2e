/*
 * Hosts a Windows Forms WebBrowser and posts form-encoded data to the address of one of two view
 * model types. A timer periodically asks WPF to requery command states. The first completed
 * navigation sets ResetPassword if it landed on a login page, and closing the window logs out
 * before dropping the timer and browser.
 */
using BelviLix.Plugins.Application.ViewModels;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace BelviLix.Plugins.Application.Views
{
  /// <summary>
  /// Interaction logic for WebApplicationView.xaml
  /// </summary>
  public partial class WebApplicationView : Window
  {
    private System.Windows.Forms.Timer timer;
    private System.Windows.Forms.WebBrowser webBrowser;
    private bool navigatedToOpenPage = false;

    public WebApplicationView(object webApplicationViewModel)
    {
      this.DataContext = webApplicationViewModel;
      this.InitializeComponent();

      //Workaround for https://docs.microsoft.com/en-us/dotnet/framework/wpf/migration/webbrowser 
      //which causes problems with CommandManager.InvalidateRequerySuggested()
      timer = new System.Windows.Forms.Timer();
      // Every 2000 ms, TimerEvent makes WPF re-evaluate CanExecute on all commands.
      timer.Interval = 2000;
      timer.Tick += new EventHandler(TimerEvent);
      timer.Enabled = true;

      try
      {
        webBrowser = new System.Windows.Forms.WebBrowser();
        // Stops script errors in loaded pages from opening error dialogs.
        webBrowser.ScriptErrorsSuppressed = true;
        FormHost.Child = webBrowser;
        webBrowser.Navigated += WebBrowser_Navigated;

        if (webApplicationViewModel is WebApplicationViewModel)
        {
          WebApplicationViewModel webApplicationVm = (webApplicationViewModel as WebApplicationViewModel);
          // Posts GetPostData(false) as the body with a form-urlencoded header. If the DataContext
          // is neither view model type, no page is loaded.
          webBrowser.Navigate(new Uri(webApplicationVm.Address), string.Empty, webApplicationVm.GetPostData(false), "Content-Type: application/x-www-form-urlencoded");
        }
        else if (webApplicationViewModel is DeviceWebApplicationViewModel)
        {
          DeviceWebApplicationViewModel deviceWebApplicationVm = (webApplicationViewModel as DeviceWebApplicationViewModel);
          webBrowser.Navigate(new Uri(deviceWebApplicationVm.Address), string.Empty, deviceWebApplicationVm.GetPostData(), "Content-Type: application/x-www-form-urlencoded");
        }
      }
      catch (Exception ex)
      {
        // Only the message is carried over into the ApplicationException; the original exception
        // is not attached.
        throw new ApplicationException(ex.Message);
      }
    }

    public bool ResetPassword
    {
      get;
      set;
    }

    protected void WebBrowser_Navigated(object sender, System.Windows.Forms.WebBrowserNavigatedEventArgs e)
    {
      // Only the first Navigated event is inspected; later navigations leave ResetPassword
      // unchanged.
      if (!navigatedToOpenPage)
      {
        navigatedToOpenPage = true;
        string localPath = e.Url.AbsolutePath;
        if (localPath.Contains("Login.aspx"))
          this.ResetPassword = true;
      }
    }

    protected void Continue_Click(object sender, RoutedEventArgs e)
    {
      // Only Continue sets DialogResult to true; Cancel closes without setting it.
      this.DialogResult = true;
      this.Close();
    }

    protected void CancelB_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }

    protected void Window_Closing(object sender, CancelEventArgs e)
    {
      // LogOut runs before the browser reference is cleared, because it navigates that browser.
      LogOut();

      //clean the unmanaged resources.
      if (timer != null)
      {
        this.timer.Enabled = false;
        this.timer = null;
      }
      if (this.webBrowser != null)
      {
        webBrowser = null;
      }
    }

    private static void TimerEvent(object source, EventArgs e)
    {
      CommandManager.InvalidateRequerySuggested();
    }

    private void LogOut()
    {
      //if we know the log out address then log out
      WebApplicationViewModel webApplicationVm = this.DataContext as WebApplicationViewModel;
      // Logs out only for a WebApplicationViewModel with a non-empty LogOutAddress, sending the
      // same POST data as the first page load.
      if (webApplicationVm != null && !string.IsNullOrEmpty(webApplicationVm.LogOutAddress))
      {
        webBrowser.Navigate(new Uri(webApplicationVm.LogOutAddress), string.Empty, webApplicationVm.GetPostData(false), "Content-Type: application/x-www-form-urlencoded");
      }
    }
  }
}
