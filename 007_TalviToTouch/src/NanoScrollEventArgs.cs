using System;

namespace TalviTo.Touch
{
    /// <summary>
    /// Which way and how far a list is to scroll.
    /// </summary>
    public class NanoScrollEventArgs : EventArgs
    {
        public NanoScrollEventArgs(NanoScrollDirection direction, NanoScrollAmount amount)
        {
            Direction = direction;
            Amount = amount;
        }

        public NanoScrollDirection Direction { get; private set; }

        public NanoScrollAmount Amount { get; private set; }
    }
}
