/*
 * Shows a Windows Forms cursor for the length of a using block; Dispose restores the cursor that
 * was current at construction.
 */
using System;

using Wf = System.Windows.Forms;

namespace BelviLix.Plugins.Application.Cursor
{
	public class CursorWait : CursorStyle
	{
		public CursorWait() : base(Wf.Cursors.WaitCursor)
		{
		}
	}

	public class CursorStyle : IDisposable
	{
		private Wf.Cursor saved = Wf.Cursor.Current;

		public CursorStyle(Wf.Cursor newCursor)
		{
			Wf.Cursor.Current = newCursor;
		}

		public void Dispose()
		{
			Wf.Cursor.Current = saved;
		}
	}
}
