/*
 * Downloads the database files named by a device project's devices, one after another, into
 * DownloadPath. If the URI, path or project is missing, it returns false without downloading. Each
 * URL is DownloadUri followed directly by the file name.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;

using BrivoLin.ViewModels;

using BelviLix.Plugins.Models.Device;

namespace BelviLix.Plugins.Application.Download
{
	public class DownLoadingAssistantForDeviceProject : VMBase
	{
		private ConcurrentQueue<String> downloadUrls = new ConcurrentQueue<string>();

		public DownLoadingAssistantForDeviceProject()
		{
		}

		public String DownloadUri { get; set; }

		public String DownloadPath { get; set; }

		public DeviceProject Project { get; set; }

		public bool RunDownload()
		{
			// Arguments missing
			if (string.IsNullOrEmpty(DownloadUri) || string.IsNullOrEmpty(DownloadPath) || Project == null)
			{
				return false;
			}

			List<String> _downloadable = new List<string>();
			
			foreach (var i in Project.Devices)
			{
				if (string.IsNullOrEmpty(i.DatabaseFileName))
				{
					continue;
				}

				_downloadable.Add(i.DatabaseFileName);
			}

			DownloadFiles(_downloadable);
			return true;
		}

		private void DownloadFiles(IEnumerable<String> urls)
		{
			foreach (var u in urls)
			{
				downloadUrls.Enqueue(DownloadUri + u);
			}
			DownloadFile();
		}

		private void DownloadFile()
		{
			string filename = string.Empty;
			while (downloadUrls.Any())
			{
				try
				{
					WebClient wc = new WebClient();
					string url = string.Empty;

					if (downloadUrls.TryDequeue(out url))
					{
						filename = Path.GetFileName(url);
						// The local path joins DownloadPath and the URL's last segment with a
						// backslash.
						wc.DownloadFile(url, DownloadPath + "\\" + filename);
					}
				}
				catch (Exception e)
				{
					// Wraps any failure with the file name last dequeued and stops; the remaining
					// URLs stay queued for the next RunDownload.
					throw new Exception("Cannot load file" + ": " + filename, e);
				}
			}
		}
	}
}
