/*
 * Modal dialog with a date picker and an up-down time picker, both preloaded from the ref value.
 * On OK the value is rebuilt from the date part of the first picker and the hour, minute and
 * second of the second.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TouchPanel
{
    /// <summary>
    /// Saisie d'une date et d'une heure
    /// </summary>
    public class GetDateTimeForm : Form
    {
        private DateTimePicker dateTimePickerDate;
        private DateTimePicker dateTimePickerHeure;
        private Button buttonOK;
        private Button buttonAnnuler;

        /// <summary>
        /// affiche la date et l'heure de v_dateTime ; sur OK, v_dateTime reçoit la valeur saisie
        /// </summary>
        public static DialogResult getDateTime(ref DateTime v_dateTime)
        {
            using (GetDateTimeForm f = new GetDateTimeForm())
            {
                f.dateTimePickerDate.Value = v_dateTime.Date;
                f.dateTimePickerHeure.Value = v_dateTime;
                DialogResult res = f.ShowDialog();
                if (res == DialogResult.OK)
                {
                    DateTime heure = f.dateTimePickerHeure.Value;
                    // Sub-second parts are dropped: a picked time of 08:30:15.750 yields exactly
                    // 08:30:15 on the chosen day.
                    v_dateTime = f.dateTimePickerDate.Value.Date.Add(new TimeSpan(heure.Hour, heure.Minute, heure.Second));
                }
                return res;
            }
        }

        public GetDateTimeForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            Label labelDate = new Label();
            labelDate.Text = "Date";
            labelDate.Location = new Point(12, 18);
            labelDate.Size = new Size(80, 24);
            this.Controls.Add(labelDate);

            this.dateTimePickerDate = new DateTimePicker();
            this.dateTimePickerDate.Format = DateTimePickerFormat.Custom;
            this.dateTimePickerDate.CustomFormat = "dd/MM/yyyy";
            this.dateTimePickerDate.Font = new Font("Tahoma", 14F);
            this.dateTimePickerDate.Location = new Point(100, 12);
            this.dateTimePickerDate.Size = new Size(200, 32);
            this.Controls.Add(this.dateTimePickerDate);

            Label labelHeure = new Label();
            labelHeure.Text = "Heure";
            labelHeure.Location = new Point(12, 63);
            labelHeure.Size = new Size(80, 24);
            this.Controls.Add(labelHeure);

            this.dateTimePickerHeure = new DateTimePicker();
            this.dateTimePickerHeure.Format = DateTimePickerFormat.Custom;
            this.dateTimePickerHeure.CustomFormat = "HH:mm:ss";
            this.dateTimePickerHeure.ShowUpDown = true;
            this.dateTimePickerHeure.Font = new Font("Tahoma", 14F);
            this.dateTimePickerHeure.Location = new Point(100, 57);
            this.dateTimePickerHeure.Size = new Size(200, 32);
            this.Controls.Add(this.dateTimePickerHeure);

            Dialogue.addBoutonsOKAnnuler(this, "OK", null, 12F, 110, 160, new Size(140, 50), out this.buttonOK, out this.buttonAnnuler);
            Dialogue.setDialogue(this, this.buttonOK, this.buttonAnnuler, new Size(315, 175), "Date et heure");
            this.ResumeLayout(false);
        }
    }
}
