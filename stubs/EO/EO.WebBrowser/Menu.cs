// Stand-in for the EO web browser (EO.WebBrowser): the context menu a WebView shows and its
// command ids.
using System.Collections.Generic;

namespace EO.WebBrowser
{
	public class Menu
	{
		public Menu()
		{
			Items = new List<MenuItem>();
		}

		public List<MenuItem> Items { get; private set; }
	}

	public class MenuItem
	{
		public MenuItem(string text, int commandId)
		{
			Text = text;
			CommandId = commandId;
		}

		public string Text { get; private set; }

		public int CommandId { get; private set; }
	}

	public static class CommandIds
	{
		public const int Reload = 1;
		public const int ForceReload = 2;
		public const int ViewSource = 3;
		public const int Cut = 4;
		public const int Undo = 5;
		public const int Redo = 6;
		public const int Paste = 7;
		public const int BrowseForward = 8;
		public const int BrowseBack = 9;

		// User commands get ids from here on, one per registered name.
		private const int FirstUserCommand = 1000;
		private static readonly List<string> userCommands = new List<string>();

		public static int RegisterUserCommand(string name)
		{
			lock (userCommands)
			{
				int index = userCommands.IndexOf(name);
				if (index < 0)
				{
					userCommands.Add(name);
					index = userCommands.Count - 1;
				}

				return FirstUserCommand + index;
			}
		}

		public static bool IsUserCommand(int commandId)
		{
			lock (userCommands)
			{
				return commandId >= FirstUserCommand && commandId < FirstUserCommand + userCommands.Count;
			}
		}
	}
}
