/*
 * Wraps an Essential Objects WebControl. It initializes the browser runtime once per process,
 * builds and loads POST requests, downloads pages or files, and routes browser events to the
 * plugin. When the page calls a registered JavaScript extension function, one handler receives the
 * call. That handler either keeps the page's object and later calls the plugin's insert function
 * on it, or hands the page's result to the plugin's callback. Download events pick a rule from the
 * file handler settings by MIME type and share the openFile flag. The Clear cache menu command
 * only sets a flag that ClearBrowserEngineCache acts on later.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Timers;

using EO.Wpf;

using EO.Base;
using EO.WebBrowser;
using EO.WebBrowser.DOM;
using EO.WebEngine;

using BelviLix.Plugins.Application.Cursor;
using BelviLix.Plugins.Application.Browser;
using static BelviLix.Plugins.Models.CustomerData;
using MenuItem = EO.WebBrowser.MenuItem;
using Timer = System.Timers.Timer;

namespace BelviLix.Plugins.Application.ConnectionModule
{
	/// <summary>
	/// Shared values for GeneratePostRequest, which compares the content type and encoding strings
	/// exactly and case-sensitively.
	/// </summary>
	public class Constants
	{
		// The following content types are used when webinsert communication is performed using standard http post request.
		public const string ContentTypeAppFormUrlEncoded = "application/x-www-form-urlencoded";
		public const string ContentTypeCharsetUtf8 = "charset=utf-8";
		public const string ContentEncodingUtf8 = "UTF-8";

		// Numbers 1 and 2 are for reference in situations when the authoring plugin uses two different Essential Objects web apps and needs to differentiate the {webAppVersion} parameter value. 
		public const int WebAppPrimary = 1;
		public const int WebAppSecondary = 2;
	}

	public class ExtensionView
	{
		/// <summary>
		/// Four-part version of the assembly holding the EO MenuItem type, copied to the clipboard
		/// by the CopyBrowserVersion command.
		/// </summary>
		private readonly string browserVersion = Assembly.GetAssembly(typeof(MenuItem)).GetName().Version.ToString(4);

		/// <summary>
		/// Maps each custom context-menu command to the ID from CommandIds.RegisterUserCommand. It
		/// is read by command when the menu is built and by ID when a click is handled.
		/// </summary>
		private readonly Dictionary<CustomCommand, int> customCommandsDictionary = new Dictionary<CustomCommand, int>();

		/// <summary>
		/// JavaScript function invoked on the loaded web app object; only the two-argument
		/// constructor sets it.
		/// </summary>
		private readonly string pluginInsertFunc;

		private readonly WebControl eoWebControl;

		/// <summary>
		/// Pairs of action key and JavaScript function name, searched by function name; if a name
		/// were added twice, the first pair found wins.
		/// </summary>
		private readonly List<KeyValuePair<string, string>> webAppFunctions = new List<KeyValuePair<string, string>>();


		/// <summary>
		/// Static, so it is shared by every instance: once one instance has initialized,
		/// InitRuntime on another returns without touching that instance's control.
		/// </summary>
		private static bool browserRuntimeInitialized = false;
		/// <summary>
		/// Set by the Clear cache menu command and reset by ClearBrowserEngineCache.
		/// </summary>
		private bool clearBrowserCache = false;
		/// <summary>
		/// Written by WebViewShouldForceDownloadHandler and read by WebViewDownloadCompletedHandler
		/// to decide whether to open the finished file.
		/// </summary>
		private bool openFile = false;

		// Plugin may set this to true after plugin starts if browser engine needs to be reinitialized
		public bool ReInitialize { get; set; }

		/// <summary>
		/// Object passed as the first argument of the loaded call; null until the page reports that
		/// it has loaded.
		/// </summary>
		private JSRealObject WebAppObject { get; set; }
		private object[] webAppInputs;
		/// <summary>
		/// Called through DynamicInvoke with (bool success, string data), so its parameters must
		/// accept these two arguments.
		/// </summary>
		private Delegate insertCallBack;
		private const string PluginInsertFuncName = "MCPluginWebAppInsertProduct";
		private const string WebAppLoadedKey = "JsWebAppLoaded";
		private const string WebAppLoadedFunc = "MCPluginWebAppLoaded";
		private const string WebAppInsertKey = "JsWebAppInsert";
		private const string WebAppInsertFunc = "MCPluginInsertProduct";
		private Timer timer;

		private FileHandlerSettings fileHandlerSettings = new FileHandlerSettings();

		public ExtensionView(WebControl eoWebControl)
		{
			this.eoWebControl = eoWebControl;
		}

		public ExtensionView(WebControl eoWebControl, string pluginInsertFunc)
		{
			this.eoWebControl = eoWebControl;
			this.pluginInsertFunc = string.IsNullOrEmpty(pluginInsertFunc) ? PluginInsertFuncName : pluginInsertFunc;
		}



		/// <summary>
		/// Each call gets a differently named engine; the GUID in format N is 32 hex digits with no
		/// hyphens.
		/// </summary>
		public static Engine GetEngine() => Engine.Create(string.Format("plugins-eo-{0:N}", Guid.NewGuid()));

		public static string GetEoWpName()
		{
			// Creates the per-application folder under local application data if needed and
			// returns the worker executable's path inside it; the file itself is not created here.
			var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), CustomerSpecificData.ApplicationNameAndVersion);
			Directory.CreateDirectory(path);
			return Path.Combine(path, "MCPluginEoWp.exe");
		}

		public static string GetEoCachePath()
		{
			var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), CustomerSpecificData.ApplicationNameAndVersion);
			Directory.CreateDirectory(path);
			return path;
		}

		/// <summary>
		/// Splits into '&amp;'-separated fields, drops empty fields, and splits each at its first '='.
		/// For example, "&amp;a=1&amp;b=2" gives a=1 and b=2. A field without '=' gets an empty
		/// value. Values are not URL-decoded.
		/// </summary>
		public static Dictionary<string, string> GetNamesAndValuesForPostRequest(string requestData)
		{
			var strings = requestData.Split(new[] { "&" }, StringSplitOptions.RemoveEmptyEntries).Select(str => str.Split(new[] { '=' }, 2)).SelectMany(kv => new[] { kv[0], kv.Length > 1 ? kv[1] : string.Empty }).ToArray();

			// Dictionary.Add throws ArgumentException when a name repeats, as in "a=1&a=2". The
			// array length is always even, because each field yields a name and a value.
			var usedPostDataDictionary = new Dictionary<string, string>();
			for (var i = 0; i < strings.Length; i += 2)
				usedPostDataDictionary.Add(strings[i], strings[i + 1]);

			return usedPostDataDictionary;
		}

		/// <summary>
		/// Does nothing and returns false unless Clear cache was chosen. Otherwise it stops the
		/// engine and clears the static flag, so the next InitRuntime builds a new engine. It also
		/// sets ReInitialize for the plugin.
		/// </summary>
		public bool ClearBrowserEngineCache()
		{
			if (!clearBrowserCache)
				return false;

			clearBrowserCache = false;
			eoWebControl.WebView.Engine.Stop(true);
			browserRuntimeInitialized = false;

			ReInitialize = true;
			return true;
		}

		/// <summary>
		/// The worker executable path and license are set before the new engine is created and
		/// assigned; the cache path is set on that engine afterwards.
		/// </summary>
		public void InitRuntime()
		{
			if (browserRuntimeInitialized)
				return;

			EO.Base.Runtime.InitWorkerProcessExecutable(GetEoWpName());
			// The license text is Base64-decoded as UTF-8 before it is passed to AddLicense.
			EO.WebBrowser.Runtime.AddLicense(Encoding.UTF8.GetString(Convert.FromBase64String(Application.EssentialObjects.License.EoLicense.GetLicense(2024))));
			eoWebControl.WebView.Engine = GetEngine();
			eoWebControl.WebView.Engine.Options.CachePath = GetEoCachePath();
			// Must run before the BeforeContextMenu handler is attached, because that handler
			// reads the command IDs from customCommandsDictionary.
			AddCustomCommands(); // Add a few custom commands for context menu
			eoWebControl.WebView.BeforeContextMenu += WebViewBeforeContextMenu;
			eoWebControl.WebView.Command += WebViewContextMenuCommand;

			browserRuntimeInitialized = true;
		}

		/// <summary>
		/// Records the function name under the loaded key and registers it with the view, so a call
		/// from the page is treated as the web app having loaded.
		/// </summary>
		public void RegisterWebAppExtensionFunctionWebAppLoaded(string functionName = WebAppLoadedFunc)
		{
			webAppFunctions.Add(new KeyValuePair<string, string>(WebAppLoadedKey, functionName));
			eoWebControl.WebView.RegisterJSExtensionFunction(functionName, WebAppJsExtInvokeHandler);
		}

		public void RegisterWebAppExtensionFunctionWebInsert(string functionName = WebAppInsertFunc)
		{
			webAppFunctions.Add(new KeyValuePair<string, string>(WebAppInsertKey, functionName));
			eoWebControl.WebView.RegisterJSExtensionFunction(functionName, WebAppJsExtInvokeHandler);
		}

		public void AddEventHandlerWebAppExtInvoke()
		{
			// Attaches the same handler to JSExtInvoke; a function name not in webAppFunctions
			// reaches its default case and reports failure to the insert callback.
			eoWebControl.WebView.JSExtInvoke += WebAppJsExtInvokeHandler;
		}

		public void AddEventHandlerShouldForceDownload()
		{
			eoWebControl.WebView.ShouldForceDownload += WebViewShouldForceDownloadHandler;
		}

		public void AddEventHandlerDownloadCompleted()
		{
			eoWebControl.WebView.DownloadCompleted += WebViewDownloadCompletedHandler;
		}

		public void AddEventHandlerWebViewLoadFailed()
		{
			eoWebControl.WebView.LoadFailed += WebViewLoadFailedEventHandler;
		}

		public void AddEventHandlerNewWindow()
		{
			eoWebControl.WebView.NewWindow += WebViewNewWindowEventHandler;
		}

		public void AddEventHandlerBeforeDownload()
		{
			eoWebControl.WebView.BeforeDownload += WebViewBeforeDownloadHandler;
		}

		public void AddEventHandlersForFileHandling()
		{
			AddEventHandlerNewWindow();
			AddEventHandlerShouldForceDownload();
			AddEventHandlerBeforeDownload();
			AddEventHandlerDownloadCompleted();
		}

		public void SetWebAppInsert(Delegate handlerMethod)
		{
			insertCallBack = handlerMethod;
		}

		public void SetWebAppInputs(object[] webAppInputs)
		{
			this.webAppInputs = webAppInputs;
		}

		/// <summary>
		/// Replaces the default-constructed settings; passing null makes both download handlers
		/// show an error and stop loading.
		/// </summary>
		public void SetFileHandlerSettings(FileHandlerSettings settings)
		{
			fileHandlerSettings = settings;
		}

		/// <summary>
		/// For UTF-8 the content type becomes, for example,
		/// "application/x-www-form-urlencoded;charset=utf-8;". Only the form-urlencoded type gets a
		/// body built from namesAndValues.
		/// </summary>
		public Request GeneratePostRequest(string url, string contentType, string contentEncoding, Dictionary<string, string> namesAndValues)
		{
			var headers = contentType;
			if (contentEncoding.Equals(Constants.ContentEncodingUtf8))
				headers += ";charset=utf-8;";

			var request = new Request(url)
			{
				Method = "POST",
				ContentType = headers,
				ContentEncoding = contentEncoding
			};

			// The body is built in a 4000-byte buffer, enlarged when the encoded data needs more.
			// Any other content type sends these 4000 zero bytes.
			var resultData = new byte[4000];
			if (contentType.Equals(Constants.ContentTypeAppFormUrlEncoded))
			{
				if (contentEncoding.Equals(Constants.ContentEncodingUtf8))
				{

					// Upper bound on the encoded size: each pair adds one '&' and one '=', and
					// URL-encoding turns a byte into at most three ("%XX"). For key "a" and value
					// "é" (two UTF-8 bytes), the bound is 2 + 3*3 = 11, while "&a=%C3%A9" uses 9.
					resultData = new byte[Math.Max(resultData.Length, namesAndValues.Sum(p => 2 + 3 * (Encoding.UTF8.GetByteCount(p.Key) + Encoding.UTF8.GetByteCount(p.Value))))];
					var separator = Encoding.UTF8.GetBytes("&");
					var equalsign = Encoding.UTF8.GetBytes("=");
					var index = 0;
					foreach (var pair in namesAndValues)
					{
						// Every pair, the first included, is prefixed with '&', so the body starts
						// with '&'.
						Array.Copy(separator, 0, resultData, index, separator.Length);
						index += separator.Length;

						var inName = Encoding.UTF8.GetBytes(pair.Key);
						var outName = System.Net.WebUtility.UrlEncodeToBytes(inName, 0, inName.Length);
						Array.Copy(outName, 0, resultData, index, outName.Length);
						index += outName.Length;

						Array.Copy(equalsign, 0, resultData, index, equalsign.Length);
						index += equalsign.Length;

						var inValue = Encoding.UTF8.GetBytes(pair.Value);
						var outValue = System.Net.WebUtility.UrlEncodeToBytes(inValue, 0, inValue.Length);
						Array.Copy(outValue, 0, resultData, index, outValue.Length);
						index += outValue.Length;
					}
					// Removes the unused padding after index; URL-encoded UTF-8 contains no zero
					// bytes, so only the padding goes.
					resultData = resultData.Where(b => b != 0).ToArray();
				}
				else
				{
					// Without UTF-8, names and values are joined as they are, with no
					// URL-encoding, and converted with ASCII.
					var data = string.Empty;
					foreach (var pair in namesAndValues)
					{
						data += "&";
						data += pair.Key;
						data += "=";
						data += pair.Value;
					}

					resultData = Encoding.ASCII.GetBytes(data);
				}
			}

			request.PostData.SetRawData(resultData);
			return request;
		}

		public void LoadRequest(Request request)
		{
			eoWebControl.WebView.LoadRequest(request);
		}

		/// <summary>
		/// Blocks while the view downloads to a file under a wait cursor, then reads the file with
		/// the given encoding and deletes it. errorCode starts as Failed, so an empty URL, or an
		/// exception before the result arrives, returns empty text with Failed.
		/// </summary>
		public string DownloadWithResult(string url, Encoding encoding, out ErrorCode errorCode)
		{
			errorCode = ErrorCode.Failed;
			try
			{
				if (string.IsNullOrEmpty(url))
					return string.Empty;

				var res = default(DownloadResult);
				using (new CursorWait())
				{
					res = eoWebControl.WebView.DownloadWithResult(url);
				}

				errorCode = res.ErrorCode;
				if (errorCode != ErrorCode.OK)
					return string.Empty;

				var webResult = File.ReadAllText(res.FileName, encoding);
				File.Delete(res.FileName);

				return webResult;
			}
			catch
			{
				return string.Empty;
			}
		}

		public void EmptyPage() =>
			eoWebControl.WebView.LoadHtml("<!DOCTYPE html><HTML></HTML>");

		/// <summary>
		/// Same download as DownloadWithResult, but it returns the file's path and leaves the file
		/// on disk for the caller.
		/// </summary>
		public string DownloadFile(string url, Encoding encoding, out ErrorCode errorCode)
		{
			errorCode = ErrorCode.Failed;
			try
			{
				if (string.IsNullOrEmpty(url))
					return string.Empty;

				var res = default(DownloadResult);
				using (new CursorWait())
				{
					res = eoWebControl.WebView.DownloadWithResult(url);
				}

				errorCode = res.ErrorCode;
				if (errorCode != ErrorCode.OK)
					return string.Empty;

				return res.FileName;
			}
			catch
			{
				return string.Empty;
			}
		}



		/// <summary>
		/// For the loaded action, it keeps the first argument as the web app object and starts the
		/// one-shot timer. For the insert action, it passes true and the first argument to the
		/// callback; the argument becomes null if it is not a string. Any exception, including one
		/// from the callback, calls the callback with false and an empty string, so SetWebAppInsert
		/// must come first.
		/// </summary>
		private void WebAppJsExtInvokeHandler(object sender, JSExtInvokeArgs e)
		{
			try
			{
				// Find returns a default pair with a null key when no name matches, which leads to
				// the default case.
				var action = webAppFunctions.Find(kvp => kvp.Value.Equals(e.FunctionName)).Key;
				switch (action)
				{
					case WebAppLoadedKey:
						WebAppObject = (JSRealObject)((object[])e.Arguments)[0];
						SetTimer();
						break;

					case WebAppInsertKey:
						insertCallBack.DynamicInvoke(new object[] { true, ((object[])e.Arguments)[0] as string });
						break;

					default:
						throw new Exception($"Unknown event function name: {e.FunctionName}.");
				}
			}
			catch (Exception)
			{
				insertCallBack.DynamicInvoke(new object[] { false, string.Empty });
			}
		}

		private void WebViewLoadFailedEventHandler(object sender, LoadFailedEventArgs e)
		{
			e.UseDefaultMessage();
		}

		/// <summary>
		/// Decides by MIME type whether the response is downloaded instead of shown; the NotAllowed
		/// rule leaves ForceDownload and openFile as they were.
		/// </summary>
		private void WebViewShouldForceDownloadHandler(object sender, ShouldForceDownloadEventArgs e)
		{
			if (fileHandlerSettings == null)
			{
				System.Windows.MessageBox.Show("Error: File handler settings not specified by the plugin.", CustomerSpecificData.ApplicationNameAndVersion,
					System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
				eoWebControl.WebView.StopLoad();
				return;
			}

			switch (fileHandlerSettings.GetRule(e.MimeType))
			{
				case FileRule.OpenInDefaultReader:
					e.ForceDownload = true;
					// This flag stays set until a download under the Save rule clears it.
					openFile = true;
					break;

				case FileRule.NotAllowed:
					return;

				case FileRule.Save:
				default:
					e.ForceDownload = true;
					openFile = false;
					break;
			}
		}

		/// <summary>
		/// Under the open rule, the file is saved without a dialog into the application temp
		/// folder, keeping the file name from e.FilePath. Under the save rule, the user picks the
		/// location.
		/// </summary>
		private void WebViewBeforeDownloadHandler(object sender, BeforeDownloadEventArgs e)
		{
			if (fileHandlerSettings == null)
			{
				System.Windows.MessageBox.Show("Error: File handler settings not specified by the plugin.", CustomerSpecificData.ApplicationNameAndVersion,
					System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
				eoWebControl.WebView.StopLoad();
				return;
			}

			switch (fileHandlerSettings.GetRule(e.Item.MimeType))
			{
				case FileRule.OpenInDefaultReader:
					e.ShowDialog = false;
					e.FilePath = Path.Combine(CustomerSpecificData.GetApplicationTempFilePath(""), Path.GetFileName(e.FilePath));
					break;

				case FileRule.NotAllowed:
					return;
				
				case FileRule.Save:
				default:
					e.ShowDialog = true;
					break;
			}
		}

		/// <summary>
		/// Opens the file through the shell, which starts the default application for its type.
		/// </summary>
		private void WebViewDownloadCompletedHandler(object sender, DownloadEventArgs e)
		{
			if (!openFile)
				return;

			var item = e.Item;

			// Open the downloaded file in the default application
			var open = new ProcessStartInfo()
			{
				FileName = item.FullPath,
				UseShellExecute = true
			};
			Process.Start(open);
		}

		/// <summary>
		/// Loads the target URL of a requested new window into this same view.
		/// </summary>
		private void WebViewNewWindowEventHandler(object sender, NewWindowEventArgs e)
		{
			var request = new Request(e.TargetUrl);
			eoWebControl.WebView.LoadRequest(request);
		}

		private void WebViewBeforeContextMenu(object sender, BeforeContextMenuEventArgs eventArgs)
		{
			eventArgs.Menu.Items.Clear();
			eventArgs.Menu.Items.Add(new MenuItem("Clear cache", customCommandsDictionary[CustomCommand.ClearCache]));
			eventArgs.Menu.Items.Add(new MenuItem("Copy URL", customCommandsDictionary[CustomCommand.CopyUrl]));
		}

		private void AddCustomCommands()
		{
			var commands = new[] {
				CustomCommand.ClearCache,
				CustomCommand.CopyUrl
			};

			foreach (var command in commands)
			{
				var customCommandId = CommandIds.RegisterUserCommand(command.ToString());
				customCommandsDictionary.Add(command, customCommandId);
			}
		}

		/// <summary>
		/// Custom commands are handled here, and the listed built-in commands stay unhandled so
		/// that the browser performs them. Every other command is marked handled, which suppresses
		/// it.
		/// </summary>
		private void WebViewContextMenuCommand(object sender, CommandEventArgs eventArgs)
		{
			var commandId = eventArgs.CommandId;

			if (CommandIds.IsUserCommand(commandId))
			{
				HandleUserCommand(commandId);
				eventArgs.Handled = true;
			}
			else if (commandId.Equals(CommandIds.Reload) ||
					 commandId.Equals(CommandIds.ForceReload) ||
					 commandId.Equals(CommandIds.ViewSource) ||
					 commandId.Equals(CommandIds.Cut) ||
					 commandId.Equals(CommandIds.Undo) ||
					 commandId.Equals(CommandIds.Redo) ||
					 commandId.Equals(CommandIds.Paste) ||
					 commandId.Equals(CommandIds.BrowseForward) ||
					 commandId.Equals(CommandIds.BrowseBack))
			{
				// These are allowed
			}
			else
				eventArgs.Handled = true;	// No other context menu commands shown
		}

		/// <summary>
		/// Zero is ignored; otherwise the command is found by a reverse lookup of its ID.
		/// </summary>
		private void HandleUserCommand(int commandId)
		{
			if (commandId == 0) { return; }

			var entry = customCommandsDictionary.FirstOrDefault(kvp => kvp.Value == commandId);

			switch (entry.Key)
			{
				case CustomCommand.CopyBrowserVersion:
					System.Windows.Clipboard.SetText("Essential Objects browser version " + browserVersion);
					break;
				case CustomCommand.ClearCache:
					clearBrowserCache = true;
					System.Windows.MessageBox.Show("Plugin browser cache will be cleared right after this browser view is closed.", CustomerSpecificData.ApplicationNameAndVersion,
						System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
					break;
				case CustomCommand.CopyUrl:
					System.Windows.Clipboard.SetText(eoWebControl.WebView.Url);
					break;
				default:
					throw new NotImplementedException("Unknown browser context menu command (" + commandId + ").");
			}
		}

		/// <summary>
		/// Raised on a thread-pool thread when the timer elapses; does nothing if no web app object
		/// was stored.
		/// </summary>
		private void WebAppLoadedTimerEvent(Object sender, ElapsedEventArgs e)
		{
			WebAppObject?.InvokeFunction(pluginInsertFunc, webAppInputs);
		}

		private void SetTimer()
		{
			// Fires once after 500 ms because AutoReset is false; each loaded call creates a new
			// timer.
			timer = new System.Timers.Timer(500);
			timer.Elapsed += WebAppLoadedTimerEvent;
			timer.AutoReset = false;
			timer.Enabled = true;
		}
	}
}
