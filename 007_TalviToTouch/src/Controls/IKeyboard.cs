using System.Windows.Forms;

namespace TalviTo.Touch.Controls
{

    /// <summary>
    /// Implemented by class which displays the on-screen keyboard.
    /// </summary>
    public interface IKeyboardControl
    {
        /// <summary>
        /// Get/set control displaying keyboard state.
        /// </summary>
        TextBox ActiveTextBox { get; set; }

        /// <summary>
        /// Activate the alpha keyboard.
        /// </summary>
        /// <param name="on">Set to true to activate keyboard.</param>
        void EnableAlphaKeys( bool on );

        /// <summary>
        /// Activate the alternate, uncommon symbol key set.
        /// </summary>
        /// <param name="on">Set to true to activate keyboard.</param>
        void EnableAltKeys( bool on );

        /// <summary>
        /// Activate the number keys.
        /// </summary>
        /// <param name="on">Set to true to activate keyboard.</param>
        void EnableNumKeys( bool on );

        /// <summary>
        /// Make number keys the only active keys.
        /// </summary>
        void EnableNumKeysOnly();

        /// <summary>
        /// Reset keys to all active.
        /// </summary>
        void ResetKeys();

        /// <summary>
        /// Get keyboard text entry mode.
        /// </summary>
        /// <returns> Keyboard entry mode type </returns>
        NanoKeyboardMode GetMode();

        /// <summary>
        /// Set keyboard text entry mode.
        /// </summary>
        /// <param name="mode"> Keyboard entry mode input type </param>
        void SetMode( NanoKeyboardMode mode );
    }

    /// <summary>
    /// Implemented by forms which use the NanoKeyboard control.
    /// </summary>
    public interface IKeyboardClient
    {
        /// <summary>
        /// Captures key delivery to keyboard client.
        /// </summary>
        /// <param name="bAssign">Set to true when sValue should be assigned to control.</param>
        /// <param name="sValue">Value that should be assigned if bAssign is true.</param>
        void HandleNav( bool bAssign, string sValue );
    }
}
