using System;
using System.Drawing;
using QUAMERA;
using ClientMIVENIXCommon;

#if QUAMERA
using QUAMERAMessage = QUAMERA.QUAMERAMessageCE;
using QUAMERATimer = QUAMERA.QUAMERATimerCE;
using QUAMERATimerCallBack = QUAMERA.QUAMERATimerCallBackCE;
using QUAMERAString = QUAMERA.QUAMERAStringCE;
using QUAMERAConvert = QUAMERA.QUAMERAConvertCE;
using QUAMERADateTime = QUAMERA.QUAMERADateTimeCE;
using QUAMERAApplication = QUAMERA.QUAMERAApplicationCE;
using QUAMERAConfig = QUAMERA.QUAMERAConfigCE;
#else
using QUAMERAMessage = System.Windows.Forms.MessageBox;
using QUAMERATimer = System.Threading.Timer;
using QUAMERATimerCallBack = System.Threading.TimerCallback;
using QUAMERAApplication = System.Windows.Forms.Application;
using System.Windows.Forms;
#endif

namespace TouchPanel
{
    public class DisplayClass
    {
        #region statics 
        public static MIVENIX.Service service{
            get{
                if (tcObject!=null)
                    return tcObject.serviceCurrent();
                else
                    return MIVENIX.TouchPanelCongig.config.serviceCurrent(DateTime.Now);
            }
        }
        public static TouchPanelClientObject tcObject;
        public static bool Borne_PreEncaissement = false;

        #endregion

        public string nomprenom = "";
        public string badge = "";
        public string badgelu = "";
        public string division = "";
        public string solde = "";
        public string credit = "";
        public Image photo;
        public string mainMsg = "";
        public bool mainMsgOnBottom = false;
        public enum MessageType
        {
            noType,
            waitbadge,
            error,
            serveurNotConnected,
            tryConnect,
            checkAccesResultOK,
            checkAccesResultError,
            photocopie

        }
        public MessageType messageType=MessageType.noType;

        public string secondMsg="";
        public string infos = "";
        public string compteur = "";
        public bool showStopButton=false;
        public bool showLogoQUAMERA = false;

        public Color soldeColor = ColorConfig.textFormMain;
        public Color msgColor = ColorConfig.textFormMain;

        public bool changeIndividu = true;
        public bool changeMainMessage = true;
        public bool changeAccesMsg = true;
        public bool changeInfo = true;
        public bool changeCompteur = true;
        public bool changeCredit = true;

        private void initDisplayNothing()
        {
            changeIndividu = false;
            changeMainMessage = false;
            changeAccesMsg = false;
            changeInfo = false;
            changeCompteur = false;
            changeCredit = false;
            showStopButton = false;
            showLogoQUAMERA = false;
        }

        public static DisplayClass DisplayWaitBadge()
        {
            DisplayClass d = new DisplayClass();
            d.messageType = MessageType.waitbadge;
            string msg="Passez votre badge";
            if (MIVENIX.TouchPanelCongig.config.mainMessageWait != "")
                msg = MIVENIX.TouchPanelCongig.config.mainMessageWait;
            if (Borne_PreEncaissement)
            {
                d.mainMsg = "Borne de Pré-encaissement";
                d.secondMsg = msg;
            }
            else
                d.mainMsg = msg;

            if (service == MIVENIX.Service.C_Reservation)
            {
                d.secondMsg = "pour réserver un repas";
                d.changeCompteur = true;
            }
            else
                d.changeCompteur = false;

            d.showLogoQUAMERA = true;
            return d;
        }
        public static DisplayClass DisplayError(string msg)
        {
            DisplayClass d = new DisplayClass();
            d.messageType = MessageType.error;
            d.mainMsg = "Erreur";
            d.secondMsg = msg;
            d.msgColor = ColorConfig.msgRefus;
            return d;
        }

