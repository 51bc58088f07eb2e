// Stand-in for the EO web browser (EO.WebBrowser): a request that a WebView loads.
namespace EO.WebBrowser
{
	public class Request
	{
		public Request(string url)
		{
			Url = url;
			PostData = new PostData();
		}

		public string Url { get; private set; }

		public string Method { get; set; }

		public string ContentType { get; set; }

		public string ContentEncoding { get; set; }

		public PostData PostData { get; private set; }
	}

	public class PostData
	{
		internal byte[] RawData { get; private set; }

		public void SetRawData(byte[] data)
		{
			RawData = data;
		}
	}
}
