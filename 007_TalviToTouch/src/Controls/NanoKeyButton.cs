using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace TalviTo.Touch.Controls
{
  /// <summary>
  /// The nCounter virtual keyboard key control button.
  /// </summary>
  /// <seealso cref="System.Windows.Forms.Label" />
  [Designer(typeof(NanoKeyButtonDesigner))]
  public class NanoKeyButton : Label
  {
    #region Fields (10)

    /// <summary>
    /// The width of each key button.
    /// </summary>
    public static int KEY_WIDTH = 61;
    /// <summary>
    /// The height of each key button.
    /// </summary>
    public static int KEY_HEIGHT = 61;

    /// <summary>
    /// The alt label offset from the indicator symbol.
    /// </summary>
    public static int ALT_OFFSET = 1;
    /// <summary>
    /// The text label's offset position.
    /// </summary>
    public static int TEXT_OFFSET = 9;

    /// <summary>
    /// The default text color of the standard text. 
    /// </summary>
    public static Color StdTextDefaultForeColor = TalviTo.Touch.Properties.Settings.Default.ForeColorLabelTitle;

    /// <summary>
    /// The default text color for alt text.
    /// </summary>
    public static Color AltTextDefaultForeColor = Color.FromArgb(163, 166, 169);

    /// <summary>
    /// The standard text color for pinned keys text.
    /// </summary>
    private Color m_StdTextPinnedForeColor = Color.FromArgb(163, 166, 169);

    /// <summary>
    /// To track whether to key is pinned (held down), similar to a Caps Lock or Alt key.
    /// </summary>
    private bool m_IsPinned;

    /// <summary>
    /// The whether the key button automatically recoils after releasing from click
    /// </summary>
    private bool m_AutoRecoil;

    /// <summary>
    /// The whether the key button is interactive with user
    /// </summary>
    private bool m_UserInteractive;

    #endregion Fields

    #region Constructors (2)

    /// <summary>
    /// Initializes a new instance of the <see cref="NanoKeyButton"/> class.
    /// </summary>
    public NanoKeyButton()
    {
      // This must run first, because AltText writes through to altLabel, which InitializeComponent
      // creates.
      InitializeComponent();

      // default settings      
      AltText = "";
      Text = "";
      m_IsPinned = false;
      m_AutoRecoil = true;
      m_UserInteractive = true;
      BackgroundImage = NanoStaticResources.KeyNormal;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="NanoKeyButton"/> class.
    /// </summary>
    /// <param name="stdText">Defines standard text to be shown.</param>
    /// <param name="altText">Defines the altenative text to be shown.</param>
    public NanoKeyButton(string stdText, string altText)
    {
      // Same order as the default constructor: altLabel must exist before AltText is set.
      InitializeComponent();

      // default settings      
      AltText = altText;
      Text = stdText;
      m_IsPinned = false;
      m_AutoRecoil = true;
      m_UserInteractive = true;
      BackgroundImage = NanoStaticResources.KeyNormal;
    }

    #endregion Constructors

    #region Properties (4)

    /// <summary>
    /// Gets or sets the alt text.
    /// </summary>
    /// <value>The alt text.</value>
    public string AltText  
    {
      // There is no field of its own. The alt text lives only in the child label, so setting it
      // changes the display at once.
      get { return altLabel.Text; }
      set { altLabel.Text = value; }
    }

    /// <summary>
    /// Gets or sets the automatic recoil after key release.
    /// </summary>
    /// <value><c>true</c> if this instance is automatic recoil; otherwise, <c>false</c>.</value>
    public bool AutoRecoil
    {
      get { return m_AutoRecoil; }
      set { m_AutoRecoil = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [user interactive].
    /// </summary>
    /// <value><c>true</c> if [user interactive]; otherwise, <c>false</c>.</value>
    public bool UserInteractive
    {
      // OnBaseClick and the mouse handlers check this flag. When it is false, clicks are swallowed
      // and no pressed image is shown, but Enabled and the key's look stay as they are.
      get { return m_UserInteractive; }
      set { m_UserInteractive = value; }
    }

    #endregion Properties

    #region Methods (14)

    /// <summary>
    /// Raises the <see cref="E:System.Windows.Forms.Control.DoubleClick" /> event.
    /// </summary>
    /// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
    protected override void OnDoubleClick(System.EventArgs e)
    {
      // A quick second tap arrives as a double-click, and forwarding it as a click makes each tap
      // count. base.OnDoubleClick is not called, so the DoubleClick event itself is not raised.
      OnBaseClick(this, e);
    }


    /// <summary>
    /// Raises the <see cref="E:System.Windows.Forms.Control.Click" /> event.
    /// </summary>
    /// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
    protected override void OnClick(System.EventArgs e)
    {
      // Routed through OnBaseClick so UserInteractive gates the Click event.
      OnBaseClick(this, e);
    }


    /// <summary>
    /// Sets the alternative font of this instance.
    /// </summary>
    /// <param name="font">The font.</param>
    public void SetAltFont(Font font)
    {
      altLabel.Font = font;
    }


    /// <summary>
    /// Sets the alternative font and text of this instance.
    /// </summary>
    /// <param name="font">The font.</param>
    /// <param name="sym">The symbol text.</param>
    public void SetAltSym(Font font, string sym)
    {
      altLabel.Font = font;
      altLabel.Text = sym;
      altLabel.ForeColor = Color.DarkGray;
    }


    /// <summary>
    /// Sets the special text.
    /// </summary>
    /// <param name="key">The key.</param>
    public static void SetSpecialText(Label key)
    {
      // Used for the caps, alt, clear and del keys. It gives a bottom-centred caption with
      // TEXT_OFFSET (9 px) bottom padding instead of the bottom-right default, in the font from
      // settings.
      key.TextAlign = ContentAlignment.BottomCenter;
      key.Padding = new Padding(2, 0, 0, TEXT_OFFSET);
      key.Font = TalviTo.Touch.Properties.Settings.Default.FontLabelMediumBold;
    }


    /// <summary>
    /// Sets the special text.
    /// </summary>
    public void SetSpecialText()
    {
      SetSpecialText(this);
    }

    
    /// <summary>
    /// Toggles the alternative text color.
    /// </summary>
    public void ToggleAltColor()
    {
      // This is a swap, so two calls restore the original colours.
      Color tempColor = altLabel.ForeColor;
      altLabel.ForeColor = ForeColor;
      ForeColor = tempColor;
    }

    
    /// <summary>
    /// Toggles the alternative text symbol.
    /// </summary>
    public void ToggleAltSymbol()
    {
      string tempText = AltText;
      AltText = Text;
      Text = tempText;
    }

    
    /// <summary>
    /// Toggles the alternative font.
    /// </summary>
    public void ToggleAltFont()
    {
      // Swaps font and colour but not text, so only the emphasis of the face and alt characters
      // trades places. A second call undoes the first, so callers must keep the call count in step
      // with their own state.
      Font tempFont = altLabel.Font;
      altLabel.Font = Font;
      Font = tempFont;

      ToggleAltColor();
    }


    /// <summary>
    /// Pins/Unpins the key until the next click event.
    /// </summary>
    private void Pin(bool on)
    {
      if (on)
      {
        BackgroundImage = NanoStaticResources.KeyPinned;
        ForeColor = m_StdTextPinnedForeColor;
        m_IsPinned = true;
      }
      else
      {
        BackgroundImage = NanoStaticResources.KeyNormal;
        ForeColor = StdTextDefaultForeColor;
        m_IsPinned = false;
      }
    }


    /// <summary>
    /// Toggles the pinned keys mode (press & hold until the next click).
    /// </summary>
    private void TogglePin()
    {
      Pin(!m_IsPinned);
    }


    /// <summary>
    /// Called when it is the type of key click, that has been handled in 
    /// OnClick() and OnDoubleClick(), or when the alt label is clicked.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void OnBaseClick(object sender, System.EventArgs e)
    {
      // altLabel clicks also land here, with the label as sender. base.OnClick raises Click from
      // this key, so handlers always see the NanoKeyButton as sender.
      if (!m_UserInteractive) return;

      // A key that does not recoil stays pinned until its next click.
      if (!m_AutoRecoil) TogglePin();
      base.OnClick(e);
    }


    /// <summary>
    /// Displays the key pressed condition on mouse down.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
    private void OnMouseDown(object sender, MouseEventArgs e)
    {
      if (!m_UserInteractive) return;
      // This also fires for presses on altLabel, so a tap on the small corner label still shows
      // the pressed image.
      BackgroundImage = NanoStaticResources.KeyPressed;
    }


    /// <summary>
    /// Displays the button's normal condition on mouse up.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
    private void OnMouseUp(object sender, MouseEventArgs e)
    {
      if (!m_UserInteractive) return;

      // pinned keys are only held down for one click event
      if( !m_AutoRecoil && m_IsPinned )
        BackgroundImage = NanoStaticResources.KeyPinned;
      else
        BackgroundImage = NanoStaticResources.KeyNormal;
    }

    #endregion Methods

    #region Component Designer generated code

    private IContainer components;
    /// <summary>
    /// Child label at (ALT_OFFSET, ALT_OFFSET) = (1, 1) that shows AltText. Its clicks and presses
    /// are routed to this key.
    /// </summary>
    private Label altLabel;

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
      this.altLabel = new Label();
      this.SuspendLayout();
      // 
      // altLabel
      // 
      this.altLabel.AutoSize = true;
      this.altLabel.BackColor = Color.Transparent;
      this.altLabel.Font = new Font("Lexend", 15.75F, FontStyle.Bold);
      this.altLabel.ForeColor = AltTextDefaultForeColor;
      this.altLabel.Location = new Point(ALT_OFFSET, ALT_OFFSET);
      this.altLabel.Name = "altLabel";
      this.altLabel.Parent = this;
      this.altLabel.Size = new Size(30, 21);
      this.altLabel.TabIndex = 1;
      this.altLabel.UseMnemonic = false;
      this.altLabel.Click += new System.EventHandler(this.OnBaseClick);
      this.altLabel.MouseDown += new MouseEventHandler(this.OnMouseDown);
      this.altLabel.MouseUp += new MouseEventHandler(this.OnMouseUp);
      // 
      // NanoKeyButton
      // 
      this.AutoSize = false;
      this.BackColor = Color.White;
      this.BackgroundImage = NanoStaticResources.KeyNormal;
      this.Controls.Add(this.altLabel);
      this.Font = new Font("Lexend", 15.75F);
      this.ForeColor = Color.FromArgb(102, 102, 102);
      this.Margin = new Padding(0);
      this.Name = "NanoKeyButton";
      this.Padding = new Padding(0, 0, TEXT_OFFSET, TEXT_OFFSET);
      this.Size = new Size(KEY_WIDTH, KEY_HEIGHT);
      this.TextAlign = ContentAlignment.BottomRight;
      this.MouseDown += new MouseEventHandler(this.OnMouseDown);
      this.MouseUp += new MouseEventHandler(this.OnMouseUp);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion
  }
}
