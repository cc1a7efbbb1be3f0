/*
 * A background watcher checks every 100 ms for the newest open form that is visible, has a handle
 * and is not disposed, and compares it with the first queued step. On, Message and SaveAs queue
 * steps under a lock and return this so calls can be chained. Only the head of the queue is ever
 * tried, so steps must be queued in the order the windows will appear. A step that fits is
 * dequeued, and its action is posted to the form's thread. Unmatched message boxes are recorded
 * and dismissed; Dispose stops the watcher.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace FslTests
{
    /// <summary>
    /// Answers the windows the code under test opens, the way a user would: each step waits until
    /// the newest visible window fits it (and, when given, is ready), then runs its action on the UI
    /// thread. A message box that fits no step is recorded in Unexpected and closed; with no progress
    /// for a while every window is closed, so a test fails instead of hanging.
    /// </summary>
    public sealed class Ui : IDisposable
    {
        /// <summary>
        /// Fits picks the window by type or text, Ready may hold off until the window's contents
        /// are in place, and Act does what the user would do there.
        /// </summary>
        class Step
        {
            public Func<Form, bool> Fits;
            public Func<Form, bool> Ready;
            public Action<Form> Act;
        }

        readonly Queue<Step> m_steps = new Queue<Step>();
        readonly Thread m_watcher;
        /// <summary>
        /// Set by Dispose on the test thread and read by the watcher loop.
        /// </summary>
        volatile bool m_stop;
        public readonly List<string> Unexpected = new List<string>();
        /// <summary>
        /// Texts of the message boxes a step answered, in the order they came.
        /// </summary>
        public readonly List<string> Messages = new List<string>();
        /// <summary>
        /// Seconds without an answered step before the watcher closes the newest window.
        /// </summary>
        public int TimeoutSeconds = 40;

        public Ui()
        {
            // A background thread cannot keep the test process alive if it is left running.
            m_watcher = new Thread(Watch) { IsBackground = true };
            m_watcher.Start();
        }

        /// <summary>The text of a message box (or a window's caption).</summary>
        public static string TextOf(Form f)
        {
            // Reads the private msgbox_text field by reflection; forms without that field give
            // only their caption.
            FieldInfo fld = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return fld != null ? f.Text + ": " + fld.GetValue(f) : f.Text;
        }

        public static bool IsMessageBox(Form f)
        {
            // Matches any form whose type's full name starts with System.Windows.Forms.MessageBox.
            return f.GetType().FullName.StartsWith("System.Windows.Forms.MessageBox");
        }

        /// <summary>Clicks the button with this text (mnemonics ignored) anywhere on the form.</summary>
        public static void Click(Control root, string text)
        {
            // "&" is removed before comparing, so "&OK" matches "OK"; First throws if no button
            // has that text.
            Button b = All(root).OfType<Button>().First(x => x.Text.Replace("&", "") == text);
            b.PerformClick();
        }

        /// <summary>
        /// Depth first, yielding each control before its children, down to every nested level.
        /// </summary>
        public static IEnumerable<Control> All(Control root)
        {
            foreach (Control c in root.Controls)
            {
                yield return c;
                foreach (Control d in All(c))
                    yield return d;
            }
        }

        public static T Find<T>(Control root, string name) where T : Control
        {
            return All(root).OfType<T>().First(c => c.Name == name);
        }

        public Ui On<T>(Action<T> act, Func<T, bool> ready = null) where T : Form
        {
            // Fits tests only the form type, which lets Ready and Act cast to T.
            lock (m_steps)
                m_steps.Enqueue(new Step
                {
                    Fits = f => f is T,
                    Ready = ready == null ? (Func<Form, bool>)null : f => ready((T)f),
                    Act = f => act((T)f)
                });
            return this;
        }

        /// <summary>Answers a message box whose caption or text contains the given text.</summary>
        public Ui Message(string contains, string button = null)
        {
            lock (m_steps)
                m_steps.Enqueue(new Step
                {
                    Fits = f => IsMessageBox(f) && TextOf(f).Contains(contains),
                    Act = f =>
                    {
                        // With no button given, the first button found in the box is clicked.
                        if (button == null)
                            All(f).OfType<Button>().First().PerformClick();
                        else
                            Click(f, button);
                    }
                });
            return this;
        }

        /// <summary>
        /// Answers Mono's save file dialog: types the file name and presses Save, or with null
        /// presses Cancel.
        /// </summary>
        public Ui SaveAs(string file)
        {
            lock (m_steps)
                m_steps.Enqueue(new Step
                {
                    Fits = f => f.GetType().FullName == "System.Windows.Forms.CommonDialog+DialogForm",
                    Act = f =>
                    {
                        // The name goes into the dialog's plain editable ComboBox; combo boxes of
                        // derived types are skipped.
                        if (file != null)
                            All(f).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                        Click(f, file == null ? "Cancel" : "Save");
                    }
                });
            return this;
        }

        public int Pending
        {
            // Steps not yet answered. Zero after a run means every window that was queued for
            // appeared.
            get { lock (m_steps) return m_steps.Count; }
        }

        static Form Newest()
        {
            Form[] forms;
            try
            {
                // OpenForms can change while the watcher thread copies it; any failure returns
                // null, and the next pass tries again.
                forms = new Form[Application.OpenForms.Count];
                ((ICollection)Application.OpenForms).CopyTo(forms, 0);
            }
            catch (Exception)
            {
                return null;
            }
            // The last form in OpenForms that is shown, has a handle and is not disposed counts as
            // the newest window.
            return forms.LastOrDefault(f => f != null && f.Visible && f.IsHandleCreated && !f.IsDisposed);
        }

        void Watch()
        {
            // Reset only when a step is answered, so dismissed unexpected message boxes do not put
            // off the timeout.
            DateTime lastProgress = DateTime.Now;
            while (!m_stop)
            {
                Thread.Sleep(100);
                Form f = Newest();
                if (f == null)
                    continue;
                try
                {
                    Step step;
                    lock (m_steps)
                        step = m_steps.Count > 0 ? m_steps.Peek() : null;
                    bool fits = false;
                    // Fits and Ready read controls, so they run on the form's thread through
                    // Invoke, which waits for the result.
                    f.Invoke((Action)(() => fits = step != null && step.Fits(f) && (step.Ready == null || step.Ready(f))));
                    if (fits)
                    {
                        // Dequeued before the action is posted, so the next pass considers the
                        // next step.
                        lock (m_steps)
                            m_steps.Dequeue();
                        if (IsMessageBox(f))
                            lock (Messages)
                                Messages.Add(TextOf(f));
                        // BeginInvoke does not wait, so an action that opens a modal window cannot
                        // block the watcher.
                        f.BeginInvoke((Action)(() =>
                        {
                            try
                            {
                                // A failing action is recorded in Unexpected rather than thrown on
                                // the UI thread.
                                step.Act(f);
                            }
                            catch (Exception e)
                            {
                                lock (Unexpected)
                                    Unexpected.Add("step failed on " + f.GetType().Name + ": " + e);
                            }
                        }));
                        lastProgress = DateTime.Now;
                        // The pause gives the window time to close or change before the next look.
                        Thread.Sleep(400);
                    }
                    else if (IsMessageBox(f) && (step == null || !step.Fits(f)))
                    {
                        // A message box that does not fit the head step is recorded and dismissed
                        // with its first button, and the step stays queued.
                        lock (Unexpected)
                            Unexpected.Add(TextOf(f));
                        f.BeginInvoke((Action)(() => All(f).OfType<Button>().First().PerformClick()));
                        Thread.Sleep(400);
                    }
                    else if ((DateTime.Now - lastProgress).TotalSeconds > TimeoutSeconds)
                    {
                        // With no answered step for TimeoutSeconds, the newest form is closed, so
                        // a modal loop ends and the test fails rather than hangs.
                        lock (Unexpected)
                            Unexpected.Add("timed out at " + f.GetType().Name + " '" + f.Text + "'");
                        f.BeginInvoke((Action)(() => f.Close()));
                        Thread.Sleep(400);
                    }
                }
                catch (Exception)
                {
                    // The window closed while it was looked at.
                }
            }
        }

        public void Dispose()
        {
            // Join waits at most 2 s; the watcher sees m_stop after one sleep.
            m_stop = true;
            m_watcher.Join(2000);
        }
    }
}
