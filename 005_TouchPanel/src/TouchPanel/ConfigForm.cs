/*
 * Event handlers of the touch panel's configuration dialog. They act on the client object and on
 * the static TouchPanelCongig.config, and report results through message boxes or flash messages.
 * Handlers that need the caller to act next store an Action in _action, and for a state change
 * also a value in _newState. They then set DialogResult to OK, which closes the modal form. The
 * two load buttons subscribe to the client's completion events, and the Closing handler removes
 * those subscriptions and closes the backup store.
 */
using QUAMERA;
using MIVENIX;
using System;
using System.Windows.Forms;
using QUAMERADialog;

namespace TouchPanel
{
    public partial class ConfigForm : Form
    {
        /// <summary>
        /// Packs the client object and a progress callback together, so loading all photos can run
        /// as a parameterless method, the shape a ThreadStart needs.
        /// </summary>
        internal class ThreadLoadPhotoInfos
        {
            private TouchPanelClientObject _touchPanelClientObject;
            private ProgressDelegate _progress;
            public ThreadLoadPhotoInfos(TouchPanelClientObject v_touchPanelClientObject, ProgressDelegate v_progress)
            {
                _touchPanelClientObject = v_touchPanelClientObject;
                _progress = v_progress;
            }
            public void loadAllPhotosToFile()
            {
                _touchPanelClientObject.loadAllPhotosToFile(_progress);
            }
        }
        /// <summary>
        /// The value a handler leaves in _action before closing the dialog with OK, telling the
        /// caller what to do next.
        /// </summary>
        public enum Action
        {
            none,
            close,
            restart,
            loadIndividus,
            loadPhotos,
            MAJFromFile,
            MAJfromServeur,
            secours,
            loadIndividusFromTextFile,
            changeState
        }
        private delegate void loadPhotoDelegate();

        /// <summary>
        /// Does nothing without a client and only flashes a message when the backup store holds no
        /// passages. After exporting, it refreshes the count label and closes the dialog with
        /// Action.secours.
        /// </summary>
        private void buttonSecoursExport_Click(object sender, EventArgs e)
        {
            if (_touchPanelClientObject == null)
                return;

            if (getSecours().count == 0)
            {
                MessageForm.ShowFlash("Auncun passage à exporter");
                return;
            }

            this.getSecours().exportPassages(_touchPanelClientObject);

            displaySecours();

            _action = Action.secours;
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Builds the backup store once and caches it in _secours. It uses the client's own store
        /// when there is one, otherwise a new Secours. It returns null while no client is set, so
        /// callers must check for null.
        /// </summary>
        private Secours getSecours()
        {
            if (_secours != null)
                return _secours;

            if (_touchPanelClientObject == null)
                return null;

            if (_touchPanelClientObject == null || _touchPanelClientObject.secours == null)
                _secours = new Secours();
            else
                _secours = _touchPanelClientObject.secours;
            return _secours;
        }
        private void displaySecours()
        {
            if (getSecours() != null)
                this.labelNSecours.Text = getSecours().count.ToString();

            // The checkbox mirrors the saved configuration value, not the state of the store.
            this.checkBoxSecoursMode.Checked = TouchPanelCongig.config.secoursMode;
        }
        /// <summary>
        /// Any error from closing the backup store is ignored, so the handler unsubscriptions below
        /// still run.
        /// </summary>
        private void ConfigForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (_secours != null)
                    _secours.close();
            }
            catch
            {
            }
            if (_touchPanelClientObject != null)
            {
                // Removing a newly built delegate works because delegates compare equal by target
                // and method.
                _touchPanelClientObject.loadListIndividuEnded -= new EventHandler(_touchPanelClientObject_loadListIndividusEnded);
                _touchPanelClientObject.loadFichierBadgesEnded -= new EventHandler(_touchPanelClientObject_loadFichierBadgesEnded);
            }
        }

