/*
 * Lets an individual book or cancel meals on a touch screen. setIndividus stores the server's
 * IndividuResaInfos and builds one toggle per day. Valider compares the toggles with the recorded
 * bookings, then appends new requests or flags deletions in the same list. It sends the whole
 * object, replaces it with the reply and reports each request. Finally it removes entries that are
 * not recorded and rebuilds the toggles. _resaInfos holds the state shared by these steps and must
 * be set before Valider is pressed.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using QUAMERA;
using MIVENIX;

namespace TouchPanel
{
    /// <summary>
    /// Réservation des repas d'un individu : un bouton par jour réservable (config.resaNJours jours),
    /// enfoncé si le repas est réservé. "Valider" envoie les réservations ajoutées et supprimées au serveur
    /// (TouchPanelClientObject.saveIndividuResa) et affiche le résultat de chacune.
    /// </summary>
    public class ResaForm : Form
    {
        private TouchPanelClientObject _touchPanelClientObject;
        /// <summary>
        /// Holds both recorded bookings (enregistrer) and, during Valider, pending requests.
        /// retirerDemandes brings it back to recorded bookings only.
        /// </summary>
        private IndividuResaInfos _resaInfos;

        private Label labelNomPrenom;
        private Label labelMessage;
        private FlowLayoutPanel panelJours;
        private ListBox listBoxResultats;
        private Button buttonValider;
        private Button buttonFermer;

        public ResaForm(TouchPanelClientObject v_touchPanelClientObject)
        {
            _touchPanelClientObject = v_touchPanelClientObject;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.labelNomPrenom = new Label();
            this.labelNomPrenom.Font = new Font("Tahoma", 22F, FontStyle.Bold);
            this.labelNomPrenom.Location = new Point(10, 5);
            this.labelNomPrenom.Size = new Size(780, 40);
            this.labelNomPrenom.TextAlign = ContentAlignment.MiddleCenter;
            this.Controls.Add(this.labelNomPrenom);

            this.labelMessage = new Label();
            this.labelMessage.Font = new Font("Tahoma", 14F);
            this.labelMessage.Location = new Point(10, 45);
            this.labelMessage.Size = new Size(780, 28);
            this.labelMessage.TextAlign = ContentAlignment.MiddleCenter;
            this.Controls.Add(this.labelMessage);

            this.panelJours = new FlowLayoutPanel();
            this.panelJours.Location = new Point(10, 78);
            this.panelJours.Size = new Size(780, 250);
            this.panelJours.AutoScroll = true;
            this.Controls.Add(this.panelJours);

            this.listBoxResultats = new ListBox();
            this.listBoxResultats.Font = new Font("Tahoma", 11F);
            this.listBoxResultats.Location = new Point(10, 333);
            this.listBoxResultats.Size = new Size(540, 140);
            this.Controls.Add(this.listBoxResultats);

            this.buttonValider = new Button();
            this.buttonValider.Text = "Valider";
            this.buttonValider.Font = new Font("Tahoma", 18F, FontStyle.Bold);
            this.buttonValider.Location = new Point(560, 333);
            this.buttonValider.Size = new Size(230, 65);
            this.buttonValider.Click += new EventHandler(this.buttonValider_Click);
            this.Controls.Add(this.buttonValider);

            this.buttonFermer = Dialogue.addBoutonAnnuler(this, "Fermer", 18F, new Point(560, 408), new Size(230, 65));

            this.CancelButton = this.buttonFermer;
            this.BackColor = Color.White;
            this.ClientSize = new Size(800, 480);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ControlBox = false;
            this.TopMost = true;
            this.Text = "Réservation des repas";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Must be called before the form is used. displayJours and getResa iterate resas, so the
        /// list must not be null.
        /// </summary>
        public void setIndividus(IndividuResaInfos v_resaInfos)
        {
            _resaInfos = v_resaInfos;
            if (_resaInfos.individuInfos != null)
            {
                labelNomPrenom.Text = _resaInfos.individuInfos.NomPrenom;
                labelMessage.Text = _resaInfos.individuInfos.message;
            }
            displayJours();
        }

        /// <summary>
        /// un bouton par jour réservable à partir d'aujourd'hui (heure du serveur)
        /// </summary>
        private void displayJours()
        {
            panelJours.Controls.Clear();
            DateTime maintenant = ServeurDateTime.getDateTime();
            int nJours = TouchPanelCongig.config.resaNJours;
            Resa_jours_list joursList = TouchPanelCongig.config.resaJoursList();
            bool avecJoursList = joursList != null && joursList.list.Count > 0;

            // The loop includes both ends, so nJours + 1 candidate days starting today. With
            // resaNJours 7 on a Monday and no day list, Monday to the next Monday is scanned and
            // the weekend is skipped, giving 6 buttons.
            for (int i = 0; i <= nJours; i++)
            {
                DateTime jour = maintenant.Date.AddDays(i);
                if (avecJoursList)
                {
                    if (!joursList.resaAllowedForThisDayOfWeek(jour))
                        continue;
                }
                else if (jour.DayOfWeek == DayOfWeek.Saturday || jour.DayOfWeek == DayOfWeek.Sunday)
                {
                    continue;
                }
                CheckBox checkBoxJour = new CheckBox();
                checkBoxJour.Appearance = Appearance.Button;
                checkBoxJour.TextAlign = ContentAlignment.MiddleCenter;
                checkBoxJour.Font = new Font("Tahoma", 13F);
                checkBoxJour.Size = new Size(120, 55);
                checkBoxJour.Text = QUAMERADateTime.DayOfWeekToShortFrenchString(jour) + " " + jour.ToString("dd/MM");
                // The date is read back from the Tag in buttonValider_Click.
                checkBoxJour.Tag = jour;
                // Only recorded bookings check the box, so pending or rejected lines do not appear
                // as booked.
                checkBoxJour.Checked = getResa(jour) != null;
                checkBoxJour.BackColor = checkBoxJour.Checked ? ClientMIVENIXCommon.ColorConfig.msgAccept : Color.White;
                checkBoxJour.Enabled = !avecJoursList || joursList.resaAllowedNow_ForThisDay(jour, maintenant);
                checkBoxJour.CheckedChanged += new EventHandler(this.checkBoxJour_CheckedChanged);
                panelJours.Controls.Add(checkBoxJour);
            }
        }

        /// <summary>
        /// Keeps the colour in step with the state: booked days use the accept colour and the
        /// others stay white.
        /// </summary>
        private void checkBoxJour_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox checkBoxJour = (CheckBox)sender;
            checkBoxJour.BackColor = checkBoxJour.Checked ? ClientMIVENIXCommon.ColorConfig.msgAccept : Color.White;
        }

        /// <summary>
        /// la réservation enregistrée pour ce jour, null si aucune
        /// </summary>
        private ResaInfos getResa(DateTime jour)
        {
            // Entries not flagged enregistrer are ignored, so a request still waiting for the
            // server is not treated as a booking.
            foreach (ResaInfos resa in _resaInfos.resas)
            {
                if (resa.enregistrer && resa.jourReserved.Date == jour.Date)
                    return resa;
            }
            return null;
        }

        private void buttonValider_Click(object sender, EventArgs e)
        {
            listBoxResultats.Items.Clear();
            DateTime maintenant = ServeurDateTime.getDateTime();
            ArrayList modifiees = new ArrayList();
            // The panel holds only the CheckBoxes added by displayJours, which is what the cast
            // relies on.
            foreach (Control control in panelJours.Controls)
            {
                CheckBox checkBoxJour = (CheckBox)control;
                DateTime jour = (DateTime)checkBoxJour.Tag;
                ResaInfos resa = getResa(jour);
                // A checked day with no recorded booking becomes a new request, appended to the
                // list that will be sent.
                if (checkBoxJour.Checked && resa == null)
                {
                    if (TouchPanelCongig.config.confirmEachResa && !MessageForm.Confirm("Réserver le repas du " + QUAMERADateTime.getFrenchJourMonthShort(jour) + " ?"))
                        continue;
                    resa = new ResaInfos();
                    resa.individu = _resaInfos.individuInfos != null ? _resaInfos.individuInfos.ID : 0;
                    resa.jourReserved = jour;
                    resa.jourOfResa = maintenant;
                    resa.lecteur = TouchPanelCongig.config.readerID;
                    _resaInfos.resas.Add(resa);
                    modifiees.Add(resa);
                }
                else if (!checkBoxJour.Checked && resa != null)
                {
                    // Cancelling the next day's booking can be forbidden. Example: on 10/03,
                    // unchecking 11/03 only adds a message, and the booking stays.
                    if (!TouchPanelCongig.config.resaDeleteAllowedForNextDay && jour.Date == maintenant.Date.AddDays(1))
                    {
                        listBoxResultats.Items.Add("Suppression impossible pour le lendemain : " + QUAMERADateTime.getFrenchJourMonthShort(jour));
                        continue;
                    }
                    if (TouchPanelCongig.config.confirmEachResa && !MessageForm.Confirm("Supprimer la réservation du " + QUAMERADateTime.getFrenchJourMonthShort(jour) + " ?"))
                        continue;
                    // The recorded entry is flagged rather than removed, so the server receives
                    // the deletion request.
                    resa.doDelete = true;
                    modifiees.Add(resa);
                }
            }
            // Nothing to send. Redrawing resets any toggle whose confirmation was refused to its
            // recorded state.
            if (modifiees.Count == 0)
            {
                listBoxResultats.Items.Add("Aucune modification");
                displayJours();
                return;
            }

            IndividuResaInfos retour = null;
            // Shown when saveIndividuResa returns null without throwing.
            string erreur = "pas de réponse du serveur";
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                retour = _touchPanelClientObject.saveIndividuResa(_resaInfos);
            }
            catch (Exception ex)
            {
                erreur = ex.Message;
            }
            Cursor.Current = Cursors.Default;
            if (retour == null)
            {
                listBoxResultats.Items.Add("Erreur d'enregistrement : " + erreur);
                // After a failure, the unrecorded requests are removed and the deletion flags
                // reset, so the toggles show the bookings as they stood before.
                retirerDemandes();
                displayJours();
                return;
            }
            // The reply replaces the local list, and the results below are looked up in it.
            _resaInfos = retour;

            foreach (ResaInfos demande in modifiees)
            {
                // A reply line is matched by day and by the same doDelete flag. A deletion counts
                // as done when no flagged line remains for that day; otherwise its codeRetour is
                // shown. An addition shows its reply line, and nothing is shown if the reply has
                // none.
                ResaInfos resa = getResaRetour(demande.jourReserved, demande.doDelete);
                if (demande.doDelete && resa == null)
                    listBoxResultats.Items.Add("Réservation supprimée : " + QUAMERADateTime.getFrenchJourMonthShort(demande.jourReserved));
                else if (demande.doDelete)
                    listBoxResultats.Items.Add("Réservation non supprimée : " + QUAMERADateTime.getFrenchJourMonthShort(demande.jourReserved) + " (" + codeAccesStr.toString(resa.codeRetour) + ")");
                else if (resa != null)
                    listBoxResultats.Items.Add(resa.ToString());
            }
            if (_resaInfos.individuInfos != null)
                labelMessage.Text = _resaInfos.individuInfos.message;

            // The reply may contain refused or deletion lines. Cleaning them out leaves only
            // recorded bookings for the toggles.
            retirerDemandes();
            displayJours();

            if (TouchPanelCongig.config.closeResaOnValidation)
            {
                // Lets the form repaint the results before the flash message is shown.
                Application.DoEvents();
                MessageForm.ShowFlash(listToString());
                // Closes the dialog once the results have been shown.
                this.DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// la ligne de la réponse du serveur pour une demande (ajout ou suppression) de ce jour
        /// </summary>
        private ResaInfos getResaRetour(DateTime jour, bool doDelete)
        {
            // A match only counts for the same kind of request, so a deletion line and an addition
            // for the same day are told apart.
            foreach (ResaInfos resa in _resaInfos.resas)
            {
                if (resa.doDelete == doDelete && resa.jourReserved.Date == jour.Date)
                    return resa;
            }
            return null;
        }

        /// <summary>
        /// après l'envoi, seules restent les réservations enregistrées
        /// </summary>
        private void retirerDemandes()
        {
            // Entries are collected first because removing from an ArrayList during foreach makes
            // the enumerator throw.
            ArrayList aRetirer = new ArrayList();
            foreach (ResaInfos resa in _resaInfos.resas)
            {
                if (!resa.enregistrer)
                    aRetirer.Add(resa);
                // The deletion flag is reset on every entry, including the recorded bookings that
                // remain.
                resa.doDelete = false;
            }
            foreach (ResaInfos resa in aRetirer)
            {
                _resaInfos.resas.Remove(resa);
            }
        }

        /// <summary>
        /// Joins the result lines with QUAMERAFunctions.newLine, without a trailing separator, for
        /// the closing flash message.
        /// </summary>
        private string listToString()
        {
            string s = "";
            foreach (object ligne in listBoxResultats.Items)
            {
                if (s != "")
                    s += QUAMERAFunctions.newLine();
                s += ligne.ToString();
            }
            return s;
        }
    }
}
