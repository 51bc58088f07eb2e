/*
 * A window that hosts a WinForms WebBrowser, posts the view model's form data to its address, and
 * waits for the user to enter a user code before Continue closes it with true. A timer fires every
 * two seconds and calls CommandManager.InvalidateRequerySuggested, so command enabled states
 * refresh while the page is in use. Only the first completed navigation is inspected; a path
 * containing Login.aspx sets ResetPassword. Closing the window by any route posts to the logout
 * address when one is set, and then drops the timer and browser.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BelviLix.Plugins.Application.ViewModels;

namespace BelviLix.Plugins.Application.Views
{
    /// <summary>
    /// Interaction logic for WebApplicationWithUserCodeView.xaml
    /// </summary>
    public partial class WebApplicationWithUserCodeView : Window
    {
        private System.Windows.Forms.Timer timer;
        private System.Windows.Forms.WebBrowser webBrowser;
        /// <summary>
        /// Makes WebBrowser_Navigated act only on the first page reached; later navigations,
        /// including logout, are ignored.
        /// </summary>
        private bool navigatedToOpenPage = false;

        public bool ResetPassword { get; set; }

        public WebApplicationWithUserCodeView(object webApplicationWithUserCodeViewModel)
        {
            // The parameter is typed object but is cast to DeviceWebApplicationViewModel for
            // navigation. Any failure here is rethrown as ApplicationException carrying only the
            // message.
            DataContext = webApplicationWithUserCodeViewModel;
            InitializeComponent();
            timer = new System.Windows.Forms.Timer();
            timer.Interval = 2000;
            timer.Tick += new EventHandler(TimerEvent);
            timer.Enabled = true;
            try
            {
                webBrowser = new System.Windows.Forms.WebBrowser();
                // Suppresses script error dialogs from the hosted page.
                webBrowser.ScriptErrorsSuppressed = true;
                FormHost.Child = webBrowser;
                webBrowser.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(WebBrowser_Navigated);
                var vm = webApplicationWithUserCodeViewModel as DeviceWebApplicationViewModel;
                // Posts GetPostData() as a URL-encoded form body, with an empty target frame so
                // the page loads in this browser.
                webBrowser.Navigate(new Uri(vm.Address), string.Empty, vm.GetPostData(), @"Content-Type: application/x-www-form-urlencoded");
            }
            catch (Exception ex)
            {
                throw new ApplicationException(ex.Message);
            }
        }

        protected void WebBrowser_Navigated(object sender, System.Windows.Forms.WebBrowserNavigatedEventArgs e)
        {
            if (!navigatedToOpenPage)
            {
                navigatedToOpenPage = true;
                var curruntUri = e.Url.AbsolutePath;
                // For example, a path of /app/Login.aspx on the first navigation sets
                // ResetPassword.
                if (curruntUri.Contains("Login.aspx"))
                {
                    ResetPassword = true;
                }
            }
        }

        protected void Continue_Click(object sender, RoutedEventArgs e)
        {
            DeviceWebApplicationViewModel vm = DataContext as DeviceWebApplicationViewModel;
            // Continue succeeds only when the view model has a non-empty UserCode; otherwise the
            // user is prompted and the window stays open.
            if (vm != null && !string.IsNullOrEmpty(vm.UserCode))
            {
                DialogResult = true;
                Close();
            }
            else
            {
                MessageBox.Show("Please give first user code.");
            }
        }

        protected void CancelB_Click(object sender, RoutedEventArgs e)
        {
            // Closes without DialogResult, so ShowDialog returns false. Window_Closing still logs
            // out.
            Close();
        }

        protected void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs before webBrowser is cleared, because LogOut navigates with it.
            LogOut();
            if (timer != null)
            {
                // Disabling stops further ticks before the reference is dropped.
                timer.Enabled = false;
                timer = null;
            }
            if (webBrowser != null)
            {
                webBrowser = null;
            }
        }

        static void TimerEvent(System.Object source, EventArgs e)
        {
            // Static because it touches no instance state; it only asks WPF to requery every
            // command's CanExecute.
            CommandManager.InvalidateRequerySuggested();
        }

        private void LogOut()
        {
            DeviceWebApplicationViewModel vm = DataContext as DeviceWebApplicationViewModel;
            if (vm != null && !string.IsNullOrEmpty(vm.LogOutAddress))
            {
                webBrowser.Navigate(new Uri(vm.LogOutAddress), string.Empty, vm.GetPostData(), @"Content-Type: application/x-www-form-urlencoded");
            }
        }
    }
}
