/*
 * Downloads the DXF files named by an AHU project's units and their children, one after another,
 * into DownloadPath. Each URL is DownloadUri followed directly by the file name, with no separator
 * added. The local file takes the URL's last path segment.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

using BelviLix.Plugins.Models.AHU;
using BrivoLin.ViewModels;

namespace BelviLix.Plugins.Application.Download
{
	public class DownLoadingAssistant : VMBase
	{
		private ConcurrentQueue<string> downloadUrls = new ConcurrentQueue<string>();

		public DownLoadingAssistant()
		{
		}

		public string DownloadUri { get; set; }

		public string DownloadPath { get; set; }

		public AhuProject Project { get; set; }

		public bool RunDownload()
		{
			if(string.IsNullOrEmpty(DownloadUri) || string.IsNullOrEmpty(DownloadPath) || Project == null)
			{
				return false;
			}

			var downloadables = new List<string>();

			// A unit without a DXF name is skipped together with all its children.
			foreach (var i in Project.Ahus)
			{
				if (string.IsNullOrEmpty(i.DxfFileName))
				{
					continue;
				}

				downloadables.Add(i.DxfFileName);
				// Child names are added only when they are not empty.
				i.Childs.ForEach(c => { if (!string.IsNullOrEmpty(c.DxfFileName)) downloadables.Add(c.DxfFileName); });
			}

			DownloadFiles(downloadables);
			return true;
		}

		private void DownloadFiles(IEnumerable<string> urls)
		{
			foreach (var u in urls)
			{
				downloadUrls.Enqueue(DownloadUri + u);
			}

			DownloadFile();
		}

		private void DownloadFile()
		{
			// An exception from WebClient propagates and leaves the rest queued; the queue is a
			// field, so the next RunDownload fetches them.
			while (downloadUrls.Any())
			{
				WebClient wc = new WebClient();
				var url = string.Empty;
				if (downloadUrls.TryDequeue(out url))
				{
					var fileName = Path.GetFileName(url);
					var path = Path.Combine(DownloadPath, fileName);
					wc.DownloadFile(url, path);
				}
			}
		}
	}
}
