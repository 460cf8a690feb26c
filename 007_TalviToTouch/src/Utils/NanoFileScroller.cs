/*
 * Connects four scroll buttons to a file-system list box through a NanoItemScroller. Manage hands
 * the buttons to the scroller, and each Scrolled event it raises is turned into a button type that
 * the list box uses to update its file list and redraw. Dispose releases the scroller.
 */
using System;
using System.Windows.Forms;
using TalviTo.Forms.Controls;
using TalviTo.Touch.Controls;
namespace TalviTo.Touch.Utils
{
	public class NanoFileScroller : IDisposable
	{
		private Control m_ParentControl;
		private TalviTo.Forms.Controls.NanoFileSystemListBox m_ListBox;
		private NanoItemScroller m_ItemScroller;
		private bool m_Disposed;
		public NanoFileScroller(Control parent, TalviTo.Forms.Controls.NanoFileSystemListBox listBox)
		{
			m_ParentControl = parent;
			m_ListBox = listBox;
			m_ItemScroller = new NanoItemScroller();
			m_ItemScroller.Scrolled += OnScrolled;
		}
		public bool PageNavMultiLine
		{
			get
			{
				return m_ItemScroller.PageNavMultiLine;
			}
			set
			{
				m_ItemScroller.PageNavMultiLine = value;
			}
		}
		public void ApplyIcons(bool bNanoIcon)
		{
			// Without a list box this does nothing; only the file icon depends on bNanoIcon.
			if (m_ListBox != null)
			{
				m_ListBox.FileIcon = NanoItemScroller.GetFileIcon(bNanoIcon);
				m_ListBox.FolderIcon = NanoItemScroller.GetFolderIcon();
				m_ListBox.NavigateUpIcon = NanoItemScroller.GetFolderUpIcon();
			}
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// m_Disposed keeps a repeated Dispose call from disposing the scroller twice.
				if (!m_Disposed && m_ItemScroller != null)
					m_ItemScroller.Dispose();
				m_Disposed = true;
			}
		}
		public void Manage(NanoScrollButton head, NanoScrollButton up, NanoScrollButton down, NanoScrollButton tail)
		{
			m_ItemScroller.Manage(head, up, down, tail);
		}
		private void OnScrolled(NanoScrollEventArgs args)
		{
			// Any direction other than Up takes the down branch: Up with Page gives PageUp, Down
			// with All gives Tail. An unrecognised amount returns without touching the list box.
			NanoScrollButtonType buttonType = NanoScrollButtonType.Tail;
			if (args.Direction == NanoScrollDirection.Up)
			{
				if (args.Amount == NanoScrollAmount.All)
					buttonType = NanoScrollButtonType.Head;
				else if (args.Amount == NanoScrollAmount.Page)
					buttonType = NanoScrollButtonType.PageUp;
				else if (args.Amount == NanoScrollAmount.Single)
					buttonType = NanoScrollButtonType.Up;
				else
					return;
			}
			else if (args.Amount == NanoScrollAmount.All)
				buttonType = NanoScrollButtonType.Tail;
			else if (args.Amount == NanoScrollAmount.Page)
				buttonType = NanoScrollButtonType.PageDown;
			else if (args.Amount == NanoScrollAmount.Single)
				buttonType = NanoScrollButtonType.Down;
			else
				return;
			// The view is refreshed only after the list has been updated for the chosen button.
			m_ListBox.UpdateFileList(buttonType);
			m_ListBox.RefreshView();
		}
	}
}
