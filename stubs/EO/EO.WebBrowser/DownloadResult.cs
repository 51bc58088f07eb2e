// Stand-in for the EO web browser (EO.WebBrowser): the result of WebView.DownloadWithResult.
namespace EO.WebBrowser
{
	public enum ErrorCode
	{
		OK,
		Failed
	}

	public struct DownloadResult
	{
		internal DownloadResult(ErrorCode errorCode, string fileName)
		{
			ErrorCode = errorCode;
			FileName = fileName;
		}

		public ErrorCode ErrorCode { get; private set; }

		/// <summary>
		/// The temporary file that holds the downloaded content.
		/// </summary>
		public string FileName { get; private set; }
	}
}
