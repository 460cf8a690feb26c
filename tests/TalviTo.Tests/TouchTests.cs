/*
 * Exercises the touch controls on real WinForms forms: the on-screen NanoKeyboardControl typing
 * into a TextBox, the Nano buttons' sizes, colours and state images, and the scrollers. The
 * scrollers turn presses on four NanoScrollButtons into NanoScrollEventArgs or into list
 * selection. Each class builds its form in its constructor or fields and disposes it in Dispose.
 * xUnit creates a new instance for every test, so caps, mode and pinned states never carry from
 * one test to the next. Keys are found by face text or by control name and driven through UI.Tap,
 * Press, Release and Click.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TalviTo.Forms.Controls;
using TalviTo.Touch;
using TalviTo.Touch.Controls;
using TalviTo.Touch.Utils;
using Xunit;

namespace TalviTo.Tests
{
    public class KeyboardTests : IDisposable
    {
        private readonly Form form = new Form();
        private readonly TextBox box = new TextBox();
        /// <summary>
        /// The keyboard types into whichever box ActiveTextBox holds; here that is the single box
        /// on the form.
        /// </summary>
        private readonly NanoKeyboardControl keyboard = new NanoKeyboardControl();

        public KeyboardTests()
        {
            form.Controls.Add(box);
            form.Controls.Add(keyboard);
            keyboard.ActiveTextBox = box;
            // Showing the form creates the controls' handles, so taps are handled as they would be
            // on screen.
            form.Show();
        }

        public void Dispose()
        {
            form.Dispose();
        }

        /// <summary>
        /// The first key whose face matches, ignoring case, is tapped, so "b" still finds the key
        /// when it shows "B".
        /// </summary>
        private void Type(params string[] faces)
        {
            foreach (string face in faces)
                UI.Tap(keyboard.Controls.OfType<NanoKeyButton>().First(k => string.Equals(k.Text, face, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Special keys that have no character face are found by control name.
        /// </summary>
        private void Key(string name)
        {
            UI.Tap(UI.Find<Control>(keyboard, name));
        }

        [Fact]
        public void LettersAndCapsInBothCapsSettings()
        {
            // Trace: a, then caps, b, then caps, c gives "aBc", and the caps state switches the
            // letter faces to upper case. The same tap sequence gives the same pattern, "dEf",
            // with CapAlphaKeysOnClick turned off.
            Type("a");
            Key("capsBtn");
            Assert.NotNull(keyboard.Controls.OfType<NanoKeyButton>().FirstOrDefault(k => k.Text == "B"));
            Type("b");
            Key("capsBtn");
            Type("c");
            Assert.Equal("aBc", box.Text);

            box.Clear();
            keyboard.CapAlphaKeysOnClick = false;
            Type("d");
            Key("capsBtn");
            Type("e");
            Key("capsBtn");
            Type("f");
            Assert.Equal("dEf", box.Text);
        }

        [Fact]
        public void AltIsOneShotAndFollowsTheMode()
        {
            // Alt applies to the next key only: alt then 2 gives "@", and the following 3 types a
            // plain "3".
            Key("altBtn");
            Type("2", "3");
            Assert.Equal("@3", box.Text);

            box.Clear();
            // Each mode has its own alternate set. In Email mode, alt 8 gives ".", alt 4 gives
            // "$", and alt 1 adds nothing, so three presses leave two characters.
            keyboard.SetMode(NanoKeyboardMode.Email);
            Key("altBtn"); Type("8");
            Key("altBtn"); Type("4");
            Key("altBtn"); Type("1");
            Assert.Equal(".$", box.Text);

            box.Clear();
            // In Password mode, alt 1 gives "!" and alt "-" gives "+".
            keyboard.SetMode(NanoKeyboardMode.Password);
            Key("altBtn"); Type("1");
            Key("altBtn"); Type("-");
            Assert.Equal("!+", box.Text);
        }

        [Fact]
        public void SpaceDeleteClearAndEnter()
        {
            int entered = 0;
            keyboard.EnterClick += (s, e) => entered++;
            Type("a", "b");
            Key("spaceBtn");
            Type("c", "d");
            // Backspace removes the character before the caret: "ab cd" becomes "ab c".
            Key("backspaceBtn");
            Assert.Equal("ab c", box.Text);

            // Selecting two characters from index 1 covers "b " in "ab c". Backspace removes the
            // whole selection, leaving "ac" with the caret at 1.
            box.Select(1, 2);
            Key("backspaceBtn");
            Assert.Equal("ac", box.Text);
            Assert.Equal(1, box.SelectionStart);

            Key("clearBtn");
            Assert.Equal("", box.Text);
            // Enter raises EnterClick once; the handler above counts it.
            Key("enterBtn");
            Assert.Equal(1, entered);
        }

        [Fact]
        public void NumKeysOnlyTypesEveryDigitAndResetRestoresLetters()
        {
            // In num-keys-only mode, the letter and space keys type nothing, so "1", "0", "a" and
            // space leave "10". ResetKeys restores them, appending "a" and a space.
            keyboard.EnableNumKeysOnly();
            Type("1", "0", "a");
            Key("spaceBtn");
            Assert.Equal("10", box.Text);

            keyboard.ResetKeys();
            Type("a");
            Key("spaceBtn");
            Assert.Equal("10a ", box.Text);
        }
    }

    public class TouchButtonTests : IDisposable
    {
        private readonly Form form = new Form();

        public void Dispose()
        {
            form.Dispose();
        }

        /// <summary>
        /// The control is added and the form shown before any checks, so size and colour handlers
        /// run on a created control.
        /// </summary>
        private T Host<T>(T control) where T : Control
        {
            form.Controls.Add(control);
            form.Show();
            return control;
        }

        [Fact]
        public void OptionAndMenuButtonsSizeAndColourByState()
        {
            // The expected colours come from the Touch settings rather than fixed values.
            var settings = TalviTo.Touch.Properties.Settings.Default;
            var option = Host(new NanoOptionButton());
            // Sizes traced: an option button is 172x54 and 225x54 when Large. A menu button is
            // 248x54, 170x148 when TileLarge, and 500x54 when Large.
            Assert.Equal(new Size(172, 54), option.Size);
            option.ButtonSize = NanoButtonImageSize.Large;
            Assert.Equal(new Size(225, 54), option.Size);

            var menu = Host(new NanoMenuButton());
            Assert.Equal(new Size(248, 54), menu.Size);
            menu.ButtonSize = NanoButtonImageSize.TileLarge;
            Assert.Equal(new Size(170, 148), menu.Size);
            menu.ButtonSize = NanoButtonImageSize.Large;
            Assert.Equal(new Size(500, 54), menu.Size);

            // Both button kinds share the same disabled and enabled colour pairs, and re-enabling
            // restores the normal pair.
            foreach (ButtonBase button in new ButtonBase[] { option, menu })
            {
                button.Enabled = false;
                Assert.Equal(settings.BackgroundDisabledColor, button.BackColor);
                Assert.Equal(settings.FontLabelInactiveColor, button.ForeColor);
                button.Enabled = true;
                Assert.Equal(settings.BackgroundColor, button.BackColor);
                Assert.Equal(settings.ColorWhite, button.ForeColor);
            }
        }

        [Fact]
        public void CheckButtonTogglesWithItsGlyph()
        {
            // Each tap toggles Checked and swaps the image; Text is "n" while checked and empty
            // otherwise.
            var check = Host(new NanoCheckButton());
            UI.Tap(check);
            Assert.True(check.Checked);
            Assert.Same(NanoStaticResources.CheckPressed, ((Control)check).BackgroundImage);
            Assert.Equal("n", ((Control)check).Text);
            UI.Tap(check);
            Assert.False(check.Checked);
            Assert.Same(NanoStaticResources.CheckNormal, ((Control)check).BackgroundImage);
            Assert.Equal("", ((Control)check).Text);
            // Disabling an unchecked button keeps the normal image.
            check.Enabled = false;
            Assert.Same(NanoStaticResources.CheckNormal, ((Control)check).BackgroundImage);
        }

        [Fact]
        public void ScrollButtonShowsImageOfItsType()
        {
            // A new scroll button shows the top image. Pressing shows the selected variant of its
            // current type, and releasing restores the plain one.
            var scroll = Host(new NanoScrollButton());
            Assert.Same(NanoStaticResources.ScrollTop, ((Control)scroll).BackgroundImage);
            scroll.ScrollType = NanoScrollButtonImage.Down;
            Assert.Same(NanoStaticResources.ScrollDown, ((Control)scroll).BackgroundImage);
            UI.Press(scroll);
            Assert.Same(NanoStaticResources.ScrollDownSel, ((Control)scroll).BackgroundImage);
            UI.Release(scroll);
            Assert.Same(NanoStaticResources.ScrollDown, ((Control)scroll).BackgroundImage);
        }

        [Fact]
        public void KeyWithoutRecoilStaysPinnedUntilNextClick()
        {
            // With AutoRecoil off, a tap leaves the key pinned. A press shows the pressed image
            // only while held, and a further click unpins it back to normal. With AutoRecoil on, a
            // tap returns straight to normal.
            var key = Host(new NanoKeyButton("caps", ""));
            key.AutoRecoil = false;
            UI.Tap(key);
            Assert.Same(NanoStaticResources.KeyPinned, key.BackgroundImage);
            UI.Press(key);
            Assert.Same(NanoStaticResources.KeyPressed, key.BackgroundImage);
            UI.Release(key);
            Assert.Same(NanoStaticResources.KeyPinned, key.BackgroundImage);
            UI.Click(key);
            Assert.Same(NanoStaticResources.KeyNormal, key.BackgroundImage);

            key.AutoRecoil = true;
            UI.Tap(key);
            Assert.Same(NanoStaticResources.KeyNormal, key.BackgroundImage);
        }
    }

    public class ScrollerTests : IDisposable
    {
        private readonly Form form = new Form();
        /// <summary>
        /// The four buttons are handed to Manage in this order: head, up, down, tail.
        /// </summary>
        private readonly NanoScrollButton head = new NanoScrollButton(), up = new NanoScrollButton(),
            down = new NanoScrollButton(), tail = new NanoScrollButton();

        public ScrollerTests()
        {
            form.Controls.AddRange(new Control[] { head, up, down, tail });
            form.Show();
        }

        public void Dispose()
        {
            form.Dispose();
        }

        [Fact]
        public void EachButtonScrollsItsWayAndHeldPageRepeats()
        {
            var events = new List<NanoScrollEventArgs>();
            // Scroll events arrive after press and release rather than during them, so counts are
            // waited for rather than read at once.
            using (UI.WinFormsContext())
            using (var scroller = new NanoItemScroller())
            {
                scroller.Manage(head, up, down, tail);
                scroller.Scrolled += events.Add;
                foreach (var button in new[] { head, up, tail })
                {
                    UI.Press(button);
                    UI.Release(button);
                }
                Assert.True(UI.WaitFor(() => events.Count == 3));
                // Traced: head gives Up/All, up gives Up/PageMulti, and tail gives Down/All.
                Assert.Equal(new[] { NanoScrollDirection.Up, NanoScrollDirection.Up, NanoScrollDirection.Down }, events.Select(e => e.Direction).ToArray());
                Assert.Equal(new[] { NanoScrollAmount.All, NanoScrollAmount.PageMulti, NanoScrollAmount.All }, events.Select(e => e.Amount).ToArray());

                events.Clear();
                // Holding down repeats until at least four events arrive. After release and 300 ms
                // of settling, a further 300 ms adds none, so the repeat stops on release.
                UI.Press(down);
                Assert.True(UI.WaitFor(() => events.Count >= 4));
                UI.Release(down);
                UI.Pump(300);
                int count = events.Count;
                UI.Pump(300);
                Assert.Equal(count, events.Count);
                Assert.All(events, e => Assert.Equal(NanoScrollDirection.Down, e.Direction));
            }
        }

        [Fact]
        public void FileScrollerMovesTheList()
        {
            using (UI.WinFormsContext())
            using (var folder = new TempFolder())
            using (var list = new NanoFileSystemListBox { IntegralHeight = false })
            using (var scroller = new NanoFileScroller(form, list))
            {
                // Eight files and one folder make nine entries, yet the list holds ten. The folder
                // sits at index 1, ahead of the files.
                for (int i = 0; i < 8; i++)
                    folder.Write("file" + i + ".txt", "");
                Directory.CreateDirectory(Path.Combine(folder.Path, "sub"));
                form.Controls.Add(list);
                // The list is three rows tall, so a page is three items and down moves the
                // selection from 0 to 3 when PageNavMultiLine is false.
                list.ClientSize = new Size(300, 3 * list.ItemHeight);
                list.CurrentFolder = folder.Path;
                Assert.Equal(10, list.Items.Count);
                Assert.Equal("sub", ((DirectoryInfo)list.Items[1]).Name);

                scroller.ApplyIcons(false);
                scroller.PageNavMultiLine = false;
                scroller.Manage(head, up, down, tail);
                UI.Press(tail); UI.Release(tail);
                // Tail selects the last item, index 9; head then returns to index 0.
                Assert.True(UI.WaitFor(() => list.SelectedIndex == 9));
                UI.Press(head); UI.Release(head);
                Assert.True(UI.WaitFor(() => list.SelectedIndex == 0));
                UI.Press(down); UI.Release(down);
                Assert.True(UI.WaitFor(() => list.SelectedIndex == 3));
                Assert.NotNull(list.FolderIcon);

                // After a file is deleted, RefreshView re-reads the folder and the count drops
                // from 10 to 9.
                File.Delete(Path.Combine(folder.Path, "file7.txt"));
                list.RefreshView();
                Assert.Equal(9, list.Items.Count);
            }
        }
    }
}
