using System;
using System.Windows.Forms;

namespace nCProUpdateManager
{
    /// <summary>
    /// Check for Update: the search for the package on the USB drive; Continue when it is ready.
    /// </summary>
    public class uctlStartUpdateScreen : uctlContinueScreen
    {
    }

    /// <summary>
    /// Package Contents: what the update applies; Continue applies it, Release Notes shows its notes.
    /// </summary>
    public class uctlPackageContentsScreen : uctlContinueScreen
    {
        private readonly Button btnNotes;

        public event EventHandler ShowNotesButtonClicked;

        public uctlPackageContentsScreen()
        {
            btnNotes = AddButton("btnNotes", "Release Notes", (sender, e) => ShowNotesButtonClicked?.Invoke(this, e));
        }

        public void EnableNotesBtn()
        {
            OnUIThread(() => btnNotes.Enabled = true);
        }

        public void DisableNotesBtn()
        {
            OnUIThread(() => btnNotes.Enabled = false);
        }
    }

    /// <summary>
    /// Applying Updates: the progress of the install; Main Menu when it is done.
    /// </summary>
    public class uctlUpdateProgressScreen : uctlStatusScreen
    {
        public uctlUpdateProgressScreen() : base("Main Menu")
        {
        }

        public void SetStatusMsg(string text)
        {
            SetStatusText(text);
        }
    }
}
