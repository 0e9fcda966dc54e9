/*
 * Modal dialog that asks for one line of text. getString builds the form with the caption as both
 * title and label and the current value already typed in, then shows it. The typed text is copied
 * back into the ref argument only when the dialog ends with OK; on Annuler or close the caller's
 * string is left as it was.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace QUAMERA
{
    /// <summary>
    /// saisie d'une valeur texte
    /// </summary>
    public class GetValueForm : Form
    {
        /// <summary>
        /// This is a field so that getString can read the typed text after ShowDialog returns,
        /// before the using block disposes the form.
        /// </summary>
        private TextBox _textBox;

        private GetValueForm(string caption, string value)
        {
            Text = caption;
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(420, 110);

            Label label = new Label();
            label.Text = caption;
            label.SetBounds(10, 10, 400, 20);

            _textBox = new TextBox();
            _textBox.Text = value;
            _textBox.SetBounds(10, 35, 400, 20);

            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.SetBounds(250, 72, 75, 27);

            Button cancel = new Button();
            cancel.Text = "Annuler";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(335, 72, 75, 27);

            Controls.AddRange(new Control[] { label, _textBox, ok, cancel });
            // Enter presses OK and Escape presses Annuler. Both buttons close the dialog through
            // their DialogResult alone, with no click handler.
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// demande une valeur ; value est modifiée si OK
        /// </summary>
        public static DialogResult getString(ref string value, string caption)
        {
            using (GetValueForm form = new GetValueForm(caption, value))
            {
                DialogResult result = form.ShowDialog();
                if (result == DialogResult.OK) value = form._textBox.Text;
                return result;
            }
        }
    }
}
