/*
 * Enumerates images for the head, up, down and tail scroll buttons.
 */
using System.Windows.Forms;
using TalviTo.Touch;

namespace TalviTo.Touch.Controls
{
    public enum NanoScrollButtonImage
    {
        Head,
        Up,
        Down,
        Tail,
    }
}
