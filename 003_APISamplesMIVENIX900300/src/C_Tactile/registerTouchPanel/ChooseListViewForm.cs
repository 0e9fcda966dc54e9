/*
 * Shows a modal list of objects, one row per object labelled with its ToString. The chosen object
 * itself is returned through the row's Tag. chooseObject builds the form, shows it and reads the
 * selection before the form is disposed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace QUAMERA
{
    /// <summary>
    /// choix d'un objet dans une liste (texte : ToString de l'objet)
    /// </summary>
    public class ChooseListViewForm : Form
    {
        private ListView _listView;

        private ChooseListViewForm(object[] objects, string msg)
        {
            Text = msg;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(420, 360);

            _listView = new ListView();
            _listView.View = View.Details;
            _listView.HeaderStyle = ColumnHeaderStyle.None;
            _listView.FullRowSelect = true;
            _listView.MultiSelect = false;
            _listView.Columns.Add("", 390);
            _listView.SetBounds(10, 10, 400, 300);
            _listView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            foreach (object o in objects)
            {
                // A null entry shows as an empty row; its Tag stays null, so choosing it looks the
                // same to the caller as cancelling.
                ListViewItem item = new ListViewItem(o == null ? "" : o.ToString());
                item.Tag = o;
                _listView.Items.Add(item);
            }
            // A double-click closes the dialog as OK only when a row is selected; setting
            // DialogResult on a modal form ends ShowDialog.
            _listView.DoubleClick += delegate { if (_listView.SelectedItems.Count > 0) DialogResult = DialogResult.OK; };

            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.SetBounds(250, 322, 75, 27);
            ok.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            Button cancel = new Button();
            cancel.Text = "Annuler";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(335, 322, 75, 27);
            cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            Controls.AddRange(new Control[] { _listView, ok, cancel });
            // Enter acts as OK and Escape as Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// objet choisi, null si annulé ou rien de sélectionné
        /// </summary>
        public static object chooseObject(object[] objects, string msg)
        {
            using (ChooseListViewForm form = new ChooseListViewForm(objects, msg))
            {
                // Pressing OK with no row selected also returns null, as Cancel does.
                if (form.ShowDialog() == DialogResult.OK && form._listView.SelectedItems.Count > 0)
                    return form._listView.SelectedItems[0].Tag;
                return null;
            }
        }
    }
}