        /// <summary>
        /// Only acts for the photocopy service; it creates default parameters when none exist
        /// before opening the editor.
        /// </summary>
        private void buttonPhotocopieParams_Click(object sender, EventArgs e)
        {
            if (TouchPanelCongig.config.service == Service.C_Photocopie)
            {
                if (TouchPanelCongig.config.photocopieParams == null)
                    TouchPanelCongig.config.photocopieParams = new PhotocopieParams();

                PhotocopieParamsForm f = new PhotocopieParamsForm(TouchPanelCongig.config.photocopieParams);
                f.ShowDialog();

                // Whenever the photocopy parameters name a relay port above 0, the top-level relay
                // port is reset to 0. The text box then shows the resulting value.
                if (TouchPanelCongig.config.photocopieParams.phidgetInitComNumberRelay > 0)
                    TouchPanelCongig.config.phidgetInitComNumberRelay = 0;

                this.textBox_phidgetInitComNumberRelay.Text = TouchPanelCongig.config.phidgetInitComNumberRelay.ToString();
            }
        }
        /// <summary>
        /// Index 2 maps to photocopy and 3 to access. Any other index, including -1 for no
        /// selection, maps to restauration.
        /// </summary>
        private Service getServiceCombo()
        {
            switch (this.comboBoxService.SelectedIndex)
            { 
                case 2:
                    return Service.C_Photocopie;

                case 3:
                    return Service.C_Acces;

                default:
                    return Service.C_Restauration;
            }
        }
        /// <summary>
        /// Shows the parameters button for every service except restauration, and hides the
        /// top-level relay port and the validate/close option for photocopy.
        /// </summary>
        private void setService(Service v_service)
        {
            this.checkBox_photocopie.Checked = v_service == Service.C_Photocopie;
            this.buttonPhotocopieParams.Visible = v_service != Service.C_Restauration;
            this.textBox_phidgetInitComNumberRelay.Visible = v_service != Service.C_Photocopie;
            this.label_phidgetInitComNumberRelay.Visible = v_service != Service.C_Photocopie;
            this.checkBox_showValiderFermer.Visible = v_service != Service.C_Photocopie;
        }

        private void checkBox_photocopie_CheckStateChanged(object sender, EventArgs e)
        {

        }

