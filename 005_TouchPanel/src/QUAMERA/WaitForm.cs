/*
 * Shows one modeless wait window at a time, built in code, with an optional progress bar and
 * Cancel button. The window lives in static fields, so each Show call first closes the previous
 * one. The returned progress callback can be called from any thread. Off the UI thread it posts
 * itself with BeginInvoke and returns at once, and after Cancel it reports false.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace QUAMERA
{
    /// <summary>
    /// Fenêtre d'attente non modale (message, barre de progression, bouton Annuler), construite dans le code.
    /// Show / ShowProgress sur le thread de l'interface ; le ProgressDelegate rendu peut être appelé de tout thread
    /// et renvoie false après Annuler.
    /// </summary>
    public static class WaitForm
    {
        private static Form _form;
        private static Label _label;
        private static ProgressBar _progressBar;
        /// <summary>
        /// Volatile because the Cancel click writes it on the UI thread while worker threads read
        /// it through progress.
        /// </summary>
        private static volatile bool _cancelled;

        private static void create(string msg, bool withProgress, EventHandler onCancel)
        {
            // Closing any earlier window and clearing the flag lets the new wait start
            // uncancelled.
            Hide();
            _cancelled = false;

            _form = new Form();
            _form.StartPosition = FormStartPosition.CenterScreen;
            _form.FormBorderStyle = FormBorderStyle.FixedDialog;
            _form.ControlBox = false;
            _form.TopMost = true;
            _form.ShowInTaskbar = false;
            _form.ClientSize = new Size(560, 220);

            _label = new Label();
            _label.Text = msg;
            _label.Dock = DockStyle.Fill;
            _label.TextAlign = ContentAlignment.MiddleCenter;
            _label.Font = new Font(FontFamily.GenericSansSerif, 14f, FontStyle.Bold);
            _form.Controls.Add(_label);

            if (onCancel != null)
            {
                Button button = new Button();
                button.Text = "Annuler";
                button.Dock = DockStyle.Bottom;
                button.Height = 56;
                button.Font = new Font(FontFamily.GenericSansSerif, 14f);
                button.Click += delegate(object sender, EventArgs e)
                {
                    _cancelled = true;
                    // Disabling the button keeps a second click from calling onCancel again.
                    button.Enabled = false;
                    onCancel(sender, e);
                };
                _form.Controls.Add(button);
            }

            _progressBar = null;
            if (withProgress)
            {
                _progressBar = new ProgressBar();
                _progressBar.Dock = DockStyle.Bottom;
                _progressBar.Height = 30;
                _form.Controls.Add(_progressBar);
            }
            // Docked controls are laid out by z-order, and the front one is placed last, so the
            // Fill label only takes the space left by the bottom button and bar.
            _label.BringToFront();

            _form.Show();
            _form.Refresh();
        }

        private static bool progress(int max, int pos, string newMsg)
        {
            // A local copy keeps a concurrent Hide, which nulls the field, from changing the
            // window mid-call.
            Form form = _form;
            if (form == null || form.IsDisposed) return !_cancelled;
            if (form.InvokeRequired)
            {
                // The update is only queued, so the value returned reflects the cancel flag at
                // this moment.
                form.BeginInvoke(new ProgressDelegate(progress), max, pos, newMsg);
                return !_cancelled;
            }
            if (_progressBar != null && max > 0)
            {
                _progressBar.Maximum = max;
                // pos is clamped to 0..max, so pos 150 with max 100 shows a full bar instead of
                // throwing.
                _progressBar.Value = Math.Max(0, Math.Min(pos, max));
            }
            if (!String.IsNullOrEmpty(newMsg)) _label.Text = newMsg;
            form.Refresh();
            return !_cancelled;
        }

        public static void Show(string msg)
        {
            create(msg, false, null);
        }

        public static ProgressDelegate ShowProgress(string msg)
        {
            create(msg, true, null);
            return progress;
        }

        public static ProgressDelegate ShowProgressCancelable(string msg, EventHandler onCancel)
        {
            create(msg, true, onCancel);
            return progress;
        }

        public static void Hide()
        {
            Form form = _form;
            // The field is cleared before closing, so later progress calls find no window and only
            // report the cancel flag.
            _form = null;
            if (form == null || form.IsDisposed) return;
            if (form.InvokeRequired)
                form.BeginInvoke(new MethodInvoker(form.Close));
            else
                form.Close();
        }
    }
}
