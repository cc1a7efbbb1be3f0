/*
 * Shows modal message boxes of set kinds and keeps the button the user pressed. RALMEFENMessageBox
 * calls MessageBox.Show inside its constructor, so creating one blocks until the dialog closes and
 * leaves the choice in its public m_result. Every other class here builds one with fixed buttons
 * and icon (the under-construction notice goes through the info variant instead), copies the
 * result into a private field and exposes it through a read-only Result property. Result is only
 * meaningful once construction has returned.
 */
using System.Windows.Forms;

namespace BriteRex
{
    public class RALMEFENMessageBox
    {

        /// <summary>
        /// Holds the button that closed the dialog. It is set once in the constructor and left
        /// public so the wrapper classes can copy it.
        /// </summary>
        public DialogResult m_result;

        /// <summary>
        /// Hands every argument unchanged to MessageBox.Show, whose return value is the pressed
        /// button.
        /// </summary>
        public RALMEFENMessageBox(
            IWin32Window owner,
            string msg, string caption,
            MessageBoxButtons buttons,
            MessageBoxIcon icon)
        {

            this.m_result = MessageBox.Show(owner, msg, caption, buttons, icon);
        }
    }

    public class RALMEFENDebugMessageBox
    {

        private DialogResult m_result;

        /// <summary>
        /// Uses the same OK button and Asterisk icon as the info box, so debug and info messages
        /// look identical on screen.
        /// </summary>
        public RALMEFENDebugMessageBox(IWin32Window owner, string msg, string caption)
        {
            RALMEFENMessageBox mb = new RALMEFENMessageBox(
                owner,
                msg,
                caption,
                MessageBoxButtons.OK,
                MessageBoxIcon.Asterisk);

            this.m_result = mb.m_result;
        }

        public DialogResult Result
        {
            get
            {
                return this.m_result;
            }
        }

    }


    public class RALMEFENInfoMessageBox
    {
        private DialogResult m_result;

        public RALMEFENInfoMessageBox(IWin32Window owner, string msg, string caption)
        {
            RALMEFENMessageBox mb = new RALMEFENMessageBox(
                owner,
                msg,
                caption,
                MessageBoxButtons.OK,
                MessageBoxIcon.Asterisk);

            this.m_result = mb.m_result;
        }

        public DialogResult Result
        {
            get
            {
                return this.m_result;
            }
        }
    }


    public class RALMEFENErrorMessageBox
    {
        private DialogResult m_result;

        /// <summary>
        /// Hand is the stop-sign icon that marks errors.
        /// </summary>
        public RALMEFENErrorMessageBox(IWin32Window owner, string msg, string caption)
        {
            RALMEFENMessageBox mb = new RALMEFENMessageBox(
                owner,
                msg,
                caption,
                MessageBoxButtons.OK,
                MessageBoxIcon.Hand);

            this.m_result = mb.m_result;
        }

        public DialogResult Result
        {
            get
            {
                return this.m_result;
            }
        }
    }


    public class RALMEFENWarningMessageBox
    {
        private DialogResult m_result;
        /// <summary>
        /// Exclamation gives the warning-triangle icon; the only button is OK.
        /// </summary>
        public RALMEFENWarningMessageBox(IWin32Window owner, string msg, string caption)
        {
            RALMEFENMessageBox mb = new RALMEFENMessageBox(
                owner,
                msg,
                caption,
                MessageBoxButtons.OK,
                MessageBoxIcon.Exclamation);

            this.m_result = mb.m_result;
        }

        public DialogResult Result
        {
            get
            {
                return this.m_result;
            }
        }
    }



    public class RALMEFENYesNoMessageBox
    {

        private DialogResult m_result;

        /// <summary>
        /// This is the only variant here that offers a choice: Result comes back as
        /// DialogResult.Yes or DialogResult.No, and callers branch on it after construction.
        /// </summary>
        public RALMEFENYesNoMessageBox(IWin32Window owner, string question, string caption)
        {
            RALMEFENMessageBox mb = new RALMEFENMessageBox(
                owner,
                question,
                caption,
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);

            this.m_result = mb.m_result;
        }

        public DialogResult Result
        {
            get
            {
                return this.m_result;
            }
        }
    }

    public class RALMEFENUnderConstruction
    {
        private DialogResult m_result;
        /// <summary>
        /// Shows a fixed "Under construction" text and caption through the info box and passes on
        /// its result; the owner window is the only input.
        /// </summary>
        public RALMEFENUnderConstruction(IWin32Window owner)
        {
            RALMEFENInfoMessageBox mb = new RALMEFENInfoMessageBox(
                owner,
                "Under construction",
                "Under construction");

            this.m_result = mb.Result;
        }
        public DialogResult Result
        {
            get
            {
                return this.m_result;
            }
        }
    }




}
