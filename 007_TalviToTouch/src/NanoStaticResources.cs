/*
 * Loads each named image once from the embedded NanoStaticResources resources, when the class is
 * first used, and exposes it as a shared field.
 */
using System.Drawing;
using System.Resources;

namespace TalviTo.Touch
{
    /// <summary>
    /// The key, check and scroll button images (NanoStaticResources.resx), loaded once and shared
    /// by every control.
    /// </summary>
    public static class NanoStaticResources
    {
        /// <summary>
        /// Declared first because static fields initialize in textual order. Placed below the image
        /// fields, it would still be null when Load runs.
        /// </summary>
        private static readonly ResourceManager m_Resources = new ResourceManager("TalviTo.Touch.NanoStaticResources", typeof(NanoStaticResources).Assembly);

        /// <summary>
        /// Every control gets the same Image object, so disposing or altering one affects all
        /// controls that show it.
        /// </summary>
        public static readonly Image KeyNormal = Load("KeyNormal");
        public static readonly Image KeyPressed = Load("KeyPressed");
        public static readonly Image KeyPinned = Load("KeyPinned");
        public static readonly Image SpaceNormal = Load("SpaceNormal");
        public static readonly Image SpacePressed = Load("SpacePressed");
        public static readonly Image EnterNormal = Load("EnterNormal");
        public static readonly Image EnterPressed = Load("EnterPressed");
        public static readonly Image CheckNormal = Load("CheckNormal");
        public static readonly Image CheckPressed = Load("CheckPressed");
        public static readonly Image ScrollTop = Load("ScrollTop");
        public static readonly Image ScrollTopSel = Load("ScrollTopSel");
        public static readonly Image ScrollUp = Load("ScrollUp");
        public static readonly Image ScrollUpSel = Load("ScrollUpSel");
        public static readonly Image ScrollDown = Load("ScrollDown");
        public static readonly Image ScrollDownSel = Load("ScrollDownSel");
        public static readonly Image ScrollBottom = Load("ScrollBottom");
        public static readonly Image ScrollBottomSel = Load("ScrollBottomSel");

        private static Image Load(string name)
        {
            // GetObject returns null for a name that is not in the resources, so a missing image
            // becomes a null field rather than an error.
            return (Image)m_Resources.GetObject(name);
        }
    }
}