        public static DisplayClass DisplayServeurNotConnected()
        {
            DisplayClass d = new DisplayClass();
            d.messageType = MessageType.serveurNotConnected;
            d.mainMsg = "Serveur non connecté";
            d.secondMsg = "";
            d.msgColor = ColorConfig.msgRefus;
            return d;
        }
        public static DisplayClass DisplayTryConnect()
        {
            DisplayClass d = new DisplayClass();
            d.messageType = MessageType.tryConnect;
            d.mainMsg = "Connexion au serveur";
            d.secondMsg = "Connexion en cours ...";
            d.msgColor = ColorConfig.msgRefus;
            return d;
        }
        public static DisplayClass DisplayMainMessage(string msg)
        {
            DisplayClass d = new DisplayClass();
            d.messageType = MessageType.noType;
            d.mainMsg = msg;
            d.msgColor = ColorConfig.textFormMain;

            return d;
        }
        public static DisplayClass DisplayDetailMessage(string main, string detail)
        {
            DisplayClass d = new DisplayClass();
            d.mainMsg = main;
            d.secondMsg = detail;
            d.msgColor = ColorConfig.textFormMain;
            return d;
        }
        public static DisplayClass DisplayDetailErrorMessage(string main, string detail)
        {
            DisplayClass d = new DisplayClass();
            d.mainMsg = main;
            d.secondMsg = detail;
            d.msgColor = ColorConfig.msgRefus;
            return d;
        }
        public static DisplayClass DisplayCheckAccesResult(MIVENIX.CheckAccesInfos v_checkAccesInfos)
        {
            return DisplayCheckAccesResult(v_checkAccesInfos, true);
        }
        public static DisplayClass DisplayCheckAccesResult(MIVENIX.CheckAccesInfos v_checkAccesInfos, bool addPhotoIfHavePhoto)
        {
            DisplayClass dt = new DisplayClass();
            if (v_checkAccesInfos.codeRetour == MIVENIX.codeAcces.Passage_Autorise)
                dt.messageType = MessageType.checkAccesResultOK;
            else
                dt.messageType = MessageType.checkAccesResultError;

            dt.mainMsgOnBottom = true;

            if (v_checkAccesInfos.codeRetour == MIVENIX.codeAcces.Passage_Autorise)
            {
                if (service == MIVENIX.Service.C_Photocopie)
                {
                    loadPhotocopienewBadge(dt);
                }
                else if (v_checkAccesInfos.service == MIVENIX.Service.C_Reservation)
                {
                    dt.mainMsg = "Repas réservé";
                    dt.secondMsg = QUAMERADateTime.DayOfWeekToFrenchString(v_checkAccesInfos.dateRepasResa) + " " + v_checkAccesInfos.dateRepasResa.ToString("dd") + " " + QUAMERADateTime.getFrenchMonthShort(v_checkAccesInfos.dateRepasResa.Month);
                }
                else
                {
                    dt.mainMsg = "Passage autorisé";
                    if (v_checkAccesInfos.message != "" && v_checkAccesInfos.service == MIVENIX.Service.C_Acces)
                        dt.secondMsg = v_checkAccesInfos.message;
                }
                dt.msgColor = ColorConfig.msgAccept;
            }
            else if (v_checkAccesInfos.codeRetour == MIVENIX.codeAcces.Badge_technique)
            {
                dt.mainMsg = v_checkAccesInfos.message;
                dt.msgColor = ColorConfig.msgRefus;
            }
            else if (v_checkAccesInfos.codeRetour == MIVENIX.codeAcces.Print_codeBarre)
            {
                dt.mainMsg = "Prenez votre ticket";
                dt.msgColor = ColorConfig.msgAccept;
            }
            else
            {
                if (v_checkAccesInfos.service == MIVENIX.Service.C_Reservation)
                {
                    dt.mainMsg = "Réservation refusée";
                }
                else
                {
                    dt.mainMsg = "Passage refusé";
                }

                if ((v_checkAccesInfos.codeRetour == MIVENIX.codeAcces.Erreur_inconnue | v_checkAccesInfos.codeRetour == MIVENIX.codeAcces.NotDefined) & v_checkAccesInfos.message != "")
                    dt.secondMsg += v_checkAccesInfos.message;
                else
                {
                    dt.secondMsg = MIVENIX.codeAccesStr.toString(v_checkAccesInfos.codeRetour);
                    if (v_checkAccesInfos.message != "" && v_checkAccesInfos.message != dt.secondMsg)
                        dt.secondMsg += " : " + v_checkAccesInfos.message;
                }
                dt.msgColor = ColorConfig.msgRefus;
            }

            if (v_checkAccesInfos.individu != null)
            {
                dt.nomprenom = v_checkAccesInfos.individu.NomPrenom;
                if (v_checkAccesInfos.individu.Badge != "")
                    dt.badge = "Badge : " + v_checkAccesInfos.individu.Badge;
                if (v_checkAccesInfos.individu.divisionDes != "")
                    dt.division = "Division : " + v_checkAccesInfos.individu.divisionDes;
                if (MIVENIX.TouchPanelCongig.config.displaySolde)
                {
                    if ((MIVENIX.TouchPanelCongig.config.displaySoldeStudents & v_checkAccesInfos.individu.IsEleve) | !v_checkAccesInfos.individu.IsEleve)
                    {
                        if (v_checkAccesInfos.displaySolde)
                        {
                            if (!(MIVENIX.TouchPanelCongig.config.displaySoldeNRepasSeulForStudents && v_checkAccesInfos.individu.IsEleve))
                                dt.solde = "Solde :  " + QUAMERA.QUAMERAConvert.currencyToString(v_checkAccesInfos.soldeService) + " euros ";
                        }
                    }
                }

                string displayNRepas = "";
                if (service == MIVENIX.Service.C_Photocopie)
                {
                    if (v_checkAccesInfos.NPhotosMax > 0 || v_checkAccesInfos.creditRepas > 0)
                    {
                        if (v_checkAccesInfos.NPhotosMax > 0)
                            displayNRepas = "Crédit session : " + v_checkAccesInfos.NPhotosMax.ToString();
                        if (v_checkAccesInfos.creditRepas != v_checkAccesInfos.NPhotosMax && v_checkAccesInfos.creditRepas > 0)
                            dt.solde = "Crédit compte :  " + v_checkAccesInfos.creditRepas.ToString();
                    }
                }
                if (v_checkAccesInfos.service == MIVENIX.Service.C_Restauration && v_checkAccesInfos.displaySolde)
                {
                    if (v_checkAccesInfos.creditRepasExists())
                    {
                        displayNRepas = "Crédit Repas : " + v_checkAccesInfos.creditRepas.ToString();
                    }
                    else if (v_checkAccesInfos.finDroitsExists())
                        displayNRepas += "Fin de droits : " + v_checkAccesInfos.finDroits.ToString("dd/MM/yy");

                }
                dt.credit = displayNRepas;


                if (addPhotoIfHavePhoto && v_checkAccesInfos.individu.photo!=null && v_checkAccesInfos.individu.photo.Length > 1)
                {
                    try
                    {
                        dt.photo = QUAMERAConvert.StreamToImage(v_checkAccesInfos.individu.photo);
                    }
                    catch
                    {
                    }


                }
            }
            else
            {
                dt.nomprenom = v_checkAccesInfos.GetBadgeTypeDisplay_Or_Nomprenom(false);
            }
            if (service == MIVENIX.Service.C_Reservation)
                dt.compteur = "";
            else
                dt.compteur = countPassagesToString(v_checkAccesInfos.countPassageOnReader, v_checkAccesInfos.countPassageOnService);
            return dt;
        }
        public static string countPassagesToString(int countOnReader, int countOnService)
        {
            if (countOnReader <= 0 && countOnService <= 0)
                return "";
            if (!MIVENIX.TouchPanelCongig.config.displayTotalPassagesOnService && countOnReader <= 0)
                return "";

            if (countOnReader == countOnService)
                return  countOnReader.ToString();
            string countStr = countOnReader.ToString();
            if (countOnService>0 && MIVENIX.TouchPanelCongig.config.displayTotalPassagesOnService)
                countStr = countStr + " / " + countOnService.ToString();
            return countStr;
        }

