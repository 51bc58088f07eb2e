// Stand-in for the EO web browser (EO.Wpf.WebControl): the WPF control that hosts a WebView.
// Having no renderer, it shows the page's text; its context menu is the WebView's menu.
using System.Windows;
using System.Windows.Controls;

namespace EO.Wpf
{
	public class WebControl : ContentControl
	{
		private readonly TextBox page = new TextBox
		{
			IsReadOnly = true,
			TextWrapping = TextWrapping.Wrap,
			VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
			ContextMenu = new ContextMenu()
		};

		private WebView webView;

		public WebControl()
		{
			Content = page;
			page.ContextMenuOpening += OnContextMenuOpening;
		}

		public WebView WebView
		{
			get { return webView; }
			set
			{
				if (webView != null)
				{
					webView.PageChanged -= OnPageChanged;
				}

				webView = value;
				if (webView != null)
				{
					webView.PageChanged += OnPageChanged;
				}

				OnPageChanged(this, System.EventArgs.Empty);
			}
		}

		private void OnPageChanged(object sender, System.EventArgs e)
		{
			page.Text = webView?.PageText;
		}

		private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			page.ContextMenu.Items.Clear();
			if (webView != null)
			{
				foreach (EO.WebBrowser.MenuItem item in webView.ContextMenu().Items)
				{
					int commandId = item.CommandId;
					MenuItem menuItem = new MenuItem { Header = item.Text };
					menuItem.Click += (s, a) => webView.RunCommand(commandId);
					page.ContextMenu.Items.Add(menuItem);
				}
			}

			// An empty menu is not shown.
			e.Handled = page.ContextMenu.Items.Count == 0;
		}
	}
}
