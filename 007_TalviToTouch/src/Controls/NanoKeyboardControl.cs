using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using System.ComponentModel;

namespace TalviTo.Touch.Controls
{
  /// <summary>
  /// The nCounter virtual keyboard control object.
  /// </summary>
  /// <seealso cref="System.Windows.Forms.UserControl" />
  [ToolboxItem(true)]
  public class NanoKeyboardControl : UserControl, IKeyboardControl 
  {
    #region Fields (11) 

    /// <summary>
    /// To track whether to cap all alpha keys, or toggle their casing, upon CAPS key click
    /// </summary>
    private bool m_CapAlphaKeysOnClick = true;

    /// <summary>
    /// The character keys
    /// </summary>
    private NanoKeyButton[][] m_CharKeys;

    /// <summary>
    /// The currently active text box
    /// </summary>
    private TextBox m_ActiveTextBox;

    /// <summary>
    /// To track all alpha keys defined in the form
    /// </summary>
    private List<NanoKeyButton> m_AlphaKeys;

    /// <summary>
    /// To track all alt character keys defined in the form
    /// </summary>
    private List<NanoKeyButton> m_AltKeys;

    /// <summary>
    /// To track all numeric keys defined in the form
    /// </summary>
    private List<NanoKeyButton> m_NumKeys;

    /// <summary>
    /// To track whether the alt keys are toggled on
    /// </summary>
    private bool m_IsAltOn;

    /// <summary>
    /// To track whether the capital alpha keys are toggled on
    /// </summary>
    private bool m_IsCapOn;

    /// <summary>
    /// The keyboard mode
    /// </summary>
    private NanoKeyboardMode m_Mode;

    #endregion Fields 

    #region Constructors (1) 

    /// <summary>
    /// Initializes a new instance of the <see cref="NanoKeyboardControl"/> class.
    /// </summary>
    public NanoKeyboardControl() 
    {
      InitializeComponent();
      // LayoutKeys must run after InitializeComponent, which creates the special keys it positions
      // and styles. It must also run before the Collect calls below, because it builds m_CharKeys
      // through InitKeyArray and they index into it.
      LayoutKeys();

      m_ActiveTextBox = null;
      // These lists must exist before the Collect calls, which only append to them.
      m_AlphaKeys = new List<NanoKeyButton>();
      m_AltKeys = new List<NanoKeyButton>();
      m_NumKeys = new List<NanoKeyButton>();
      m_IsAltOn = false;
      m_IsCapOn = false;
      m_Mode = NanoKeyboardMode.Standard;

      // Caps and alt are toggles. With AutoRecoil off, a key's mouse-up restores the pinned image
      // rather than the normal one while it is pinned.
      altBtn.AutoRecoil = false;
      capsBtn.AutoRecoil = false;

      CollectAlphaKeys();
      CollectAltKeys();
      CollectNumKeys();

      // When faces are not recased on each caps click, the alpha faces stay uppercase.
      // charBtn_Click then lowercases the typed letter unless caps is on.
      if( ! m_CapAlphaKeysOnClick )
        CapAlphaKeys(true);
    }

    #endregion Constructors 

    #region Properties (2) 