        public static DisplayClass DisplaySoldesIndividus(MIVENIX.IndivInfoSolde soldesIndiv)
        {
            DisplayClass dt = new DisplayClass();
            dt.messageType = MessageType.checkAccesResultOK;

            if (soldesIndiv.codeRetour == MIVENIX.codeAcces.Passage_Autorise)
            {
                dt.mainMsgOnBottom = true;
                dt.mainMsg = "";
            }
            else
            {
                dt.mainMsgOnBottom = false;
                dt.mainMsg="";
                dt.secondMsg = MIVENIX.codeAccesStr.toString(soldesIndiv.codeRetour);
                dt.msgColor = ColorConfig.msgRefus;
            }

            if (soldesIndiv.ID != 0)
            {
                dt.nomprenom = soldesIndiv.NomPrenom;
                if (soldesIndiv.Badge != "")
                    dt.badge = "Badge : " + soldesIndiv.Badge;
                if (soldesIndiv.divisionDes != "")
                    dt.division = "Division : " + soldesIndiv.divisionDes;

                dt.solde = "Solde restauration : " + QUAMERAConvert.currencyToString(soldesIndiv.soldeResto) + " euros ";

                if (soldesIndiv.soldeResto < 0)
                    dt.soldeColor = ColorConfig.msgRefus;
                else if (soldesIndiv.soldeResto > 0)
                    dt.soldeColor = ColorConfig.msgAccept;
                else
                    dt.soldeColor = ColorConfig.textFormMain;
                if (!soldesIndiv.isForfait)
                {
                    if (soldesIndiv.creditRepas >= 0)
                    {
                        dt.credit = "Crédit repas : " + soldesIndiv.creditRepas.ToString();
                    }

                    if (soldesIndiv.creditRepas == 0)
                        dt.soldeColor = ColorConfig.msgRefus;
                }

                if (soldesIndiv.photo != null && soldesIndiv.photo.Length > 1)
                {
                    try
                    {
                        dt.photo = QUAMERAConvert.StreamToImage(soldesIndiv.photo);
                    }
                    catch
                    {
                    }
                }
            }

            if (soldesIndiv.NPreEncaissement < 0)
            {
                dt.compteur =soldesIndiv.NPreEncaissement.ToString();
            }
            
            return dt;
        }
            
