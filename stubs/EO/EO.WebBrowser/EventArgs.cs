// Stand-in for the EO web browser (EO.WebBrowser): the event arguments of a WebView's events.
using System;

namespace EO.WebBrowser
{
	// Never raised by the stand-in, which runs no page script.
	public class JSExtInvokeArgs : EventArgs
	{
		public string FunctionName { get; private set; }

		public object Arguments { get; private set; }
	}

	public class LoadFailedEventArgs : EventArgs
	{
		internal LoadFailedEventArgs()
		{
		}

		internal bool DefaultMessageUsed { get; private set; }

		/// <summary>
		/// Shows the error message in the view in place of the page.
		/// </summary>
		public void UseDefaultMessage()
		{
			DefaultMessageUsed = true;
		}
	}

	// Never raised by the stand-in, whose pages open no windows.
	public class NewWindowEventArgs : EventArgs
	{
		public string TargetUrl { get; private set; }
	}

	public class DownloadItem
	{
		internal DownloadItem(string mimeType)
		{
			MimeType = mimeType;
		}

		public string MimeType { get; private set; }

		/// <summary>
		/// Where the file was saved; set when the download has completed.
		/// </summary>
		public string FullPath { get; internal set; }
	}

	public class ShouldForceDownloadEventArgs : EventArgs
	{
		internal ShouldForceDownloadEventArgs(string mimeType)
		{
			MimeType = mimeType;
		}

		public string MimeType { get; private set; }

		/// <summary>
		/// true: the response is saved as a file instead of being shown.
		/// </summary>
		public bool ForceDownload { get; set; }
	}

	public class BeforeDownloadEventArgs : EventArgs
	{
		internal BeforeDownloadEventArgs(DownloadItem item, string filePath)
		{
			Item = item;
			FilePath = filePath;
			ShowDialog = true;
		}

		public DownloadItem Item { get; private set; }

		public string FilePath { get; set; }

		/// <summary>
		/// true: the user picks the file in a save dialog that starts from FilePath.
		/// </summary>
		public bool ShowDialog { get; set; }
	}

	public class DownloadEventArgs : EventArgs
	{
		internal DownloadEventArgs(DownloadItem item)
		{
			Item = item;
		}

		public DownloadItem Item { get; private set; }
	}

	public class BeforeContextMenuEventArgs : EventArgs
	{
		internal BeforeContextMenuEventArgs(Menu menu)
		{
			Menu = menu;
		}

		public Menu Menu { get; private set; }
	}

	public class CommandEventArgs : EventArgs
	{
		internal CommandEventArgs(int commandId)
		{
			CommandId = commandId;
		}

		public int CommandId { get; private set; }

		public bool Handled { get; set; }
	}
}
