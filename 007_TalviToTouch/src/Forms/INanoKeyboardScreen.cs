using TalviTo.Touch.Controls;

namespace TalviTo.Touch.Forms
{
    /// <summary>
    /// Screen supporting management of the nCounter Touch keyboard API.
    /// </summary>
    public interface INanoKeyboardScreen : INanoScreen
    {
        /// <summary>
        /// Return content of entry box.
        /// </summary>
        string GetKeyboardText();

        /// <summary>
        /// Set form that sent user info entry command.
        /// </summary>
        /// <param name="activeForm"></param>
        void SetActiveForm( IKeyboardClient activeForm );

        /// <summary>
        /// Label content of keyboard input box.
        /// </summary>
        /// <param name="sHeader">Prompt for keyboard input.</param>
        /// <param name="sValue">Initial value of input string.</param>
        void SetDisplay( string sHeader, string sValue );

        /// <summary>
        /// Set key layout and behavior based on entry type.
        /// </summary>
        /// <param name="mode">Keyboard input character restriction.</param>
        void SetMode( NanoKeyboardMode mode );

        /// <summary>
        /// Complete keyboard entry population.
        /// </summary>
        /// <param name="sHeader">Prompt for keyboard input.</param>
        /// <param name="sValue">Initial value of input string.</param>
        /// <param name="activeForm">Form to notify of user info entry.</param>
        void SetState( string sHeader, string sValue, IKeyboardClient activeForm );
    }
}

namespace TalviTo.Touch.Controls
{
    /// <summary>
    /// Shared by IKeyboardControl.GetMode and SetMode and by INanoKeyboardScreen.SetMode, so the
    /// keyboard control and its screen work from the same values. Standard is 0 and is what an
    /// unset field holds. A new value here reaches every implementer of both interfaces.
    /// </summary>
    public enum NanoKeyboardMode
    {
        Standard,
        Email,
        Password,
        TextKeysOnly,
    }
}
