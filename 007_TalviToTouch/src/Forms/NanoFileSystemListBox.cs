/*
 * Shows the contents of one folder as a touch-friendly list. Setting CurrentFolder calls
 * RefreshView, which rebuilds Items as a ".." string, then DirectoryInfo objects, then FileInfo
 * objects. OnDrawItem picks each row's icon and text from the item's runtime type. The scroll
 * buttons drive UpdateFileList, which only moves SelectedIndex within the list. Code acting on a
 * selection must test the item type the same way, since the up entry is a plain string.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TalviTo.Touch;

namespace TalviTo.Forms.Controls
{
    /// <summary>
    /// The entries of CurrentFolder (an entry to go up, then its folders, then its files), drawn
    /// with their icons and moved through by the scroll buttons.
    /// </summary>
    public class NanoFileSystemListBox : ListBox
    {
        private const string NavigateUpText = "..";
        private string m_CurrentFolder;

        public NanoFileSystemListBox()
        {
            // Fixed owner drawing makes every row ItemHeight tall, which UpdateFileList relies on
            // to size a page.
            DrawMode = DrawMode.OwnerDrawFixed;
            ItemHeight = 36;
        }

        public Icon FileIcon { get; set; }
        public Icon FolderIcon { get; set; }
        public Icon NavigateUpIcon { get; set; }

        /// <summary>
        /// The folder listed; setting it reads its entries.
        /// </summary>
        public string CurrentFolder
        {
            get { return m_CurrentFolder; }
            // Assigning the same folder again still reads it again.
            set { m_CurrentFolder = value; RefreshView(); }
        }

        /// <summary>
        /// Moves the selection by one entry, a page, or to either end.
        /// </summary>
        public void UpdateFileList(NanoScrollButtonType buttonType)
        {
            if (Items.Count == 0)
                return;
            // A page is the number of whole rows visible, at least 1. With a 180-pixel client area
            // and 36-pixel rows it is 5, so PageDown from index 2 goes to 7.
            int page = Math.Max(1, ClientSize.Height / ItemHeight);
            // With nothing selected this is -1, so Down selects 0 and Up is clamped to 0.
            int index = SelectedIndex;
            switch (buttonType)
            {
                case NanoScrollButtonType.Head: index = 0; break;
                case NanoScrollButtonType.PageUp: index -= page; break;
                case NanoScrollButtonType.Up: index -= 1; break;
                case NanoScrollButtonType.Down: index += 1; break;
                case NanoScrollButtonType.PageDown: index += page; break;
                case NanoScrollButtonType.Tail: index = Items.Count - 1; break;
            }
            // Clamping keeps every move inside 0 to Count-1, so PageDown near the end stops at the
            // last entry.
            SelectedIndex = Math.Max(0, Math.Min(Items.Count - 1, index));
        }

        /// <summary>
        /// Reads the folder again and redraws, keeping the selected position where it still exists.
        /// </summary>
        public void RefreshView()
        {
            // Saved before Items.Clear, which drops the selection.
            int selected = SelectedIndex;
            BeginUpdate();
            Items.Clear();
            if (!String.IsNullOrEmpty(m_CurrentFolder) && Directory.Exists(m_CurrentFolder))
            {
                // A root folder has no parent, so it gets no up entry.
                if (Directory.GetParent(m_CurrentFolder) != null)
                    Items.Add(NavigateUpText);
                foreach (string folder in Directory.GetDirectories(m_CurrentFolder))
                    Items.Add(new DirectoryInfo(folder));
                foreach (string file in Directory.GetFiles(m_CurrentFolder))
                    Items.Add(new FileInfo(file));
            }
            if (Items.Count > 0)
                SelectedIndex = Math.Max(0, Math.Min(Items.Count - 1, selected));
            EndUpdate();
            Invalidate();
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            // Index is -1 when the list is empty; the background and focus rectangle are still
            // drawn.
            if (e.Index >= 0 && e.Index < Items.Count)
            {
                object item = Items[e.Index];
                // Anything that is neither a folder nor a file is the up entry.
                Icon icon = item is DirectoryInfo ? FolderIcon : item is FileInfo ? FileIcon : NavigateUpIcon;
                string text = item is FileSystemInfo ? ((FileSystemInfo)item).Name : item.ToString();
                // With 36-pixel rows the icon is 32 pixels square, inset by 2, and the text starts
                // 40 pixels from the left edge.
                int iconSize = e.Bounds.Height - 4;
                if (icon != null)
                    e.Graphics.DrawIcon(icon, new Rectangle(e.Bounds.X + 2, e.Bounds.Y + 2, iconSize, iconSize));
                TextRenderer.DrawText(e.Graphics, text, e.Font, new Rectangle(e.Bounds.X + iconSize + 8, e.Bounds.Y,
                    e.Bounds.Width - iconSize - 8, e.Bounds.Height), e.ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
            }
            e.DrawFocusRectangle();
        }
    }
}
