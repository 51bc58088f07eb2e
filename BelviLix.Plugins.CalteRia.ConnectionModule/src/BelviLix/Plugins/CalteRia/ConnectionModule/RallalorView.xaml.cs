/*
 * Shows the web selection page in an embedded browser window and hands back the XML that the page
 * sends. The constructor sets up the browser runtime and engine, loads the given URL and
 * subscribes to the browser events. The page then calls into the window through JavaScript
 * extension calls. An InsertProduct call stores the output and closes the dialog with a true
 * result, which tells callers to read RallalorOutput. GetPdf downloads and opens a document, and
 * any failure closes the window.
 */
using System;
 using System.Diagnostics;
 using System.IO;
 using System.Net;
 using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using EO.Base;
using EO.WebBrowser;
using BelviLix.Plugins.Application.ConnectionModule;
using BelviLix.Plugins.Application.EssentialObjects;
using BelviLix.Plugins.Application.EssentialObjects.License;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Extensions;
using BelviLix.Plugins.Models;
using static BelviLix.Plugins.Models.CustomerData;
using Runtime = EO.Base.Runtime;

namespace BelviLix.Plugins.CalteRia.ConnectionModule
{
    /// <summary>
    /// Interaction logic for RallalorView.xaml
    /// </summary>
    public partial class RallalorView : Window
    {
        
        /// <summary>
        /// RallalorView
        /// </summary>
        /// <param name="applicationUrl"></param>
        public RallalorView(string applicationUrl)
        {
            InitializeComponent();
            Runtime.InitWorkerProcessExecutable(ExtensionView.GetEoWpName());
            // The license comes as Base64 text and is decoded to a UTF-8 string before it is added
            // to the browser runtime.
            string decodedLicense = Encoding.UTF8.GetString(Convert.FromBase64String(EoLicense.GetLicense(2024)));
            EO.WebBrowser.Runtime.AddLicense(decodedLicense);

            EOControl.WebView.Engine = ExtensionView.GetEngine();

            EOControl.WebView.Engine.Options.CachePath = ExtensionView.GetEoCachePath();

            Title = CustomerSpecificData.ApplicationNameAndVersion;
            EOControl.WebView.Url = applicationUrl;
            EOControl.WebView.JSExtInvoke += WebView_JSExtInvokeHandler;
            EOControl.WebView.LoadFailed += WebView_LoadFailedEventHandler;
            EOControl.WebView.NewWindow += WebView_NewWindowEventHandler;
        }

        /// <summary>
        /// Set only by an InsertProduct call; it stays null until then, and is also null if the
        /// page passes a first argument that is not a string.
        /// </summary>
        public string RallalorOutput { get; set; }

        private void WebView_NewWindowEventHandler(object sender, NewWindowEventArgs e)
        {
            /* Open selected web resource into default web browser */
            Uri targetUri;
            // Only absolute http or https targets are opened, in the system's default browser;
            // other schemes and relative URLs are ignored.
            if (Uri.TryCreate(e.TargetUrl, UriKind.Absolute, out targetUri) &&
                (targetUri.Scheme == Uri.UriSchemeHttp || targetUri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(targetUri.AbsoluteUri);
            }
        }

        private void WebView_JSExtInvokeHandler(object sender, JSExtInvokeArgs e)
        {
            try
            {
                if (e.FunctionName == "InsertProduct")
                {
                    // The first argument is taken as the XML string, and setting DialogResult to
                    // true is what makes the caller's ShowDialog return true.
                    RallalorOutput = ((object[])e.Arguments)[0] as string;
                    DialogResult = true;
                    Close();
                }
                if (e.FunctionName == "GetPdf")
                {
                    string url = ((object[]) e.Arguments)[0] as string;
                    // GetTempFileName creates an empty file and ChangeExtension only renames the
                    // path string, so the download goes to a path ending in .pdf, which
                    // Process.Start then opens with its associated program.
                    string name = System.IO.Path.GetTempFileName();
                    name = System.IO.Path.ChangeExtension(name,"pdf");

                    try
                    {
                        using (WebClient client = new WebClient())
                        {
                            client.DownloadFile(url, name);
                        }

                        Process.Start(name);
                    }
                    catch (Exception exception)
                    {
                        // The error is written to the console and rethrown, so the outer catch
                        // closes the window.
                        Console.WriteLine(exception);
                        throw;
                    }
                }
                else
                {
                    // Any function name other than GetPdf reaches this throw, and the outer catch
                    // closes the window.
                    throw new Exception();
                }
            }
            catch (Exception)
            {
                // Closing here without DialogResult set to true gives the caller no true result,
                // so no selection is read.
                Close();
            }
        }

        private void WebView_LoadFailedEventHandler(object sender, LoadFailedEventArgs e)
        {
            // Lets the browser control show its default failure message.
            e.UseDefaultMessage();
        }
    }
}
