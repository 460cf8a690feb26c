/*
 * Defines the show, hide and disposal members that screens implement.
 */
using System.Windows.Forms;
using TalviTo.Touch;

namespace TalviTo.Touch.Controls
{
    public interface INanoScreen
    {
        bool IsDisposed { get; }
        void Dispose();
        void Hide();
        void Show();
    }
}
