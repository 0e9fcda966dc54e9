using System;
using System.Drawing;
using System.Windows.Forms;

namespace QUAMERA
{
    /// <summary>
    /// Boîtes de message des bornes (grands caractères, au premier plan), construites dans le code.
    /// Appelées depuis un autre thread, elles s'affichent sur le thread de la fenêtre principale.
    /// </summary>
    public static class MessageForm
    {
        public enum ChooseResult { one, two, none }

        private const int C_FlashDelay_ms = 2000;

        /// <summary>
        /// affiche le message ; buttons : textes des boutons (résultats Yes, No, Cancel dans l'ordre ; un seul : OK).
        /// delay_ms > 0 : fermeture automatique (résultat Cancel). Sans bouton, un clic ferme.
        /// </summary>
        private static DialogResult showMessage(string msg, int delay_ms, Color backColor, params string[] buttons)
        {
            Form main = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            if (main != null && main.InvokeRequired)
                return (DialogResult)main.Invoke(new Func<DialogResult>(() => showMessage(msg, delay_ms, backColor, buttons)));

            Form previous = Form.ActiveForm != null ? Form.ActiveForm : main; // sous Mono sans gestionnaire de fenêtres, aucune fenêtre n'est active
            using (Form form = new Form())
            {
                form.Text = "";
                form.StartPosition = FormStartPosition.CenterScreen;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.ControlBox = false;
                form.TopMost = true;
                form.ShowInTaskbar = false;
                form.ClientSize = new Size(560, 260);
                form.BackColor = backColor;

                Label label = new Label();
                label.Text = msg;
                label.Dock = DockStyle.Fill;
                label.TextAlign = ContentAlignment.MiddleCenter;
                label.Font = new Font(FontFamily.GenericSansSerif, 16f, FontStyle.Bold);

                if (buttons.Length > 0)
                {
                    FlowLayoutPanel panel = new FlowLayoutPanel();
                    panel.Dock = DockStyle.Bottom;
                    panel.Height = 70;
                    panel.FlowDirection = FlowDirection.RightToLeft;
                    DialogResult[] results = buttons.Length == 1
                        ? new DialogResult[] { DialogResult.OK }
                        : new DialogResult[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
                    for (int i = buttons.Length - 1; i >= 0; i--)
                    {
                        Button button = new Button();
                        button.Text = buttons[i];
                        button.DialogResult = results[i];
                        button.Size = new Size(160, 56);
                        button.Font = new Font(FontFamily.GenericSansSerif, 14f);
                        button.BackColor = SystemColors.Control;
                        panel.Controls.Add(button);
                    }
                    form.Controls.Add(panel);
                }
                else
                {
                    label.Click += delegate { form.Close(); };
                }
                form.Controls.Add(label);
                label.BringToFront();

                Timer timer = null;
                if (delay_ms > 0)
                {
                    timer = new Timer();
                    timer.Interval = delay_ms;
                    timer.Tick += delegate { timer.Stop(); form.Close(); };
                    form.Shown += delegate { timer.Start(); };
                }
                try
                {
                    return form.ShowDialog();
                }
                finally
                {
                    if (timer != null) timer.Dispose();
                    if (previous != null) previous.Focus(); // sous Mono sans gestionnaire de fenêtres, le focus clavier ne revient pas seul
                }
            }
        }

        public static void Show(string msg)
        {
            showMessage(msg, 0, SystemColors.Control, "OK");
        }

        /// <summary>
        /// message affiché quelques instants
        /// </summary>
        public static void ShowFlash(string msg)
        {
            ShowFlash(msg, C_FlashDelay_ms);
        }

        public static void ShowFlash(string msg, int delay_ms)
        {
            showMessage(msg, delay_ms, SystemColors.Control);
        }

        /// <summary>
        /// message d'alarme (fond rouge) affiché delay_ms
        /// </summary>
        public static void ShowAlarm(string msg, int delay_ms)
        {
            showMessage(msg, delay_ms, Color.Red);
        }

        public static bool Confirm(string msg)
        {
            return Confirm(msg, 0);
        }

        /// <summary>
        /// Oui / Non ; sans réponse après delay_ms : false
        /// </summary>
        public static bool Confirm(string msg, int delay_ms)
        {
            return showMessage(msg, delay_ms, SystemColors.Control, "Oui", "Non") == DialogResult.Yes;
        }

        /// <summary>
        /// choix entre deux propositions, ou Annuler
        /// </summary>
        public static ChooseResult choose(string choice1, string choice2)
        {
            switch (showMessage("", 0, SystemColors.Control, choice1, choice2, "Annuler"))
            {
                case DialogResult.Yes: return ChooseResult.one;
                case DialogResult.No: return ChooseResult.two;
                default: return ChooseResult.none;
            }
        }
    }
}
