using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace TalviTo.Tests
{
    /// <summary>
    /// Drives WinForms controls as a user's taps would (their protected On* handlers), and pumps
    /// the message loop.
    /// </summary>
    public static class UI
    {
        private static void Raise(Control control, string handler, EventArgs args)
        {
            // A disabled control gets no taps.
            if (!control.Enabled)
                return;
            control.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { args.GetType() }, null)
                .Invoke(control, new object[] { args });
        }

        public static void Click(Control control)
        {
            Raise(control, "OnClick", EventArgs.Empty);
        }

        public static void Press(Control control)
        {
            Raise(control, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
        }

        public static void Release(Control control)
        {
            Raise(control, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
        }

        /// <summary>
        /// A full tap: press, release, click.
        /// </summary>
        public static void Tap(Control control)
        {
            Press(control);
            Release(control);
            Click(control);
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Pumps messages until the condition holds or the time is up; the condition's last value.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                    return false;
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>
        /// Runs the block under the WinForms context a program's UI thread has, in place of the
        /// test runner's (which waits for every operation started under it to complete).
        /// </summary>
        public static IDisposable WinFormsContext()
        {
            return new ContextScope();
        }

        private sealed class ContextScope : IDisposable
        {
            private readonly System.Threading.SynchronizationContext previous = System.Threading.SynchronizationContext.Current;

            public ContextScope()
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            }

            public void Dispose()
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>
        /// When a dialog of that type shows (from a modal call made after this), runs the action on
        /// it, then closes it if the action left it open.
        /// </summary>
        public static void OnDialog<T>(Action<T> action) where T : Form
        {
            var timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (dialog == null)
                    return;
                timer.Stop();
                timer.Dispose();
                try
                {
                    action(dialog);
                }
                finally
                {
                    if (dialog.Visible)
                        dialog.Close();
                }
            };
            timer.Start();
        }

        public static void Pump(int milliseconds)
        {
            WaitFor(() => false, milliseconds);
        }
    }
}