        public static DisplayClass DisplayPhotocopieInfos(MIVENIX.PhotocopieEventArgs e)
        {
            DisplayClass mt = new DisplayClass();
            switch (e.eventType)
            {
                case MIVENIX.PhotocopieEventArgs.EventType.ended:
                    mt.mainMsg = "Photocopie terminée";
                    mt.secondMsg = "Photocopies faites : " + e.count.ToString();
                    mt.infos = "";
                    mt.initDisplayNothing();
                    mt.changeMainMessage = true;
                    mt.changeAccesMsg = true;
                    mt.changeInfo = true;
                    mt.mainMsgOnBottom = true;
                    mt.msgColor = ColorConfig.msgAccept;
                    mt.showStopButton = false ;
                    if (e.max > 0)
                    {
                        mt.changeCredit = true ;
                        mt.credit = "Crédit : " + (e.max - e.count).ToString();
                    }
                    break;
                case MIVENIX.PhotocopieEventArgs.EventType.newBadge:
                    mt.initDisplayNothing();

                    loadPhotocopienewBadge(mt);
                    break;

                case MIVENIX.PhotocopieEventArgs.EventType.countChange:
                    mt.secondMsg = "Photocopies faites : " + e.count.ToString();
                    mt.initDisplayNothing();
                    mt.changeAccesMsg = true;
                    mt.mainMsgOnBottom = true;
                    mt.msgColor = ColorConfig.msgAccept;
                    mt.showStopButton = true;
                    if (e.max > 0)
                    {
                        mt.changeCredit = true;
                        mt.credit = "Crédit session : " + (e.max - e.count).ToString();
                    }
                    break;
            }
            return mt;
        }
        private static void loadPhotocopienewBadge(DisplayClass d)
        {
            d.mainMsg = "Photocopie en cours ...";
            d.secondMsg = "";
            d.infos = "Repassez votre badge ou cliquez sur 'STOP' pour terminer la session";
            d.changeMainMessage = true;
            d.changeAccesMsg = true;
            d.changeInfo = true;
            d.msgColor = ColorConfig.msgAccept;
            d.showStopButton=true;

        }

        public static string[] toAfficheur(MIVENIX.CheckAccesInfos v_checkAccesInfos)
        {
            DisplayClass dt = DisplayCheckAccesResult(v_checkAccesInfos, false);
            string[] lines = new string[2];
            lines[0] = dt.nomprenom;
            if (dt.secondMsg != "")
                lines[1] = dt.secondMsg;
            else
                lines[1] = dt.mainMsg;
            return lines;
        }
}}
