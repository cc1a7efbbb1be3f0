/*
 * Shows modal message boxes of set kinds and records which button closed them. VALDEVIOMessageBox
 * calls MessageBox.Show in its constructor, so constructing it blocks until the user answers and
 * leaves the answer in its public m_result. Each other class creates one with fixed buttons and
 * icon (the under-construction notice goes through the info variant), copies the answer into a
 * private field and offers it through a read-only Result property. A null owner is allowed,
 * because the base class then picks the overload without a parent window.
 */
using System.Windows.Forms;

namespace BriteRex
{
    public class VALDEVIOMessageBox
    {

        /// <summary>
        /// Holds the button the user pressed. It is assigned once in the constructor and read by
        /// the wrapper classes right after they create the box.
        /// </summary>
        public DialogResult m_result;

        public VALDEVIOMessageBox(
            IWin32Window owner,
            string msg, string caption,
            MessageBoxButtons buttons,
            MessageBoxIcon icon)
        {

            // A null owner takes the ownerless MessageBox.Show overload, so the box still appears
            // with no parent window.
            if (owner == null)
            {
                this.m_result = MessageBox.Show(msg, caption, buttons, icon);
            }
            else
            {
                this.m_result = MessageBox.Show(owner, msg, caption, buttons, icon);
            }
        }
    }

    public class VALDEVIODebugMessageBox
    {

        private DialogResult m_result;

        /// <summary>
        /// Uses the same OK button and Information icon as the info box, so debug and info messages
        /// look the same to the user.
        /// </summary>
        public VALDEVIODebugMessageBox(IWin32Window owner, string msg, string caption)
        {
            VALDEVIOMessageBox mb = new VALDEVIOMessageBox(
                owner,
                msg,
                caption,
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);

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


    public class VALDEVIOInfoMessageBox
    {
        private DialogResult m_result;

        public VALDEVIOInfoMessageBox(IWin32Window owner, string msg, string caption)
        {
            VALDEVIOMessageBox mb = new VALDEVIOMessageBox(
                owner,
                msg,
                caption,
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);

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


    public class VALDEVIOErrorMessageBox
    {
        private DialogResult m_result;

        /// <summary>
        /// Error gives the stop-sign icon; the only button is OK.
        /// </summary>
        public VALDEVIOErrorMessageBox(IWin32Window owner, string msg, string caption)
        {
            VALDEVIOMessageBox mb = new VALDEVIOMessageBox(
                owner,
                msg,
                caption,
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);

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


    public class VALDEVIOWarningMessageBox
    {
        private DialogResult m_result;
        /// <summary>
        /// Warning gives the exclamation-triangle icon; the only button is OK.
        /// </summary>
        public VALDEVIOWarningMessageBox(IWin32Window owner, string msg, string caption)
        {
            VALDEVIOMessageBox mb = new VALDEVIOMessageBox(
                owner,
                msg,
                caption,
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);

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



    public class VALDEVIOYesNoMessageBox
    {

        private DialogResult m_result;

        /// <summary>
        /// The only variant here with a real choice: Result is DialogResult.Yes or DialogResult.No,
        /// for callers to branch on once the constructor returns.
        /// </summary>
        public VALDEVIOYesNoMessageBox(IWin32Window owner, string question, string caption)
        {
            VALDEVIOMessageBox mb = new VALDEVIOMessageBox(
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

    public class VALDEVIOUnderConstruction
    {
        private DialogResult m_result;
        /// <summary>
        /// Shows a fixed "Under construction" text and caption through the info box, so it gets the
        /// Information icon and one OK button; only the owner can vary.
        /// </summary>
        public VALDEVIOUnderConstruction(IWin32Window owner)
        {
            VALDEVIOInfoMessageBox mb = new VALDEVIOInfoMessageBox(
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