        private void comboBoxService_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Changes the saved service but only updates the parameters button, not the other
            // controls that setService handles.
            TouchPanelCongig.config.service = this.getServiceCombo();
            this.buttonPhotocopieParams.Visible = TouchPanelCongig.config.service != Service.C_Restauration;
        }

        private void checkBox_photocopie_CheckStateChanged_1(object sender, EventArgs e)
        {
            // Unchecking always falls back to restauration, even if access was chosen in the combo
            // before.
            if (this.checkBox_photocopie.Checked)
                TouchPanelCongig.config.service = Service.C_Photocopie;
            else
                TouchPanelCongig.config.service = Service.C_Restauration;
            setService(TouchPanelCongig.config.service);
        }

        private void buttonLoadListIndividusFromFile_Click(object sender, EventArgs e)
        {
            // Does nothing without a client; the list is reloaded only when the user confirms a
            // file in the dialog.
            if (this._touchPanelClientObject == null)
                return;

            MessageForm.ShowFlash("Sélectionner le fichier 'individus.txt' à importer");

            OpenFileDialog f = new OpenFileDialog();
            f.FileName = "individus.txt";
            if (f.ShowDialog() == DialogResult.OK)
            {
                _touchPanelClientObject.loadListIndividusFromTextFile(f.FileName);
                MessageForm.ShowFlash("La liste des individus a été rechargée");
            }       
        }

        private void textBox_serverIP_TextChanged(object sender, EventArgs e)
        {

        }

        private void buttonserverPortDefault_Click(object sender, EventArgs e)
        {
            // Puts the default port into the text box; nothing is saved until the configuration is
            // stored elsewhere.
            this.textBoxserverPort.Text = TouchPanelCongig.serverPort_defaut.ToString();
        }

        private void buttonDeleteAllPhotosWithoutIndividus_Click(object sender, EventArgs e)
        {
            if (this._touchPanelClientObject == null)
                return;
            try
            {
                // The wait cursor is reset after the try/catch, so it is restored on both success
                // and failure.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                // Returns how many photos were deleted, and that number is shown to the user.
                int n = _touchPanelClientObject.deletePhotosWithoutIndividu();
                MessageBox.Show("terminé - " + n.ToString() + " photos supprimées");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur " + ex.Message);
            }
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }

        private void buttonDeleteAllPhotos_Click(object sender, EventArgs e)
        {
            if (this._touchPanelClientObject == null)
                return;
            try
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                // Any failure shows a generic error without the exception text.
                _touchPanelClientObject.deleteAllPhotos();
                MessageBox.Show("terminé");
            }
            catch
            {
                MessageBox.Show("Erreur");
            }
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }

        private void buttonNPhotos_Click(object sender, EventArgs e)
        {
            if (this._touchPanelClientObject == null)
                return;
            try
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                // The count comes back from the client and is shown in a message box; errors show
                // the exception message instead.
                int n = _touchPanelClientObject.getCountPhotos();
                MessageBox.Show(n.ToString() + " photos");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur " + ex.Message);
            }
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }

        private void buttonSendFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog f = new OpenFileDialog();
            if (f.ShowDialog() != DialogResult.OK)
                return;

            // A file that vanished between the dialog and this check is skipped silently.
            if (!System.IO.File.Exists(f.FileName))
                return;

            sendFileAsynch(f.FileName);
        }
        /// <summary>
        /// Synchronous variant: it blocks until the client has sent the file, and reports any
        /// failure as a generic error.
        /// </summary>
        public void sendFile(string filename)
        {
            if (_touchPanelClientObject == null)
                return;
            try
            {
                _touchPanelClientObject.sendFile(filename);
                MessageForm.ShowFlash("Envoi terminée");
            }
            catch
            {
                MessageBox.Show("Erreur d'envoi");
            }
        }
        /// <summary>
        /// The ended event reports the outcome, so this method only catches errors raised while
        /// starting the send. Those errors are logged to the console and flashed.
        /// </summary>
        public void sendFileAsynch(string filename)
        {
            try
            {
                SendFileAsynch f = new SendFileAsynch(filename);
                f.ended += new QUAMERATimeOutThreadAction.EndedEventHandler(sendFileAsynch_Ended);
                f.execute();
            }
            catch (Exception e)
            {
                QUAMERAConsoleCE.addLine("Erreur sendFileAsynch " + e.Message);
                MessageForm.ShowFlash("Erreur sendFileAsynch " + e.Message);
            }
        }

        /// <summary>
        /// Builds one message from the result, logs it and flashes it. Errors while reporting are
        /// ignored.
        /// </summary>
        private void sendFileAsynch_Ended(object sender, QUAMERATimeOutThreadAction.EndedEventArgs e)
        {
            try
            {
                string _s;
                if (!e.endedOK())
                {
                    _s = "Erreur d'envoi du fichier : " + e.erreur;
                }
                else
                {
                    _s = "le fichier a été envoyé";
                }

                QUAMERAConsoleCE.addLine(_s);
                MessageForm.ShowFlash(_s);
            }
            catch
            {
            }
        }

        private void checkBoxSecoursMode_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void buttonAddBadgesProx_Click(object sender, EventArgs e)
        {
            // Each code is appended only when the text does not already contain it, with ';'
            // between entries. A code that appears inside a longer entry also counts as present.
            if (textBox_badgeConfig.Text.IndexOf("314160") == -1)
            {
                if (textBox_badgeConfig.Text != "")
                    textBox_badgeConfig.Text += ";";
                textBox_badgeConfig.Text += "314160";
            }
            if (textBox_badgeForcerRefus.Text.IndexOf("0A00099921") == -1)
            {
                if (textBox_badgeForcerRefus.Text != "")
                    textBox_badgeForcerRefus.Text += ";";
                textBox_badgeForcerRefus.Text += "0A00099921";
            }
            if (textBox_badgeForcerRefus.Text.IndexOf("314159") == -1)
            {
                if (textBox_badgeForcerRefus.Text != "")
                    textBox_badgeForcerRefus.Text += ";";
                textBox_badgeForcerRefus.Text += "314159";
            }
        }

        /// <summary>
        /// Same merge as the proximity button, with one different code in the refusal list.
        /// </summary>
        private void buttonAddBadgesCodeBarre_Click(object sender, EventArgs e)
        {
            if (textBox_badgeConfig.Text.IndexOf("314160") == -1)
            {
                if (textBox_badgeConfig.Text != "")
                    textBox_badgeConfig.Text += ";";
                textBox_badgeConfig.Text += "314160";
            }
            if (textBox_badgeForcerRefus.Text.IndexOf("314159") == -1)
            {
                if (textBox_badgeForcerRefus.Text != "")
                    textBox_badgeForcerRefus.Text += ";";
                textBox_badgeForcerRefus.Text += "314159";
            }
            if (textBox_badgeForcerRefus.Text.IndexOf("000009999923") == -1)
            {
                if (textBox_badgeForcerRefus.Text != "")
                    textBox_badgeForcerRefus.Text += ";";
                textBox_badgeForcerRefus.Text += "000009999923";
            }
        }

        private void buttonBadgesClear_Click(object sender, EventArgs e)
        {
            // Empties both lists in the form only; nothing is stored here.
            textBox_badgeForcerRefus.Text = "";
            textBox_badgeConfig.Text = "";
        }

        private void buttonLoadFichierBadges_Click(object sender, EventArgs e)
        {
            try
            {
                // Subscribes before starting the load, so the completion message shows when the
                // client raises its event. With no client, the exception is caught here and its
                // message is flashed.
                _touchPanelClientObject.loadFichierBadgesEnded += new EventHandler(_touchPanelClientObject_loadFichierBadgesEnded);
                _touchPanelClientObject.loadFichierBadgesFromServeurAsynch();
            }
            catch (Exception ex)
            {
                MessageForm.ShowFlash(ex.Message);
            }
        }

        void _touchPanelClientObject_loadFichierBadgesEnded(object sender, EventArgs e)
        {
            MessageForm.ShowFlash("Fichier badge chargé");
        }

        private void labelServeurConnection_ParentChanged(object sender, EventArgs e)
        {

        }

        private void comboBox_comNumberServerAcces_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void buttonMAJContinue_Click(object sender, EventArgs e)
        {
            // Closes the dialog so the caller performs the update from the server; the flash only
            // announces the restart.
            this._action = Action.MAJfromServeur;
            MessageForm.ShowFlash("Le programme va être redémarré");
            this.DialogResult = DialogResult.OK;
        }

        private void ButtonOpenRelay_Click(object sender, EventArgs e)
        {

        }

        private void ButtonOpenRelay_Click_1(object sender, EventArgs e)
        {
            // Asks the client to open its relay; does nothing when no client is set.
            if (_touchPanelClientObject != null)
                _touchPanelClientObject.openRelay();
        }

        private void checkBox_AccesNotActif_CheckStateChanged(object sender, EventArgs e)
        {
            // Checked blocks the panel, unchecked returns it to waiting for a badge. Either change
            // closes the dialog at once with Action.changeState, so the caller applies _newState.
            if (this.checkBox_AccesNotActif.Checked)
                _newState = TouchPanelClientObject.State.blocked;
            else
                _newState = TouchPanelClientObject.State.waitingBadge;

            _action = Action.changeState;
            this.DialogResult = DialogResult.OK;
        }

        private void buttonLoadListIndividusFromFile_Click_1(object sender, EventArgs e)
        {
            try
            {
                // In backup mode the list comes from a local text file through the file handler.
                // Otherwise it is loaded from the server in the background, and a completion
                // handler reports when the load ends.
                if (TouchPanelCongig.config.secoursMode)
                    buttonLoadListIndividusFromFile_Click(null, null);
                else
                {
                    _touchPanelClientObject.loadListIndividuEnded += new EventHandler(_touchPanelClientObject_loadListIndividusEnded);
                    _touchPanelClientObject.loadListIndividusAsynch(true, true, true);

                    MessageForm.ShowFlash("Le chargement des individus est lancé. Un message sera affiché à la fin");
                }
            }
            catch (Exception ex)
            {
                MessageForm.ShowFlash(ex.Message);
            }
        }

        void _touchPanelClientObject_loadListIndividusEnded(object sender, EventArgs e)
        {
            MessageForm.ShowFlash("Fichier individus chargé");
        }

        private void checkBox_loadListIndividusOnService_CheckStateChanged(object sender, EventArgs e)
        {

        }

        private void tabPagePeriph_Click(object sender, EventArgs e)
        {

        }

        private void textBox2_TextChanged(object sender, EventArgs e)
        {

        }

        private void checkBoxDisconnectAfterEachCall_Click(object sender, EventArgs e)
        {
            // The setting applies at once to every ClientSocket through the static field. It is
            // written to the configuration file only if the user confirms.
            ClientSocket.disconnectAfterEachCall = checkBoxDisconnectAfterEachCall.Checked;

            if (MessageForm.Confirm("Voulez vous enregistrer cette valeur dans le fichier de configuration"))
            {
                TouchPanelCongig.config.disconnectAfterEachCall = ClientSocket.disconnectAfterEachCall;
                TouchPanelCongig.config.saveToFileAsynch();
            }
        }

        private void checkBoxDisconnectAfterEachCall_CheckStateChanged(object sender, EventArgs e)
        {

        }

        private void buttonRestartMIVENIXServeur_Click(object sender, EventArgs e)
        {
            try
            {
                // Targets the server at the configured IP; errors are shown with their message.
                ClientSocketServeurControl.restartServeur_static(TouchPanelCongig.config.serverIP);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erreur " + ex.Message);
            }        
        }

        private void bindingSource2_CurrentChanged(object sender, EventArgs e)
        {

        }
    }
}
