// Stand-in for the EO web browser (EO.Wpf.WebView): a browser view with no renderer and no
// JavaScript. It loads pages and downloads over HTTP, keeps a page's text for WebControl to show,
// and raises the load-failure, download, context-menu and command events.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EO.WebBrowser;
using EO.WebEngine;

namespace EO.Wpf
{
	public class WebView
	{
		private Request current;
		// The load whose result is still wanted; a new load or StopLoad drops the one before.
		private object loading;

		public Engine Engine { get; set; }

		public string Url
		{
			get { return current?.Url; }
			set { LoadRequest(new Request(value)); }
		}

		internal string PageText { get; private set; }

		internal event EventHandler PageChanged;

#pragma warning disable 0067 // no page script runs and no page opens a window, so these are never raised
		public event EventHandler<JSExtInvokeArgs> JSExtInvoke;
		public event EventHandler<NewWindowEventArgs> NewWindow;
#pragma warning restore 0067
		public event EventHandler<LoadFailedEventArgs> LoadFailed;
		public event EventHandler<ShouldForceDownloadEventArgs> ShouldForceDownload;
		public event EventHandler<BeforeDownloadEventArgs> BeforeDownload;
		public event EventHandler<DownloadEventArgs> DownloadCompleted;
		public event EventHandler<BeforeContextMenuEventArgs> BeforeContextMenu;
		public event EventHandler<CommandEventArgs> Command;

		public void RegisterJSExtensionFunction(string functionName, EventHandler<JSExtInvokeArgs> handler)
		{
			// No page script runs in the stand-in, so a registered function is never called.
		}

		/// <summary>
		/// Loads the request in the background. The result is handled on the calling thread's
		/// context (the UI thread), as the events are.
		/// </summary>
		public void LoadRequest(Request request)
		{
			object load = new object();
			loading = load;
			current = request;
			SynchronizationContext context = SynchronizationContext.Current;
			Task.Run(() =>
			{
				Action done = Fetch(request);
				if (context != null)
				{
					context.Post(_ => { if (loading == load) done(); }, null);
				}
				else if (loading == load)
				{
					done();
				}
			});
		}

		public void LoadHtml(string html)
		{
			StopLoad();
			SetPage(html);
		}

		/// <summary>
		/// Drops the page being loaded; its result is not shown.
		/// </summary>
		public void StopLoad()
		{
			loading = null;
		}

		/// <summary>
		/// Downloads the URL into a temporary file, which the caller owns.
		/// </summary>
		public DownloadResult DownloadWithResult(string url)
		{
			string file = Path.GetTempFileName();
			try
			{
				using (WebClient client = new WebClient())
				{
					client.DownloadFile(url, file);
				}

				return new DownloadResult(ErrorCode.OK, file);
			}
			catch (WebException)
			{
				File.Delete(file);
				return new DownloadResult(ErrorCode.Failed, null);
			}
		}

		/// <summary>
		/// The context menu to show: Reload unless a BeforeContextMenu handler changes it.
		/// </summary>
		internal Menu ContextMenu()
		{
			Menu menu = new Menu();
			menu.Items.Add(new EO.WebBrowser.MenuItem("Reload", CommandIds.Reload));
			BeforeContextMenu?.Invoke(this, new BeforeContextMenuEventArgs(menu));
			return menu;
		}

		/// <summary>
		/// Runs a menu command: Command handlers first; reloading is the one built-in command.
		/// </summary>
		internal void RunCommand(int commandId)
		{
			CommandEventArgs args = new CommandEventArgs(commandId);
			Command?.Invoke(this, args);
			if (!args.Handled && (commandId == CommandIds.Reload || commandId == CommandIds.ForceReload) && current != null)
			{
				LoadRequest(current);
			}
		}

		private Action Fetch(Request request)
		{
			try
			{
				WebRequest web = WebRequest.Create(request.Url);
				web.Method = request.Method ?? "GET";
				if (request.ContentType != null)
				{
					web.ContentType = request.ContentType;
				}

				byte[] postData = request.PostData.RawData;
				if (postData != null && web.Method != "GET")
				{
					using (Stream body = web.GetRequestStream())
					{
						body.Write(postData, 0, postData.Length);
					}
				}

				using (WebResponse response = web.GetResponse())
				using (MemoryStream content = new MemoryStream())
				{
					response.GetResponseStream().CopyTo(content);
					string mimeType = (response.ContentType ?? string.Empty).Split(';')[0].Trim();
					string fileName = FileName(response);
					byte[] bytes = content.ToArray();
					return () => Show(mimeType, fileName, bytes);
				}
			}
			catch (Exception e)
			{
				return () => Fail(e.Message);
			}
		}

		private void Show(string mimeType, string fileName, byte[] bytes)
		{
			ShouldForceDownloadEventArgs force = new ShouldForceDownloadEventArgs(mimeType);
			ShouldForceDownload?.Invoke(this, force);
			if (!force.ForceDownload)
			{
				SetPage(Encoding.UTF8.GetString(bytes));
				return;
			}

			DownloadItem item = new DownloadItem(mimeType);
			BeforeDownloadEventArgs before = new BeforeDownloadEventArgs(item, Path.Combine(Path.GetTempPath(), fileName));
			BeforeDownload?.Invoke(this, before);
			string path = before.FilePath;
			if (before.ShowDialog)
			{
				path = AskFilePath(path);
				if (path == null)
				{
					return;
				}
			}

			File.WriteAllBytes(path, bytes);
			item.FullPath = path;
			DownloadCompleted?.Invoke(this, new DownloadEventArgs(item));
		}

		private void Fail(string errorMessage)
		{
			LoadFailedEventArgs args = new LoadFailedEventArgs();
			LoadFailed?.Invoke(this, args);
			if (args.DefaultMessageUsed)
			{
				SetPage(errorMessage);
			}
		}

		private void SetPage(string text)
		{
			PageText = text;
			PageChanged?.Invoke(this, EventArgs.Empty);
		}

		// The save dialog of a download with ShowDialog; null when the user cancels.
		private static string AskFilePath(string path)
		{
			Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog
			{
				FileName = Path.GetFileName(path),
				InitialDirectory = Path.GetDirectoryName(path)
			};
			return dialog.ShowDialog() == true ? dialog.FileName : null;
		}

		// The name the server gives the file, else the last part of the URL's path.
		private static string FileName(WebResponse response)
		{
			string disposition = response.Headers["Content-Disposition"];
			if (!string.IsNullOrEmpty(disposition))
			{
				string name = new System.Net.Mime.ContentDisposition(disposition).FileName;
				if (!string.IsNullOrEmpty(name))
				{
					return Path.GetFileName(name);
				}
			}

			string last = Path.GetFileName(response.ResponseUri.LocalPath);
			return string.IsNullOrEmpty(last) ? "download" : last;
		}
	}
}
