/*
 * A test dialog for a barcode ticket printer on a serial link. The constructor fills the
 * barcode-type list from the printer's enum names and preselects ITF. Each button handler gets the
 * printer through getPrinter, which builds one from the configuration the first time if none was
 * passed in. The handler then sends a print or a paper-status request and writes either a
 * confirmation or the exception message into labelResultat. Errors therefore never leave the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using QUAMERA;
using MIVENIX;

namespace TouchPanel
{
    /// <summary>
    /// Test de l'imprimante de tickets code barre (Custom TG, liaison série)
    /// </summary>
    public class PrintTicketFormTest : Form
    {
        /// <summary>
        /// May be null when the form is built; getPrinter then creates it on the first click and
        /// keeps it for every later click.
        /// </summary>
        private PrinterCustomTGCodeBarreSerial _printer;

        private TextBox textBoxNomPrenom;
        private TextBox textBoxCodeBarre;
        private ComboBox comboBoxTypeCodeBarre;
        private Button buttonPrintCodeBarre;
        private Button buttonPrintBoisson;
        private Button buttonPaperStatut;
        private Button buttonFermer;
        private Label labelResultat;

        public PrintTicketFormTest(PrinterCustomTGCodeBarreSerial v_printer)
        {
            _printer = v_printer;
            InitializeComponent();
            // The items are the enum names as strings, so buttonPrintCodeBarre_Click can turn the
            // selected text back into the enum with Enum.Parse.
            foreach (string typeCB in Enum.GetNames(typeof(PrinterCustomTGCodeBarreSerial.TypeCB)))
            {
                comboBoxTypeCodeBarre.Items.Add(typeCB);
            }
            // The selection is made by string because the items are strings; InitializeComponent
            // must already have created the combo.
            comboBoxTypeCodeBarre.SelectedItem = PrinterCustomTGCodeBarreSerial.TypeCB.ITF.ToString();
        }

        /// <summary>
        /// Controls sit at fixed pixel positions. Fermer gets no click handler and acts only
        /// through its DialogResult of Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.textBoxNomPrenom = addTextBox("Nom prénom", 12);
            this.textBoxNomPrenom.Text = "TEST Ticket";
            this.textBoxCodeBarre = addTextBox("Code barre", 47);
            this.textBoxCodeBarre.Text = "123456789012";

            Label labelType = new Label();
            labelType.Text = "Type code barre";
            labelType.Location = new Point(12, 85);
            labelType.Size = new Size(140, 24);
            this.Controls.Add(labelType);
            this.comboBoxTypeCodeBarre = new ComboBox();
            this.comboBoxTypeCodeBarre.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxTypeCodeBarre.Location = new Point(155, 82);
            this.comboBoxTypeCodeBarre.Size = new Size(200, 24);
            this.Controls.Add(this.comboBoxTypeCodeBarre);

            this.buttonPrintCodeBarre = addButton("Imprimer code barre", 12, 125, new EventHandler(this.buttonPrintCodeBarre_Click));
            this.buttonPrintBoisson = addButton("Ticket boisson", 182, 125, new EventHandler(this.buttonPrintBoisson_Click));
            this.buttonPaperStatut = addButton("Etat du papier", 12, 180, new EventHandler(this.buttonPaperStatut_Click));
            this.buttonFermer = addButton("Fermer", 182, 180, null);
            this.buttonFermer.DialogResult = DialogResult.Cancel;

            this.labelResultat = new Label();
            this.labelResultat.Location = new Point(12, 240);
            this.labelResultat.Size = new Size(340, 60);
            this.Controls.Add(this.labelResultat);

            Dialogue.setDialogue(this, null, this.buttonFermer, new Size(365, 310), "Test imprimante ticket");
            this.ResumeLayout(false);
        }

        private TextBox addTextBox(string libelle, int y)
        {
            return Dialogue.addTextBox(this, libelle, y, 140, 200);
        }

        private Button addButton(string texte, int x, int y, EventHandler click)
        {
            Button button = new Button();
            button.Text = texte;
            button.Location = new Point(x, y);
            button.Size = new Size(165, 45);
            // A null handler is allowed, so a button can work only through its DialogResult, as
            // Fermer does.
            if (click != null)
                button.Click += click;
            this.Controls.Add(button);
            return button;
        }

        /// <summary>
        /// Lazy creation: the printer is built from the configured COM port and ticket title only
        /// when none was supplied.
        /// </summary>
        private PrinterCustomTGCodeBarreSerial getPrinter()
        {
            if (_printer == null)
                _printer = new PrinterCustomTGCodeBarreSerial(TouchPanelCongig.config.printerCom, TouchPanelCongig.config.ticketTitre);
            return _printer;
        }

        private void buttonPrintCodeBarre_Click(object sender, EventArgs e)
        {
            try
            {
                PrinterCustomTGCodeBarreSerial.TypeCB typeCB = (PrinterCustomTGCodeBarreSerial.TypeCB)Enum.Parse(typeof(PrinterCustomTGCodeBarreSerial.TypeCB), comboBoxTypeCodeBarre.Text);
                // long.Parse throws on non-digits or on more than 19 digits, and the catch shows
                // the error. Leading zeros are lost, so "00123" is sent as 123; the default
                // "123456789012" parses unchanged.
                getPrinter().print(textBoxNomPrenom.Text, long.Parse(textBoxCodeBarre.Text), typeCB);
                labelResultat.Text = "Ticket envoyé à l'imprimante";
            }
            catch (Exception ex)
            {
                labelResultat.Text = "Erreur : " + ex.Message;
            }
        }

        private void buttonPrintBoisson_Click(object sender, EventArgs e)
        {
            try
            {
                getPrinter().printTicketBoisson(textBoxNomPrenom.Text);
                labelResultat.Text = "Ticket boisson envoyé à l'imprimante";
            }
            catch (Exception ex)
            {
                labelResultat.Text = "Erreur : " + ex.Message;
            }
        }

        private void buttonPaperStatut_Click(object sender, EventArgs e)
        {
            try
            {
                // The paper status is read synchronously and shown through its ToString; a port
                // failure lands in the catch.
                labelResultat.Text = getPrinter().checkPaperStatutSync().ToString();
            }
            catch (Exception ex)
            {
                labelResultat.Text = "Erreur : " + ex.Message;
            }
        }
    }
}
