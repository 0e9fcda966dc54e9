/*
 * Handles the events of the touch panel's configuration form, which read and write the shared
 * MIVENIX.TouchPanelCongig.config object. Saving has two paths: rewrite the XML configuration file
 * from the raw text shown in the detail tab, or copy every general-tab control into the config
 * object and persist it with saveToFile. Many handlers record the requested follow-up in the
 * _action field and set DialogResult, which ends the modal ShowDialog call. Photo loading runs on
 * a worker thread while the UI thread pumps messages until the shared loadPhotoEnded event is
 * signalled.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Net.Sockets;
using System.Resources;
using QUAMERA;
using MIVENIX;


namespace TouchPanel
{
    public partial class ConfigForm : Form
    {
        /// <summary>
        /// Saves the configuration in one of two ways, chosen by the tab that is showing. Both
        /// paths finish through buttonRestart_Click, which closes the form with a restart request.
        /// In the general path, any exception is shown as a flash message and the form stays open.
        /// In that case saveToFile is not reached, although fields assigned before the failing step
        /// have already changed in memory.
        /// </summary>
        private void buttonSaveGeneral_Click(object sender, EventArgs e)
        {
            // The raw file path is taken only when the detail tab is selected and the memo holds
            // more than 5 characters. A cleared or nearly empty memo falls through to the general
            // save, so it can never overwrite the file.
            if (tabControlConfig.TabPages[tabControlConfig.SelectedIndex] == tabPageConfigDetail && textBoxXMLFile.Text.Length > 5)
            {
                //on est dans l'onglet de config détaillé et on a fait de petites modifications directement sur le fichir de config
                //On va juste remplacer le fichier de config par le complément indiqué dans le textbox de ce rpogramme.
                //mais avant on fait un copie de l'ancien fichier dans le fichier avec suffixe '.old'
                MIVENIX.TouchPanelCongig.save_a_copy_of_XMLFile();

                // StreamWriter opened on a path without an append flag truncates the existing
                // file. The text is therefore fully replaced, after the backup copy made just
                // above.
                using (StreamWriter wfile = new StreamWriter(MIVENIX.TouchPanelCongig.XMLFilename))
                {
                    string newLine = "";
                    // Rebuilds the lines by hand. Each '\r' ends a line and each '\n' is dropped,
                    // so "a\r\nb" is written as the two lines "a" and "b". A bare '\n' with no
                    // '\r' before it is simply removed, which joins "a\nb" into "ab".
                    for (int i = 0; i < textBoxXMLFile.Text.Length; i++)
                    {
                        if (textBoxXMLFile.Text[i] == '\r')
                        {
                            wfile.WriteLine(newLine);
                            newLine = "";
                        }
                        else if (textBoxXMLFile.Text[i] != '\n')
                        {
                            newLine += textBoxXMLFile.Text[i];
                        }
                    }
                    // Text after the last '\r' is written only if it is not blank. A trailing line
                    // made of spaces is therefore lost, while a real last line without a newline
                    // is kept.
                    if (newLine.Trim().Length > 0)
                        wfile.WriteLine(newLine);
                }

                MessageForm.ShowFlash("Configuration sauvegardée. Le programme va être redémarré ");
                // Sets the restart action and DialogResult OK, which closes the form. The return
                // skips the general save below, so the controls never overwrite the file that was
                // just written.
                buttonRestart_Click(null, null);
                return;
            }
            //sinon on est dans la config général, on va utiliser la méthode setconfig de Touchpanelconfig qui vérifie la cohérence des élements saisis
            try
            {

                // The combo index is cast straight to the enum, so the order of the combo items
                // must match the enum values. With no selection, the old value is kept.
                if (comboBox_serverAccesType.SelectedIndex > -1)
                    MIVENIX.TouchPanelCongig.config.serverAccesType = (MIVENIX.ServerAccesType)comboBox_serverAccesType.SelectedIndex;
                MIVENIX.TouchPanelCongig.config.serverIP = textBox_serverIP.Text;
                // Stores the list position, not the item text, so position 0 is saved as 0. With
                // no selection, the previous value stays.
                if (comboBox_comNumberServerAcces.SelectedIndex > -1)
                    MIVENIX.TouchPanelCongig.config.comNumberServerAcces = (byte)comboBox_comNumberServerAcces.SelectedIndex;
                

                // Unlike most fields here, a bad reader ID aborts the whole save. The thrown
                // message reaches the outer catch, which displays it, and nothing is written to
                // disk.
                try
                {
                    MIVENIX.TouchPanelCongig.config.readerID = int.Parse(textBox_readerID.Text);
                }
                catch
                {
                    throw new Exception("l'identifiant du lecteur doit être un nombre entier");
                }


                // No selection is stored as level 0, the same value as picking the first entry.
                if (comboBoxLogLevel.SelectedIndex >-1)
                    MIVENIX.TouchPanelCongig.config.logLevel= comboBoxLogLevel.SelectedIndex;
                else
                    MIVENIX.TouchPanelCongig.config.logLevel = 0;


                MIVENIX.TouchPanelCongig.config.showDivision = checkBox_showDivision.Checked;
                MIVENIX.TouchPanelCongig.config.showValiderFermer = checkBox_showValiderFermer.Checked;
                MIVENIX.TouchPanelCongig.config.showMessage = checkBox_showMessage.Checked;
                MIVENIX.TouchPanelCongig.config.noLoadListIndividusOnStart = checkBox_noLoadListIndividusOnStart.Checked;
                MIVENIX.TouchPanelCongig.config.loadFichierBadgesfromServeur = checkBox_loadFichierBadgesfromServeur.Checked;

                MIVENIX.TouchPanelCongig.config.modeCompteur = checkBoxModeCompteur.Checked;

                // The four badge reader combos and the counter combo store the list index
                // directly. No selection falls back to 0, so "nothing selected" and "first item"
                // become the same saved value.
                if (comboBox_comNumberCompteur.SelectedIndex > -1)
                    MIVENIX.TouchPanelCongig.config.comNumberCompteur = (byte)comboBox_comNumberCompteur.SelectedIndex;
                else
                    MIVENIX.TouchPanelCongig.config.comNumberCompteur = 0;
                if (comboBox_comNumberBadgeReaderSerial.SelectedIndex > -1)
                    MIVENIX.TouchPanelCongig.config.comNumberSerialBadgeReader = comboBox_comNumberBadgeReaderSerial.SelectedIndex;
                else
                    MIVENIX.TouchPanelCongig.config.comNumberSerialBadgeReader = 0;
                if (comboBox_comNumberBadgeReaderSerial2.SelectedIndex > -1)
                    MIVENIX.TouchPanelCongig.config.comNumberSerialBadgeReader2 = comboBox_comNumberBadgeReaderSerial2.SelectedIndex;
                else
                    MIVENIX.TouchPanelCongig.config.comNumberSerialBadgeReader2 = 0;
                if (comboBox_comNumberBadgeReaderSerial3.SelectedIndex > -1)
                    MIVENIX.TouchPanelCongig.config.comNumberSerialBadgeReader3 = comboBox_comNumberBadgeReaderSerial3.SelectedIndex;
                else
                    MIVENIX.TouchPanelCongig.config.comNumberSerialBadgeReader3 = 0;
                if (comboBox_comNumberBadgeReaderSerial4.SelectedIndex > -1)
                    MIVENIX.TouchPanelCongig.config.comNumberSerialBadgeReader4 = comboBox_comNumberBadgeReaderSerial4.SelectedIndex;
                else
                    MIVENIX.TouchPanelCongig.config.comNumberSerialBadgeReader4 = 0;


                // An unparsable delay keeps the current config value and writes it back into the
                // text box, so the screen shows the value that is actually kept.
                try
                {
                    MIVENIX.TouchPanelCongig.config.showMessageDelayMs = int.Parse(textBox_showMessageDelayMs.Text);
                }
                catch
                {
                    textBox_showMessageDelayMs.Text = MIVENIX.TouchPanelCongig.config.showMessageDelayMs.ToString();
                }
                MIVENIX.TouchPanelCongig.config.ticketTitre = textBox_titreTicket.Text;
                MIVENIX.TouchPanelCongig.config.activeTimerCheckConnexionIfConnected = checkBox_activeTimerCheckConnexionIfConnected.Checked;
                MIVENIX.TouchPanelCongig.config.activeTimerCheckConnexionIfNotConnected = checkBox_activeTimerCheckConnexionIfNotConnected.Checked;
                MIVENIX.TouchPanelCongig.config.activeTimerCheckConnexionIfSecoursMode = checkBox_activeTimerCheckConnexionIfSecoursMode.Checked;
                MIVENIX.TouchPanelCongig.config.resaForNextRepas = checkBoxResaForNextRepas.Checked;
                MIVENIX.TouchPanelCongig.config.resaDeleteAllowedForNextDay = checkBox_resaDeleteAllowedForNextDay.Checked;
                MIVENIX.TouchPanelCongig.config.confirmEachResa = checkBoxconfirmEachResa.Checked;
                MIVENIX.TouchPanelCongig.config.closeResaOnValidation = checkBoxcloseResaOnValidation.Checked;
                // The empty catch blocks below leave the previous value in place when the text is
                // not a valid int. For example, "abc" or an empty box keeps the old delay without
                // any message.
                try
                {
                    MIVENIX.TouchPanelCongig.config.displayMsgAccesDelay_ms = int.Parse(textBox_displayMsgAccesDelay_ms.Text);
                }
                catch
                {
                }
                try
                {
                    MIVENIX.TouchPanelCongig.config.openRelayDelay_ms = int.Parse(textBox_openRelayDelay_ms.Text);
                }
                catch
                {
                }
                try
                {
                    MIVENIX.TouchPanelCongig.config.openRelay2Delay_ms = int.Parse(textBox_openRelay2Delay_ms.Text);
                }
                catch
                {
                }
                try
                {
                    MIVENIX.TouchPanelCongig.config.openRelay3Delay_ms = int.Parse(textBox_openRelay3Delay_ms.Text);
                }
                catch
                {
                }
                try
                {
                    MIVENIX.TouchPanelCongig.config.openRelay4Delay_ms = int.Parse(textBox_openRelay4Delay_ms.Text);
                }
                catch
                {
                }

                // Here a bad or empty reader ID resets the value to 0 rather than keeping the old
                // one, unlike the relay delays above.
                try
                {
                    MIVENIX.TouchPanelCongig.config.readerID_COM1 = int.Parse(textBox_readerID_COM1.Text);
                }
                catch
                {
                    MIVENIX.TouchPanelCongig.config.readerID_COM1 = 0;
                }
                try
                {
                    MIVENIX.TouchPanelCongig.config.readerID_COM2 = int.Parse(textBox_readerID_COM2.Text);
                }
                catch
                {
                    MIVENIX.TouchPanelCongig.config.readerID_COM2 = 0;
                }
                try
                {
                    MIVENIX.TouchPanelCongig.config.readerID_COM3 = int.Parse(textBox_readerID_COM3.Text);
                }
                catch
                {
                    MIVENIX.TouchPanelCongig.config.readerID_COM3 = 0;
                }
                try
                {
                    MIVENIX.TouchPanelCongig.config.readerID_COM4 = int.Parse(textBox_readerID_COM4.Text);
                }
                catch
                {
                    MIVENIX.TouchPanelCongig.config.readerID_COM4 = 0;
                }
                try
                {
                    MIVENIX.TouchPanelCongig.config.readerID_USB = int.Parse(textBox_readerID_USB.Text);
                }
                catch
                {
                    MIVENIX.TouchPanelCongig.config.readerID_USB = 0;
                }

                // Byte.Parse accepts only 0 to 255. "300", "-1" or an empty box all land in the
                // catch and store 0.
                try
                {
                    MIVENIX.TouchPanelCongig.config.phidgetInitComNumberRelay = Byte.Parse(textBox_phidgetInitComNumberRelay.Text);
                }
                catch
                {
                    MIVENIX.TouchPanelCongig.config.phidgetInitComNumberRelay = 0;
                }

                // These two checkbox reads are wrapped in try/catch even though they only copy a
                // bool. Any exception from the config setter is ignored, and the save carries on.
                try
                {
                    MIVENIX.TouchPanelCongig.config.isBornePreEncaissement = checkBox_isBornePreEncaissement.Checked;
                }
                catch
                {
                }
                try
                {
                    MIVENIX.TouchPanelCongig.config.borneConsultation = checkBox_isBorneConsultation.Checked;
                }
                catch
                {
                }
                MIVENIX.TouchPanelCongig.config.borneEnrollement = checkBoxBorneEnrollement.Checked;
                // The site list is saved trimmed, so leading and trailing spaces never reach the
                // file.
                MIVENIX.TouchPanelCongig.config.sitesID = textBoxSites.Text.Trim();
                // An empty box stores 0. Non-empty text that does not parse keeps the previous
                // maximum.
                if (textBox_secoursNPassageMaxIndividu.Text != "")
                {
                    try
                    {
                        MIVENIX.TouchPanelCongig.config.secoursNPassageMaxIndividu = int.Parse(textBox_secoursNPassageMaxIndividu.Text);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    MIVENIX.TouchPanelCongig.config.secoursNPassageMaxIndividu = 0;
                }
                if (textBox_ckeckCountPassageInterval_sec.Text != "")
                {
                    try
                    {
                        // The box is in seconds and the config field is in milliseconds. For
                        // example, "30" is stored as 30000. An empty box stores 0, and invalid
                        // text keeps the old interval.
                        MIVENIX.TouchPanelCongig.config.ckeckCountPassageInterval_ms = int.Parse(textBox_ckeckCountPassageInterval_sec.Text)*1000;
                    }
                    catch
                    {
                    }
                }
                else
                {
                    MIVENIX.TouchPanelCongig.config.ckeckCountPassageInterval_ms = 0;
                }
                
                // The port has no else branch, so an empty box leaves the previous port unchanged
                // rather than resetting it to 0.
                if (textBoxserverPort.Text != "")
                {
                    try
                    {
                        MIVENIX.TouchPanelCongig.config.serverPort = int.Parse(textBoxserverPort.Text);
                    }
                    catch
                    {
                    }
                }

                MIVENIX.TouchPanelCongig.config.loadListIndividusOnService = checkBox_loadListIndividusOnService.Checked;
                MIVENIX.TouchPanelCongig.config.loadListIndividusHeures = textBox_loadListIndividusHeures.Text;
                MIVENIX.TouchPanelCongig.config.badgeForcerRefus = textBox_badgeForcerRefus.Text;
                MIVENIX.TouchPanelCongig.config.badgeConfig = textBox_badgeConfig.Text;
                MIVENIX.TouchPanelCongig.config.compteurLecteurSeul = checkBoxCompteurLecteurSeul.Checked;
                // The checkbox expresses the negative ("do not display"), so its state is inverted
                // before it is stored.
                MIVENIX.TouchPanelCongig.config.displayTotalPassagesOnService = !checkBox_NoDisplayTotalPassagesOnService.Checked;
                MIVENIX.TouchPanelCongig.config.buttonForcerRefus = checkBox_buttonForcerRefus.Checked;
                MIVENIX.TouchPanelCongig.config.buttonConfig = checkBox_buttonConfig.Checked;
                MIVENIX.TouchPanelCongig.config.DisplayRestartServeur = checkBoxDisplayRestartServeur.Checked;
                MIVENIX.TouchPanelCongig.config.ticketBadge = checkBox_ticketBadge.Checked;
                MIVENIX.TouchPanelCongig.config.dupliqueurAffichage = checkBox_dupliqueurAffichage.Checked;
                // The combo index is cast to ModeleBadge. The item order must follow the enum, and
                // no selection leaves the model unchanged.
                if (comboBox_modelBadge.SelectedIndex >= 0)
                    MIVENIX.TouchPanelCongig.config.modelBadge = (MIVENIX.ModeleBadge)comboBox_modelBadge.SelectedIndex;

                // Unlike the COM combos above, the printer, display and serial-command ports are
                // parsed from the combo text, not from its index. The items must therefore be
                // numeric text. A non-numeric item raises FormatException, and the outer catch
                // then cancels the whole save.
                if (comboBoxPrinterCom.SelectedIndex > -1)
                MIVENIX.TouchPanelCongig.config.printerCom = int.Parse(comboBoxPrinterCom.Text);
                else
                MIVENIX.TouchPanelCongig.config.printerCom = 0;

                MIVENIX.TouchPanelCongig.config.printTicketPassage = checkBox_printTicketPassage.Checked;
                MIVENIX.TouchPanelCongig.config.printerName = textBoxprinterName.Text;

                if (comboBoxAfficheurCom.SelectedIndex > -1)
                    MIVENIX.TouchPanelCongig.config.afficheurCom = int.Parse(comboBoxAfficheurCom.Text);
                else
                    MIVENIX.TouchPanelCongig.config.afficheurCom = 0;

                if (comboBoxSerialCommandCom.SelectedIndex > -1)
                    MIVENIX.TouchPanelCongig.config.serialCommandCom = int.Parse(comboBoxSerialCommandCom.Text);
                else
                    MIVENIX.TouchPanelCongig.config.serialCommandCom = 0;



                MIVENIX.TouchPanelCongig.config.buttonClose_show = checkBox_buttonClose_show.Checked;
                MIVENIX.TouchPanelCongig.config.buttonCafetOpen_show = checkBox_buttonCafetOpen.Checked;
                MIVENIX.TouchPanelCongig.config.badgeOublie = checkBox_badgeOublie.Checked;
                MIVENIX.TouchPanelCongig.config.buttonOpenRelay = checkBoxButtonOpenRelay.Checked;
                // Relay COM numbers, relay reader IDs and reader inputs use Byte.Parse. Any value
                // outside 0 to 255, or any non-numeric text, silently keeps the previous setting.
                try
                {
                    MIVENIX.TouchPanelCongig.config.comNumberRelay = Byte.Parse(textBox_comNumberRelay.Text);
                }
                catch
                {
                }

                try
                {
                    MIVENIX.TouchPanelCongig.config.comNumberRelay2 = Byte.Parse(textBox_comNumberRelay2.Text);
                }
                catch
                {
                }

                try
                {
                    MIVENIX.TouchPanelCongig.config.comNumberRelay3 = Byte.Parse(textBox_comNumberRelay3.Text);
                }
                catch
                {
                }

                try
                {
                    MIVENIX.TouchPanelCongig.config.comNumberRelay4 = Byte.Parse(textBox_comNumberRelay4.Text);
                }
                catch
                {
                }

                try
                {
                    MIVENIX.TouchPanelCongig.config.relay1_lecteurID = Byte.Parse(textBox_relay1_lecteurID.Text);
                }
                catch { }

                try
                {
                    MIVENIX.TouchPanelCongig.config.relay2_lecteurID = Byte.Parse(textBox_relay2_lecteurID.Text);
                }
                catch
                {
                }

                try
                {
                    MIVENIX.TouchPanelCongig.config.relay3_lecteurID = Byte.Parse(textBox_relay3_lecteurID.Text);
                }
                catch
                {
                }

                try
                {
                    MIVENIX.TouchPanelCongig.config.relay4_lecteurID = Byte.Parse(textBox_relay4_lecteurID.Text);
                }
                catch
                {
                }



                try
                {
                    MIVENIX.TouchPanelCongig.config.inputLecteur1 = Byte.Parse(textBox_inputLecteur1.Text);
                }
                catch
                {
                }
                try
                {
                    MIVENIX.TouchPanelCongig.config.inputLecteur2 = Byte.Parse(textBox_inputLecteur2.Text);
                }
                catch
                {
                }
                // For these four fields, an empty box means 0, and text that does not parse keeps
                // the previous value.
                try
                {
                    if (textBox_openRelayDelayInput1_ms.Text != string.Empty)
                        MIVENIX.TouchPanelCongig.config.openRelayDelayInput1_ms = int.Parse(textBox_openRelayDelayInput1_ms.Text);
                    else
                        MIVENIX.TouchPanelCongig.config.openRelayDelayInput1_ms = 0;
                }
                catch
                {
                }
                try
                {
                    if (textBox_openRelayDelayInput2_ms.Text != string.Empty)
                        MIVENIX.TouchPanelCongig.config.openRelayDelayInput2_ms = int.Parse(textBox_openRelayDelayInput2_ms.Text);
                    else
                        MIVENIX.TouchPanelCongig.config.openRelayDelayInput2_ms = 0;
                }
                catch
                {
                }
                try
                {
                    if (textBox_inputRelay1.Text != string.Empty)
                        MIVENIX.TouchPanelCongig.config.inputRelay1 = Byte.Parse(textBox_inputRelay1.Text);
                    else
                        MIVENIX.TouchPanelCongig.config.inputRelay1 = 0;
                }
                catch
                {
                }
                try
                {
                    if (textBox_inputRelay2.Text != string.Empty)
                        MIVENIX.TouchPanelCongig.config.inputRelay2 = Byte.Parse(textBox_inputRelay2.Text);
                    else
                        MIVENIX.TouchPanelCongig.config.inputRelay2 = 0;
                }
                catch
                {
                }

                // The checkbox is saved as a numeric flag: 1 when checked, 0 otherwise.
                if (checkBox_inputEtatRelay.Checked == true)
                    MIVENIX.TouchPanelCongig.config.inputEtatRelay = 1;
                else
                    MIVENIX.TouchPanelCongig.config.inputEtatRelay = 0;

                // An empty or invalid input number falls back to 0 rather than keeping the old
                // value.
                try
                {
                    MIVENIX.TouchPanelCongig.config.inputEmpecheAcces = Byte.Parse(textBox_inputEmpecheAcces.Text);
                }
                catch
                {
                    MIVENIX.TouchPanelCongig.config.inputEmpecheAcces = 0;
                }
                
                MIVENIX.TouchPanelCongig.config.inputEmpecheAccesOnHigh = checkBox_inputEmpecheAccesOnHigh.Checked;
                MIVENIX.TouchPanelCongig.config.EmpecheAccesMessage = textBox_EmpecheAccesMessage.Text;

                MIVENIX.TouchPanelCongig.config.displayRelayTest = checkBox_displayRelayTest.Checked;
                MIVENIX.TouchPanelCongig.config.serveurAction = checkBoxServeurAction.Checked;
                MIVENIX.TouchPanelCongig.config.mainMessageWait = textBox_mainMessageWait.Text;

                MIVENIX.TouchPanelCongig.config.loadListIndividuFromServeurWithMethodTextFile = checkBox_loadListIndividuFromServeurWithMethodTextFile.Checked;
                MIVENIX.TouchPanelCongig.config.prestationsDes = textBoxprestationsDes.Text;
                MIVENIX.TouchPanelCongig.config.prestationsID = textBoxPrestationsID.Text;
                MIVENIX.TouchPanelCongig.config.prestationChoisir = checkBoxPrestationChoisir.Checked;
                // The paper-end policy is saved as 0 for "no control" and 1 for "block". The value
                // 2 is used for every other state, including the case where neither of the first
                // two buttons is checked.
                if (radioButtonPaperNoControl.Checked)
                    MIVENIX.TouchPanelCongig.config.printerPaperEnd = 0;
                else if (radioButtonPaperBlock.Checked)
                    MIVENIX.TouchPanelCongig.config.printerPaperEnd = 1;
                else
                    MIVENIX.TouchPanelCongig.config.printerPaperEnd = 2;

                // This point is reached only when no step above threw. The config is persisted
                // first, and then the restart closes the form.
                MIVENIX.TouchPanelCongig.saveToFile();
                MessageForm.ShowFlash("Configuration sauvegardée. Le programme va être redémarré ");
                buttonRestart_Click(null, null);


            }
            catch (Exception ex)
            {
                // The form stays open, so the user can correct the field named in the message and
                // save again.
                MessageForm.ShowFlash(ex.Message);

            }

        }

        /// <summary>
        /// Closes the form without saving. Values already copied into the config object stay in
        /// memory only.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            this.Close();
        }


        /// <summary>
        /// Opens the test form modally on the shared client object. If that form reports
        /// closeAppli, the action becomes MAJfromServeur and the form closes.
        /// </summary>
        private void buttonTest_Click(object sender, EventArgs e)
        {
            using (TestForm testform = new TestForm(_touchPanelClientObject))
            {
                testform.ShowDialog();
                if (testform.closeAppli == true)
                {
                    this._action = Action.MAJfromServeur;
                    DialogResult = DialogResult.OK; // pour fermer l'appli avant la mise à jour!
                }
            }
        }

        private void button1_Click_1(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Persists the config object as it is now, without reading any control. Edits still
        /// sitting in the controls are not included.
        /// </summary>
        private void buttonSaveConfig_Click(object sender, EventArgs e)
        {
            // save config
            MIVENIX.TouchPanelCongig.saveToFile();
        }



        /// <summary>
        /// Replaces the configuration with defaults, but carries over the three server-access
        /// settings from the previous object. It then saves and calls buttonLoad_Click with null
        /// arguments, so that handler must not rely on sender or e.
        /// </summary>
        private void buttonDefaultConfig_Click(object sender, EventArgs e)
        {
            // reset default config
            TouchPanelCongig oldconfig = TouchPanelCongig.config;
            if (MessageForm.Confirm("Attention vous allez écraser la configuration courante, sauf les paramètres d'accés au serveur. Vérifiez les autres paramètres. CONFIRMEZ VOUS L'OPERATION ?"))
            {
                MIVENIX.TouchPanelCongig.config = new TouchPanelCongig();
                MIVENIX.TouchPanelCongig.config.setDefaultValues();
                // When no config existed before, the server settings also stay at their defaults.
                if (oldconfig != null)
                {
                    MIVENIX.TouchPanelCongig.config.serverAccesType = oldconfig.serverAccesType;
                    MIVENIX.TouchPanelCongig.config.serverIP = oldconfig.serverIP;
                    MIVENIX.TouchPanelCongig.config.comNumberServerAcces = oldconfig.comNumberServerAcces;
                }
                MIVENIX.TouchPanelCongig.saveToFile();
                buttonLoad_Click(null, null);
            }

        }






        /// <summary>
        /// Only records the close action. Unlike restart, it does not set DialogResult, so the form
        /// is not closed here.
        /// </summary>
        private void buttonCloseAppli_Click(object sender, EventArgs e)
        {
            this._action = Action.close;
        }

        /// <summary>
        /// Setting DialogResult on a modal form ends its ShowDialog call, and the restart request
        /// is left in _action.
        /// </summary>
        private void buttonRestart_Click(object sender, EventArgs e)
        {
            this._action = Action.restart;
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Opens the test form without checking closeAppli, so this button never changes _action.
        /// </summary>
        private void buttonTest_Click_1(object sender, EventArgs e)
        {
            using (TestForm testform = new TestForm(_touchPanelClientObject))
            {
                testform.ShowDialog();
            }
        }
        /// <summary>
        /// Cancel callback for the progress window. It signals stopLoadPhoto only after a load
        /// thread has been created. Any exception from Set is ignored, so cancelling never breaks
        /// the wait loop.
        /// </summary>
        private void cancelLoadPhoto(object sender, EventArgs e)
        {

            // arreter le chargement des photos
            if (this.threadLoadPhoto != null)
            {
                try
                {
                    this._touchPanelClientObject.stopLoadPhoto.Set();
                }
                catch
                {
                }
            }

        }

        private void button1_Click_2(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Loads all photos on a background thread while the UI keeps pumping messages. The user
        /// must confirm first, because the operation can be very long. Both the success and the
        /// error path end in loadPhotoEnded, which hides the progress window and shows the end
        /// message.
        /// </summary>
        private void buttonLoadPhoto_Click(object sender, EventArgs e)
        {

            if (!MessageForm.Confirm("Confirmer ? Attention, si le TouchPanel est relié au PC par liaison série, l'opération peut prendre plusieurs heures (entre 5 et 20 sec par photo) "))
                return;
            // The cancelable progress window returns the callback that the worker reports through,
            // and it wires cancelLoadPhoto to its cancel button.
            QUAMERA.ProgressDelegate progressCallback = WaitForm.ShowProgressCancelable("Chargement des photos en cours .... En liaison série, cela peut prendre plusieurs heures ...", cancelLoadPhoto);
            try
            {
                ThreadLoadPhotoInfos threadinfos = new ThreadLoadPhotoInfos(this._touchPanelClientObject, progressCallback);
                // A fresh non-signalled AutoResetEvent is created before the thread starts, so the
                // worker signals this instance and not one left over from an earlier run.
                this._touchPanelClientObject.loadPhotoEnded = new AutoResetEvent(false);

                this.threadLoadPhoto = new Thread(new ThreadStart(threadinfos.loadAllPhotosToFile));
                this.threadLoadPhoto.Start();
                // Blocks this handler until the worker signals the end, while still letting the
                // form process input such as the cancel button.
                waitForLoadPhotoEnded();
            }
            catch
            {
                MessageForm.Show("Erreur au chargement des photos");
            }
            loadPhotoEnded();
        }

        private void waitForLoadPhotoEnded()
        {
            // WaitOne(0, false) only polls, so it never blocks. Application.DoEvents keeps the UI
            // alive, and the 300 ms sleep keeps the loop from spinning. When the wait succeeds,
            // the AutoResetEvent resets itself.
            while (!this._touchPanelClientObject.loadPhotoEnded.WaitOne(0, false))
            {
                Application.DoEvents();
                Thread.Sleep(300);
            }
        }

        private void loadPhotoEnded()
        {
            WaitForm.Hide();
            MessageForm.Show("Le chargement des photos est terminé");
        }

        /// <summary>
        /// Tab 0 is free to open, and any other tab asks for badge confirmation once. Success is
        /// remembered in _controlOK, so later tab changes skip the check. A refusal switches back
        /// to tab 0; this raises the event again, but index 0 passes.
        /// </summary>
        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // When the password check is disabled, access is granted before any tab change is
            // tested.
            if (noCheckPassword)
                this._controlOK = true;
            if (tabControl1.SelectedIndex != 0 && !this._controlOK)
            {
                this._controlOK = (ConfirmBadgeForm.confirm() == DialogResult.OK);
                if (!this._controlOK)
                    tabControl1.SelectedIndex = 0;
            }
        }

        private void buttonhelp_Click(object sender, EventArgs e)
        {
            HelpForm.show();
        }


        /// <summary>
        /// In emergency mode, the list is reloaded locally from the file, and errors are shown as
        /// flash messages. Otherwise only the loadIndividus action is recorded. DialogResult is not
        /// set, so the form stays open.
        /// </summary>
        private void buttonReloadIndividus_Click(object sender, EventArgs e)
        {
            if (TouchPanelCongig.config.secoursMode)
            {
                #region
                try
                {
                    this.buttonLoadListIndividusFromFile_Click(null, null);
                }
                catch (Exception ex)
                {
                    MessageForm.ShowFlash(ex.Message);
                }
                #endregion
            }
            else
            {
                this._action = Action.loadIndividus;
            }
        }


        /// <summary>
        /// Copies every .jpg file from the folder of the chosen file into the photo storage. The
        /// chosen file only identifies the folder. Existing .jpg files directly in the photos path
        /// are deleted before the copy starts.
        /// </summary>
        private void buttonLoadPhotoFromFile_Click(object sender, EventArgs e)
        {

            MessageForm.ShowFlash("Sélectionner un fichier du dossier photo");
            OpenFileDialog fileDialog = new OpenFileDialog();


            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                string dest = MIVENIX.TouchPanelCongig.config.getPhotosPath();
                string motif = "*.jpg";
                string dir = QUAMERAFileNameFunctions.GetDirectory(fileDialog.FileName);
                string[] filesToCopy = Directory.GetFiles(dir, motif);

                // An empty source folder stops the operation unless the user confirms. The return
                // comes before any deletion, so refusing leaves the current photos in place.
                if (filesToCopy.Length == 0 && !MessageForm.Confirm("Il n'y a aucun fichier dans le dossier choisi, voulez vous continuer ?"))
                    return;

                if (!Directory.Exists(dest))
                    Directory.CreateDirectory(dest);
                // The deletion uses the same *.jpg pattern and looks only at the top level of
                // dest, not its subfolders.
                string[] previousFiles = Directory.GetFiles(dest, motif);
                foreach (string fileToDelete in previousFiles)
                {
                    File.Delete(fileToDelete);
                }

                QUAMERA.ProgressDelegate progressCallback = WaitForm.ShowProgress("Copie des photos en cours ...");
                try
                {
                    int i = 0;
                    foreach (string fileToCopy in filesToCopy)
                    {
                        // Progress is reported before each copy, using the index before the
                        // increment. With 10 files, the calls run from (10, 0) to (10, 9).
                        progressCallback(filesToCopy.Length, i++, string.Empty);
                        string fileNameCopy = Path.GetFileName(fileToCopy);
                        // photo <ID>.<date>.jpg : dans le dossier de son lot d'individus, où elle est cherchée (PhotosPath)
                        int id;
                        // Only the text before the first dot must be an integer. For example,
                        // "123.x.jpg" gives id 123. A name such as "abc.jpg" is skipped without a
                        // message.
                        if (!int.TryParse(fileNameCopy.Split('.')[0], out id))
                            continue;
                        string fileNameDest = QUAMERAFileNameFunctions.Concat(PhotosPath.dir(id), fileNameCopy);
                        // CreateDirectory does nothing when the folder already exists, so it is
                        // safe to call on every file.
                        Directory.CreateDirectory(Path.GetDirectoryName(fileNameDest));
                        // Overwrite is true, so a photo with the same name in the target folder is
                        // replaced.
                        File.Copy(fileToCopy, fileNameDest, true);
                    }
                }
                finally
                {
                    // The progress window is hidden even if a copy throws. The exception then
                    // leaves the handler, and the final message is not shown.
                    WaitForm.Hide();
                }
                MessageForm.ShowFlash("La copie est terminée");

            }
        }



        /// <summary>
        /// Prepares an update and lets the form close so that it can run. _action is reset first,
        /// so cancelling the first dialog leaves the action at none.
        /// </summary>
        private void buttonDoMAJFromFile_Click(object sender, EventArgs e)
        {
            try
            {

                this._action = Action.none;
                if (!MessageForm.Confirm("Confirmez vous le lancement de la procédure de mise à jour ?"))
                    return;

                this._action = Action.MAJFromFile;
                // The server option is offered only for IP access. Answering no, or having non-IP
                // access, keeps MAJFromFile.
                if (MIVENIX.TouchPanelCongig.config.serverAccesType == ServerAccesType.ip &&
                    MessageForm.Confirm("Mise à jour à partir du serveur : Cliquez OUI. A partir d'une clé USB : Cliquer NON"))
                {
                    // If the server download succeeds, the action becomes MAJfromServeur and Close
                    // is called. Execution still continues below, so the file prompt is skipped
                    // and DialogResult is set. If the download fails, the action stays MAJFromFile
                    // and the user is sent to the file selection.
                    if (this._touchPanelClientObject.loadMAJFromServeur() == true)
                    {
                        this._action = Action.MAJfromServeur;
                        MessageForm.ShowFlash("Des mises à jour ont été chargées, le programme va être redémarré");
                        this.Close();
                    }
                    else
                    {
                        MessageForm.ShowFlash("Aucune mise à jour n'a été chargé");
                    }

                }

                if (this._action == Action.MAJFromFile)
                {
                    MessageForm.Show("veuillez sélectionner un des fichiers à mettre à jour dans la boîte de dialogue qui va s'afficher. Il se trouve normalement dans /harddisk/Touchpanel/MAJ");
                }

                // Reached after every confirmed path, whether the server or the file source was
                // chosen. It ends the modal dialog so the update can proceed.
                DialogResult = DialogResult.OK; //pour fermer l'appli avant la mise à jour!

            }
            catch (Exception)
            {
                MessageForm.Show("Erreur de mise à jour . Veuillez refaire la MAJ ou cliquer sur 'Terminer la MAJ' si des fichiers ont été chargés (Nota : Ils sont dans 'Touchpanel/MAJ')");
            }

        }

        /// <summary>
        /// Downloads files from the server after confirmation, but only for IP access. With any
        /// other access type, nothing happens after the dialog. The form stays open in every case.
        /// </summary>
        private void buttonDoLoadFilesFromServeur_Click(object sender, EventArgs e)
        {
            try
            {
                this._action = Action.none;
                if (!MessageForm.Confirm("Confirmez vous le chargement des fichiers depuis le serveur ?"))
                    return;

                if (MIVENIX.TouchPanelCongig.config.serverAccesType == ServerAccesType.ip)
                {
                    if (this._touchPanelClientObject.loadFilesFromServeur() == true)
                    {
                        MessageForm.ShowFlash("Des fichiers ont été chargées, ils se trouvent dans le dossier 'download'");
                    }
                    else
                    {
                        MessageForm.ShowFlash("Aucun fichier chargé");
                    }

                }
            }
            catch (Exception)
            {
                MessageForm.Show("Erreur de chargement des fichiers");
            }


        }

        /// <summary>
        /// Index 0 shows the IP entry, keypad and port fields, and index 1 shows the COM port list.
        /// Any other index only clears the label and hides the port fields, leaving the IP box and
        /// the COM combo as they were.
        /// </summary>
        private void comboBox_serverAccesType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (comboBox_serverAccesType.SelectedIndex == 0)
            {
                labelServeurConnection.Text = "Adresse IP du serveur Pelmeno";
                textBox_serverIP.Visible = true;
                comboBox_comNumberServerAcces.Visible = false;
                panelNum.Visible = true;
                labelserverPort.Visible = true;
                textBoxserverPort.Visible = true;
            }
            else if (comboBox_serverAccesType.SelectedIndex == 1)
            {
                labelServeurConnection.Text = "Numéro port com";
                comboBox_comNumberServerAcces.Visible = true;
                textBox_serverIP.Visible = false;
                panelNum.Visible = false;
                labelserverPort.Visible = false;
                textBoxserverPort.Visible = false;
            }
            else
            {
                labelServeurConnection.Text = "";
                labelserverPort.Visible = false;
                textBoxserverPort.Visible = false;
            }

        }

        /// <summary>
        /// Shared keypad handler that appends the pressed button's text to textBox_current.
        /// textbox_GotFocus must have set that field first.
        /// </summary>
        private void button_numAdresseIP_0_Click(object sender, EventArgs e)
        {
            this.textBox_current.Text += ((Button)sender).Text;
        }

        /// <summary>
        /// The delete key clears the whole field, not just the last character.
        /// </summary>
        private void button_numAdresseIP_del_Click(object sender, EventArgs e)
        {
            this.textBox_current.Text = "";
        }

        /// <summary>
        /// Records which text box the keypad writes into and shows the keypad panel.
        /// </summary>
        private void textbox_GotFocus(object sender, EventArgs e)
        {
            if (sender == null) return;
            this.textBox_current = (TextBox)sender;
            this.panelNum.Visible = true;
        }

        /// <summary>
        /// Tab 10 is the raw configuration file tab. The file is loaded into the memo only the
        /// first time that tab is opened during the life of this form, because the flag is never
        /// reset. The DoEvents calls let the "opening" panel paint before the load blocks the UI,
        /// and let it disappear afterwards.
        /// </summary>
        private void tabControlConfig_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (tabControlConfig.SelectedIndex == 10)
                if (!messageAdvertConfigFileShown)
                {
                    messageAdvertConfigFileShown = true;
                    MessageForm.Show("Attention la modification directe du fichier de configuration est réservée aux 'administrateurs' ");
                    //affichage du panneau "ouverture en cours"
                    panelOpenningFile.Visible = true;
                    Application.DoEvents();
                    loadFileConfigToMemo();
                    Application.DoEvents();

                    //retrait du panneau "ouverture en cours"
                    panelOpenningFile.Visible = false;
                    Application.DoEvents();

                }
        }



        private void buttonClearLog_Click(object sender, EventArgs e)
        {
            QUAMERAConsoleCE.deleteContent();
        }

        private void buttonShowLog_Click(object sender, EventArgs e)
        {
            HelpForm.show(true);
        }

        /// <summary>
        /// Clears the in-memory list first and then deletes the file. If clearing throws, the file
        /// is not deleted, and the error is shown in a message box.
        /// </summary>
        private void buttonDeleteIndividus_Click(object sender, EventArgs e)
        {
            if (MessageForm.Confirm("Confirmez vous la suppression de la liste des individus ?"))
            {
                try
                {

                    this._touchPanelClientObject.listIndividus.clear();
                    LoadListIndividu.deleteFileIndividu();
                    MessageForm.ShowFlash("Le fichier des individus a été supprimé, il sera rechargé à la prochaine connexion");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }


        /// <summary>
        /// Toggles emergency mode. By the time this runs, the checkbox already holds the requested
        /// state. The sender check ignores calls that come from anything other than the checkbox
        /// itself.
        /// </summary>
        private void checkBoxSecoursMode_Click(object sender, EventArgs e)
        {
            if (sender != this.checkBoxSecoursMode) return;
            Boolean setVariableStartInSecoursMode = false;
            Boolean go = false;
            Boolean val_startInSecoursMode = TouchPanelCongig.config.startInSecoursMode;
            if (TouchPanelCongig.config.secoursMode)
                go = MessageForm.Confirm("Confirmer le passage en mode NORMAL");
            else
            {
                // The dialog edits copies passed by ref. A changed "only individuals in list"
                // option is written to the config right away, even if the user then cancels the
                // switch.
                bool val_secoursOnlyIndivInList = TouchPanelCongig.config.secoursOnlyIndivInList;
                go = SecoursConfigForm.confirmSecourMode(ref val_startInSecoursMode, ref val_secoursOnlyIndivInList);
                if (TouchPanelCongig.config.secoursOnlyIndivInList != val_secoursOnlyIndivInList)
                {
                    setVariableStartInSecoursMode = true;
                    TouchPanelCongig.config.secoursOnlyIndivInList = val_secoursOnlyIndivInList;
                }
            }
            // On cancel, the checkbox goes back to the mode that is really active.
            if (!go)
                checkBoxSecoursMode.Checked = TouchPanelCongig.config.secoursMode;
            else
                try
                {
                    TouchPanelCongig.config.secoursMode = checkBoxSecoursMode.Checked;
                    if (TouchPanelCongig.config.secoursMode)
                    {
                        checkDateTime();
                    }
                    else
                    {
                        // Returning to normal mode also clears the start-in-emergency flag, so the
                        // next start is normal.
                        val_startInSecoursMode = false;
                    }

                    if (this._touchPanelClientObject != null)
                        this._touchPanelClientObject.setSecoursMode();

                    if (TouchPanelCongig.config.startInSecoursMode != val_startInSecoursMode)
                    {
                        TouchPanelCongig.config.startInSecoursMode = val_startInSecoursMode;
                        setVariableStartInSecoursMode = true;
                    }

                    // The file is rewritten only when one of the persisted emergency options
                    // changed. Switching the mode alone does not save.
                    if (setVariableStartInSecoursMode) TouchPanelCongig.saveToFile(false);


                    // Closes the form with the secours action. If any step above throws, the empty
                    // catch keeps the form open instead.
                    this._action = Action.secours;
                    DialogResult = DialogResult.OK;
                }
                catch
                {
                }
            // The label follows the checkbox. The short DoEvents and sleep let the new text paint.
            if (checkBoxSecoursMode.Checked)
                checkBoxSecoursMode.Text = "Mode secours actif";
            else
                checkBoxSecoursMode.Text = "Mode secours inactif";
            Application.DoEvents();
            Thread.Sleep(30);


        }

        /// <summary>
        /// Flips the checkbox by hand and passes the checkbox as sender, so the guard in
        /// checkBoxSecoursMode_Click accepts the call.
        /// </summary>
        private void buttonSecoursONOFF_Click(object sender, EventArgs e)
        {
            this.checkBoxSecoursMode.Checked = !checkBoxSecoursMode.Checked;
            checkBoxSecoursMode_Click(this.checkBoxSecoursMode, null);
        }

        /// <summary>
        /// Asks whether the current date and time are correct. If the user says no, it lets the
        /// user edit them and applies the new value through ServeurDateTime.set. After setting, the
        /// time is read back, so the message shows what was actually applied. A failure in set is
        /// silently ignored.
        /// </summary>
        private void checkDateTime()
        {
            if (this._touchPanelClientObject == null) return;
            if (!MessageForm.Confirm("L'heure et la date indiquées sont-elles correctes : " + ServeurDateTime.getDateTime().ToString("HH':'mm':'ss") + " " + ServeurDateTime.getDateTime().ToString("dd/MM/yyyy")))
            {
                DateTime newDate = ServeurDateTime.getDateTime();
                if (GetDateTimeForm.getDateTime(ref newDate) == DialogResult.OK)
                {
                    try
                    {
                        ServeurDateTime.set(newDate);
                        DateTime t = ServeurDateTime.getDateTime();
                        MessageForm.ShowFlash(t.ToString("HH':'mm':'ss") + " " + ServeurDateTime.getDateTime().ToString("dd/MM/yyyy"));
                    }
                    catch
                    {
                    }
                }
            }
        }

    }
}