    /// <summary>
    /// Gets or sets the active text box.
    /// </summary>
    /// <value>The text box of focus.</value>
    public TextBox ActiveTextBox 
    {
      get { return m_ActiveTextBox; }
      set { m_ActiveTextBox = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [capitalize alpha keys on each click].
    /// </summary>
    /// <value><c>true</c> if [cap alpha keys on click]; otherwise, <c>false</c>.</value>
    [Category("Behavior")]
    public bool CapAlphaKeysOnClick 
    {
      get { return m_CapAlphaKeysOnClick; }
      // Faces stay uppercase while they are not recased on each click, as the constructor sets
      // them for that mode; set later (as a form's designer code does), they are recased here.
      set { m_CapAlphaKeysOnClick = value; CapAlphaKeys(!value || m_IsCapOn); }
    }

    #endregion Properties 
 
    #region Methods (14) 

    /// <summary>
    /// Enables or disables all alpha keys.
    /// </summary>
    /// <param name="on">if set to <c>true</c> then alpha keys are enabled, otherwise disabled.</param>
    public void EnableAlphaKeys( bool on )
    {
      foreach (NanoKeyButton key in m_AlphaKeys)
      {
        if( key.UserInteractive != on ) 
          key.UserInteractive = on;
      }
      
      // Caps is only switched on here. Disabling the alpha keys leaves its state as it was.
      if( on )
        capsBtn.UserInteractive = true;
      
      // Space follows the alpha keys through Enabled rather than UserInteractive.
      spaceBtn.Enabled = on;
    }

    /// <summary>
    /// Enables or disables all alt character keys.
    /// </summary>
    /// <param name="on">if set to <c>true</c> then alt keys are enabled, otherwise disabled.</param>
    public void EnableAltKeys( bool on ) 
    {
      // The alt keys are all of row 0 plus the plus-minus key, so this also switches the digit
      // keys.
      foreach (NanoKeyButton key in m_AltKeys) 
      {
        if( key.UserInteractive != on ) 
          key.UserInteractive = on;
      }

      if( on )
        altBtn.UserInteractive = true;
      else
      {
        // Alt mode is left before disabling, so the keys do not keep showing their alt faces with
        // no way to toggle back.
        if( m_IsAltOn )
        {
          altBtn.Text = "123";
          ToggleAltKeys(false);
        }
        altBtn.UserInteractive = false;
      }
    }

    /// <summary>
    /// Enables only the alpha numeric keys.
    /// </summary>
    /// <param name="on">if set to <c>true</c> then num keys are enabled, otherwise disabled.</param>
    public void EnableNumKeys( bool on ) 
    {
      // The numeric keys are a subset of the alt keys (row 0). Whichever of EnableAltKeys and
      // EnableNumKeys runs last decides their state.
      foreach (NanoKeyButton key in m_NumKeys) 
      {
        if( key.UserInteractive != on ) 
          key.UserInteractive = on;
      }
    }

    /// <summary>
    /// Enables only the numeric keys, disabling Caps, Alt and the clear key.
    /// </summary>
    public void EnableNumKeysOnly() 
    {
      EnableAlphaKeys(false);
      EnableAltKeys(false);
      // Order matters: EnableAltKeys(false) also disables the row 0 digits, so this call must come
      // after it to turn them back on.
      EnableNumKeys(true);
    }

    /// <summary>
    /// Resets all keys to default settings.
    /// </summary>
    public void ResetKeys() 
    {
      // enable all keys
      EnableAlphaKeys(true);
      EnableAltKeys(true);
      EnableNumKeys(true);

      // set Alt to off
      if( m_IsAltOn ) 
      {
        ToggleAltKeys(false);
        altBtn.Text = "alt";
      }

      // set Caps to off
      if( m_CapAlphaKeysOnClick )
        CapAlphaKeys(false);

      // The flag is cleared in both caps modes. In the non-recasing mode the faces stay uppercase
      // and only this flag governs case.
      m_IsCapOn = false;
    }


    /// <summary>
    /// Gets the keyboard mode.
    /// </summary>
    /// <returns>The current keyboard mode.</returns>
    public NanoKeyboardMode GetMode() 
    {
      return m_Mode;
    }


    /// <summary>
    /// Sets the keyboard mode.
    /// </summary>
    /// <param name="mode">The mode.</param>
    public void SetMode(NanoKeyboardMode mode) 
    {
      m_Mode = mode;

      // Only keys 1, 4 and 8 change with the mode. An empty AltText makes that key type nothing
      // while alt is on, because InsertSelectedText ignores empty text. A mode not listed keeps
      // the current alt texts but still resets the keys.
      switch (mode) 
      {
        case NanoKeyboardMode.Standard:
          // Keyboard alt keys
          SetAltTextNum1( string.Empty );
          SetAltTextNum4( string.Empty );
          SetAltTextNum8( string.Empty );
          break;
        case NanoKeyboardMode.Email:
          // Keyboard alt keys
          SetAltTextNum1( string.Empty );
          SetAltTextNum4( "$" );
          SetAltTextNum8( "." );
          break;
        case NanoKeyboardMode.Password:
          // Keyboard alt keys
          SetAltTextNum1( "!" );
          SetAltTextNum4( "$" );
          SetAltTextNum8( "." );
          break;
      }
      // Resetting re-enables every key and turns alt and caps off, so a mode change never keeps
      // the previous toggles.
      ResetKeys();
    }

    /// <summary>
    /// In response to the Caps key being pressed, either changes all to alpha keys to uppercase, or changes all alpha keys 
    /// to lowercase when Caps is pressed a second time.
    /// </summary>
    /// <param name="toUpper">if set to <c>true</c> then keys are changed to uppercase, otherwise to lowercase.</param>
    private void CapAlphaKeys(bool toUpper) 
    {
      foreach (NanoKeyButton key in m_AlphaKeys) 
      {
        if (toUpper) key.Text = key.Text.ToUpper();
        else key.Text = key.Text.ToLower();
      }
    }


    /// <summary>
    /// Collects the alpha keys for easier enabling/disabling.
    /// </summary>
    private void CollectAlphaKeys() 
    {
      // i = 1; to skip numbers
      for( int i = 1; i < m_CharKeys.GetLength(0); i++ ) 
      {
        // Rows 1, 2 and 3 give 10 + 9 + 7 = 26 letter keys.
        for( int j = 0; j < m_CharKeys[i].GetLength(0); j++ ) 
        {
          m_AlphaKeys.Add( m_CharKeys[i][j] );
        }
      }
    }


    /// <summary>
    /// Collects the alt character keys for easier enabling/disabling.
    /// </summary>
    private void CollectAltKeys() 
    {
      // Row 0 is both the digit row and the alt symbol row. With the plus-minus key that makes 11
      // alt keys.
      int i = 0;
      for( int j = 0; j < m_CharKeys[ i ].GetLength( 0 ); j++ ) 
      {
        m_AltKeys.Add( m_CharKeys[ i ][ j ] );
      }

      // The plus-minus key is not in m_CharKeys, so it is added separately.
      m_AltKeys.Add(plusMinusBtn);
    }


    /// <summary>
    /// Collects the numeric keys for easier enabling/disabling.
    /// </summary>
    private void CollectNumKeys() 
    {
      int i = 0;
      for( int j = 0; j < m_CharKeys[ i ].GetLength( 0 ); j++ ) 
      {
        m_NumKeys.Add( m_CharKeys[ i ][ j ] );
      }
    }


    /// <summary>
    /// Gets the period key.
    /// </summary>
    /// <returns>NanoKeyButton.</returns>
    private NanoKeyButton GetPeriodKey() 
    {
      // Index 7 of row 0 is the "8" key, whose alt text is "." in email and password modes.
      return m_CharKeys[0][7];
    }


    /// <summary>
    /// Gets the underscore key.
    /// </summary>
    /// <returns>NanoKeyButton.</returns>
    private NanoKeyButton GetUnderScoreKey() 
    {
      // Index 3 of row 0 is the "4" key, the same key SetAltTextNum4 writes to.
      return m_CharKeys[0][3];
    }


    /// <summary>
    /// Initializes the key array.
    /// </summary>
    private void InitKeyArray() 
    {
      // Numbers on the first row
      m_CharKeys = new NanoKeyButton[4][];
      // Row lengths 10, 10, 9 and 7 give 36 keys. The fixed indices in GetPeriodKey,
      // GetUnderScoreKey and the SetAltTextNum methods depend on this layout. So does the row
      // split assumed by the Collect methods.
      m_CharKeys[0] = new NanoKeyButton[10];
      m_CharKeys[1] = new NanoKeyButton[10];
      m_CharKeys[2] = new NanoKeyButton[9];
      m_CharKeys[3] = new NanoKeyButton[7];

      // Each key is (face text, alt text). Keys 1, 4 and 8 start with empty alt text, and SetMode
      // fills them per mode.
      m_CharKeys[0][0] = new NanoKeyButton("1", string.Empty);
      m_CharKeys[0][1] = new NanoKeyButton("2", "@");
      m_CharKeys[0][2] = new NanoKeyButton("3", "#");
      m_CharKeys[0][3] = new NanoKeyButton("4", string.Empty);
      m_CharKeys[0][4] = new NanoKeyButton("5", "%");
      m_CharKeys[0][5] = new NanoKeyButton("6", "_");
      m_CharKeys[0][6] = new NanoKeyButton("7", "&");
      m_CharKeys[0][7] = new NanoKeyButton("8", string.Empty);
      m_CharKeys[0][8] = new NanoKeyButton("9", "(");
      m_CharKeys[0][9] = new NanoKeyButton("0", ")");

      m_CharKeys[1][0] = new NanoKeyButton("q", string.Empty);
      m_CharKeys[1][1] = new NanoKeyButton("w", string.Empty);
      m_CharKeys[1][2] = new NanoKeyButton("e", string.Empty);
      m_CharKeys[1][3] = new NanoKeyButton("r", string.Empty);
      m_CharKeys[1][4] = new NanoKeyButton("t", string.Empty);
      m_CharKeys[1][5] = new NanoKeyButton("y", string.Empty);
      m_CharKeys[1][6] = new NanoKeyButton("u", string.Empty);
      m_CharKeys[1][7] = new NanoKeyButton("i", string.Empty);
      m_CharKeys[1][8] = new NanoKeyButton("o", string.Empty);
      m_CharKeys[1][9] = new NanoKeyButton("p", string.Empty);

      m_CharKeys[2][0] = new NanoKeyButton("a", string.Empty);
      m_CharKeys[2][1] = new NanoKeyButton("s", string.Empty);
      m_CharKeys[2][2] = new NanoKeyButton("d", string.Empty);
      m_CharKeys[2][3] = new NanoKeyButton("f", string.Empty);
      m_CharKeys[2][4] = new NanoKeyButton("g", string.Empty);
      m_CharKeys[2][5] = new NanoKeyButton("h", string.Empty);
      m_CharKeys[2][6] = new NanoKeyButton("j", string.Empty);
      m_CharKeys[2][7] = new NanoKeyButton("k", string.Empty);
      m_CharKeys[2][8] = new NanoKeyButton("l", string.Empty);

      m_CharKeys[3][0] = new NanoKeyButton("z", string.Empty);
      m_CharKeys[3][1] = new NanoKeyButton("x", string.Empty);
      m_CharKeys[3][2] = new NanoKeyButton("c", string.Empty);
      m_CharKeys[3][3] = new NanoKeyButton("v", string.Empty);
      m_CharKeys[3][4] = new NanoKeyButton("b", string.Empty);
      m_CharKeys[3][5] = new NanoKeyButton("n", string.Empty);
      m_CharKeys[3][6] = new NanoKeyButton("m", string.Empty);
    }


    /// <summary>
    /// Inserts the selected text.
    /// </summary>
    /// <param name="newText">The new text.</param>
    private void InsertSelectedText( string newText ) 
    {
      // Returning early means an alt press on a key with no alt text leaves the box unchanged.
      if( string.IsNullOrEmpty( newText ) ) 
        return;

      try 
      {
        string text = m_ActiveTextBox.Text;
        int selectStart = m_ActiveTextBox.SelectionStart; 
        int selectLength = m_ActiveTextBox.SelectionLength; 

        // With no selection, text is inserted at the caret. Example: "abc" with caret 1 and "X"
        // gives "aXbc" with caret 2.
        if( selectLength <= 0 ) 
        {
          text = text.Insert(selectStart, newText);
          m_ActiveTextBox.Text = text;
          selectStart += newText.Length;
          // Assigning Text resets the caret, so it is put back just after the inserted text.
          m_ActiveTextBox.SelectionStart = selectStart;
        } 
        else if( selectStart >= 0 ) 
        {
          // A selection is replaced. Example: "abcd" with start 1, length 2 and "X" gives "aXd"
          // with caret 2.
          text = text.Remove(selectStart, selectLength);
          text = text.Insert(selectStart, newText);
          m_ActiveTextBox.Text = text;
          selectStart += newText.Length;
          m_ActiveTextBox.SelectionStart = selectStart;
        }
      } 
      catch( Exception ex ) 
      {
        // Debug.WriteLine is compiled out of release builds, so there a failure passes without any
        // trace.
        Debug.WriteLine( ex.Message );
      }
    }


    /// <summary>
    /// Lays out the keyboard's keys.
    /// </summary>
    private void LayoutKeys() 
    {
      this.SuspendLayout();

      var fontlabel = "Lexend";
      var keySize = new Size( NanoKeyButton.KEY_WIDTH, NanoKeyButton.KEY_HEIGHT );
      int tabIndex = 0;

      Point[] firstKeyPos = new Point[4];
      firstKeyPos[0] = new Point( 6, 1 );
      firstKeyPos[1] = new Point( 16 + firstKeyPos[0].X, firstKeyPos[0].Y + keySize.Height );
      firstKeyPos[2] = new Point( 23 + firstKeyPos[1].X, firstKeyPos[1].Y + keySize.Height );
      // Rows step right like a physical keyboard. With 61-pixel keys the row origins are (6, 1),
      // (22, 62), (45, 123) and (71, 184); 3 * 61 / 4 is integer division, 183 / 4 = 45.
      firstKeyPos[3] = new Point( 4 + firstKeyPos[1].X + 3 * keySize.Width / 4, firstKeyPos[2].Y + keySize.Height );

      // The key array must exist before the period and underscore keys are fetched below.
      InitKeyArray();

      NanoKeyButton periodKey = GetPeriodKey();
      // Gives these two alt labels a regular Lexend face at the key's size, replacing the bold alt
      // font set in NanoKeyButton.
      periodKey.SetAltFont(new Font(fontlabel, periodKey.Font.Size));
      NanoKeyButton underScoreKey = GetUnderScoreKey();
      underScoreKey.SetAltFont(new Font(fontlabel, underScoreKey.Font.Size));

      for( int row = 0; row < m_CharKeys.GetLength(0); row++ ) 
      {
        Point pos = firstKeyPos[ row ];
        for( int col = 0; col < m_CharKeys[row].GetLength(0); col++ ) 
        {
          NanoKeyButton key = m_CharKeys[row][ col ];
          // Keys in a row sit edge to edge: column c starts c * 61 pixels right of the row origin,
          // so row 0 spans x 6 to 616.
          key.Location = new Point( pos.X + (col * keySize.Width), pos.Y );
          // Character keys take tab indices 0 to 35 in reading order.
          key.TabIndex = tabIndex++;
          key.Click += new EventHandler( charBtn_Click );
          Controls.Add( key );

          if (row == 0)
          {
            // Digits are bold. ToggleAltFont later swaps this font onto the alt label and back.
            key.Font = new Font(key.Font, FontStyle.Bold);
          }
        }
      }

      // Plus-minus types through charBtn_Click like a character key: "-" normally, "+" while alt
      // is on.
      plusMinusBtn.Click += new EventHandler(charBtn_Click);
      plusMinusBtn.Font = new Font(fontlabel, plusMinusBtn.Font.Size);
      // The alt font equals the face font, so toggling alt on this key swaps only colours.
      plusMinusBtn.SetAltFont(plusMinusBtn.Font);

      // Caps sits one key left of row 3 and enter just after its seventh key. With the row at x
      // 71, caps lands at 10 and enter at 498, overriding the positions set in
      // InitializeComponent.
      capsBtn.Location = new Point( firstKeyPos[3].X - keySize.Width, firstKeyPos[3].Y );
      enterBtn.Location = new Point( firstKeyPos[3].X + (7 * keySize.Width), firstKeyPos[3].Y );

      altBtn.SetSpecialText( );
      capsBtn.SetSpecialText( );
      // SetAltSym replaces the AltText of these keys with a symbol in dark grey.
      capsBtn.SetAltSym(new Font("Lexend", 12), "↑");
      clearBtn.SetSpecialText( );
      clearBtn.SetAltSym(new Font("Lexend", 12), "✘");
      backspaceBtn.SetSpecialText( );
      backspaceBtn.SetAltSym( new Font("Lexend", 12), "←" );

      ResumeLayout(false);
    }

    /// <summary>
    /// Removes the selected text.
    /// </summary>
    private void RemoveSelectedText() 
    {
      // Requires ActiveTextBox to be set, since this read is outside the try.
      string text = m_ActiveTextBox.Text;
      if (string.IsNullOrEmpty(text)) return;

      int selectStart = -1; 
      int selectLength = 1; 
      
      try 
      {
        selectStart = m_ActiveTextBox.SelectionStart; 
        selectLength = m_ActiveTextBox.SelectionLength; 

        // With no selection, the one character before the caret is deleted. Example: "abc" with
        // caret 2 becomes "ac" with caret 1. At caret 0 the start becomes -1 and nothing is
        // removed.
        if( selectLength <= 0 ) { selectStart--; selectLength = 1; }
        
        if( selectStart >= 0 ) 
        {
          // With a selection, the selected text is removed and the caret stays where the selection
          // began.
          text = text.Remove(selectStart, selectLength);
          m_ActiveTextBox.Text = text; 
          m_ActiveTextBox.SelectionStart = selectStart;
        }
      } 
      catch( Exception ex ) 
      {
        Debug.WriteLine( ex.Message );
      }
    }


    /// <summary>
    /// Sets the alt text for key '1'.
    /// </summary>
    /// <param name="altText">The alt text.</param>
    private void SetAltTextNum1(string altText) 
    {
      m_CharKeys[0][0].AltText = altText;
    }

    /// <summary>
    /// Sets the alt text for key '4'.
    /// </summary>
    /// <param name="altText">The alt text.</param>
    private void SetAltTextNum4(string altText) 
    {
      m_CharKeys[0][3].AltText = altText;
    }

    /// <summary>
    /// Sets the alt text for key '8'.
    /// </summary>
    /// <param name="altText">The alt text.</param>
    private void SetAltTextNum8(string altText) 
    {
      m_CharKeys[0][7].AltText = altText;
    }


    /// <summary>
    /// Toggles the alt keys.
    /// </summary>
    /// <param name="toAlt">if set to <c>true</c> toggle Alt keys on, otherwise off.</param>
    private void ToggleAltKeys(bool toAlt) 
    {
      // ToggleAltFont is a swap, so toggling to a state already held would swap the faces back.
      // That would leave them out of step with m_IsAltOn.
      if (m_IsAltOn == toAlt)
        return;

      foreach (NanoKeyButton key in m_AltKeys) 
      {
        key.ToggleAltFont();
      }

      // While alt is on, the button shows "123" as the way back.
      altBtn.Text = (toAlt) ? "123" : "alt";
      m_IsAltOn = toAlt;
    }

    #endregion Methods 

    #region Events (2) 

    /// <summary>
    /// Occurs when [enter button clicked].
    /// </summary>
    public event EventHandler EnterClick;

    /// <summary>
    /// Raises the <see cref="EnterClick"/> event.
    /// </summary>
    private void OnEnterClick()
    {
	    if (EnterClick != null)
		    EnterClick(this, new EventArgs());
    }

    #endregion Events 

    #region Control Event Handlers (6) 

    /// <summary>
    /// Handles the Click event of the enterBtn control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void enterBtn_Click(object sender, EventArgs e) 
    {
      OnEnterClick();
    }
    
    
    /// <summary>
    /// Handles the Click event of the altBtn control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void altBtn_Click(object sender, EventArgs e) 
    {
      if( ! altBtn.UserInteractive )
        return;

      ToggleAltKeys(!m_IsAltOn);
    }
    

    /// <summary>
    /// Handles the Click event of the backspaceBtn control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void backspaceBtn_Click(object sender, EventArgs e) 
    {
      // These checks run before RemoveSelectedText, which reads the box outside its try.
      if (m_ActiveTextBox == null) return;
      if (string.IsNullOrEmpty(m_ActiveTextBox.Text)) return;
      
      RemoveSelectedText();      
    }

    
    /// <summary>
    /// Handles the Click event of the capsBtn control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void capsBtn_Click(object sender, EventArgs e) 
    {
      if( ! capsBtn.UserInteractive )
        return;

      // The flag flips in both modes, but key faces are recased only when CapAlphaKeysOnClick is
      // set.
      m_IsCapOn = ! m_IsCapOn;
      if( m_CapAlphaKeysOnClick )
        CapAlphaKeys(m_IsCapOn);
    }

    
    /// <summary>
    /// Handles the Click event of the alpha and numeric keys.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void charBtn_Click(object sender, EventArgs e) 
    {
      // Only NanoKeyButton instances are wired to this handler, so the cast holds.
      NanoKeyButton charBtn = (NanoKeyButton) sender;
      if ( m_ActiveTextBox == null) return;

      string newText;

      // Alt is one-shot: a key press types the key's AltText and turns alt off. This applies to
      // letters too, and an empty AltText types nothing.
      if (m_IsAltOn)
      {
        newText = charBtn.AltText;
        ToggleAltKeys(false);
        altBtn.Text = "alt";
      }
      else if (m_CapAlphaKeysOnClick)
      {
        // Faces already carry the case set by CapAlphaKeys.
        newText = charBtn.Text;
      }
      else
      {
        // In this mode faces stay uppercase, so the typed letter is lowered unless caps is on.
        newText = m_IsCapOn ? charBtn.Text : charBtn.Text.ToLower();
      }

      InsertSelectedText(newText);
    }


    /// <summary>
    /// Handles the Click event of the clearBtn control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void clearBtn_Click(object sender, EventArgs e) 
    {
      // Clears the whole box, whatever is selected.
      if (m_ActiveTextBox != null)
        m_ActiveTextBox.Clear();
    }


    /// <summary>
    /// Handles the Click event of the spaceBtn control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void spaceBtn_Click(object sender, EventArgs e) 
    {
      if (m_ActiveTextBox == null) return;

      InsertSelectedText(" ");
    }

    #endregion Control Event Handlers 

    #region Component Designer generated code

    private IContainer components;
    private NanoSpaceKey spaceBtn;
    private NanoEnterKey enterBtn;
    private NanoKeyButton altBtn;
    private NanoKeyButton capsBtn;
    private NanoKeyButton clearBtn;
    private NanoKeyButton backspaceBtn;
    private NanoKeyButton plusMinusBtn;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support.
    /// </summary>
    private void InitializeComponent()
    {
      this.enterBtn = new NanoEnterKey();
      this.clearBtn = new NanoKeyButton();
      this.spaceBtn = new NanoSpaceKey();
      this.backspaceBtn = new NanoKeyButton();
      this.altBtn = new NanoKeyButton();
      this.capsBtn = new NanoKeyButton();
      this.plusMinusBtn = new NanoKeyButton();
      this.SuspendLayout();
      // 
      // enterBtn
      // 
      this.enterBtn.Location = new Point(517, 184);
      this.enterBtn.Name = "enterBtn";
      this.enterBtn.TabIndex = 83;
      this.enterBtn.Text = "enter";
      this.enterBtn.Click += new EventHandler(this.enterBtn_Click);
      // 
      // clearBtn
      // 
      this.clearBtn.AltText = "x";
      this.clearBtn.AutoRecoil = true;
      this.clearBtn.Location = new Point(42, 245);
      this.clearBtn.Name = "clearBtn";
      this.clearBtn.TabIndex = 85;
      this.clearBtn.Text = "clear";
      this.clearBtn.UserInteractive = true;
      this.clearBtn.Click += new EventHandler(this.clearBtn_Click);
      // 
      // spaceBtn
      // 
      this.spaceBtn.Location = new Point(164, 245);
      this.spaceBtn.Name = "spaceBtn";
      this.spaceBtn.TabIndex = 86;
      this.spaceBtn.DoubleClick += new EventHandler(this.spaceBtn_Click);
      this.spaceBtn.Click += new EventHandler(this.spaceBtn_Click);
      // 
      // backspaceBtn
      // 
      this.backspaceBtn.AltText = "<";
      this.backspaceBtn.AutoRecoil = true;
      this.backspaceBtn.Location = new Point(484, 245);
      this.backspaceBtn.Name = "backspaceBtn";
      this.backspaceBtn.TabIndex = 87;
      this.backspaceBtn.Text = "del";
      this.backspaceBtn.UserInteractive = true;
      this.backspaceBtn.DoubleClick += new EventHandler(this.backspaceBtn_Click);
      this.backspaceBtn.Click += new EventHandler(this.backspaceBtn_Click);
      // 
      // altBtn
      // 
      this.altBtn.AltText = "";
      this.altBtn.AutoRecoil = true;
      this.altBtn.Location = new Point(103, 245);
      this.altBtn.Name = "altBtn";
      this.altBtn.TabIndex = 50;
      this.altBtn.Text = "alt";
      this.altBtn.UserInteractive = true;
      this.altBtn.Click += new EventHandler(this.altBtn_Click);
      // 
      // capsBtn
      // 
      this.capsBtn.AltText = "^";
      this.capsBtn.AutoRecoil = true;
      this.capsBtn.Location = new Point(27, 184);
      this.capsBtn.Name = "capsBtn";
      this.capsBtn.TabIndex = 56;
      this.capsBtn.Text = "caps";
      this.capsBtn.UserInteractive = true;
      this.capsBtn.Click += new EventHandler(this.capsBtn_Click);
      // 
      // plusMinusBtn
      // 
      this.plusMinusBtn.AltText = "+";
      this.plusMinusBtn.AutoRecoil = true;
      this.plusMinusBtn.Location = new Point(545, 245);
      this.plusMinusBtn.Name = "plusMinusBtn";
      this.plusMinusBtn.TabIndex = 88;
      this.plusMinusBtn.Text = "-";
      this.plusMinusBtn.UserInteractive = true;
      // 
      // NanoKeyboardControl
      // 
      this.AutoScaleMode = AutoScaleMode.None;
      this.BackColor = Color.White;
      this.Controls.Add(this.plusMinusBtn);
      this.Controls.Add(this.enterBtn);
      this.Controls.Add(this.clearBtn);
      this.Controls.Add(this.spaceBtn);
      this.Controls.Add(this.backspaceBtn);
      this.Controls.Add(this.altBtn);
      this.Controls.Add(this.capsBtn);
      this.Name = "NanoKeyboardControl";
      this.Size = new Size(640, 307);
      this.ResumeLayout(false);
    }

    #endregion
  }
}
