/*
 * Sends the commands queued in TOUCHPANEL_ACTION to the touch panels. A one-shot timer runs
 * checkActionToDo, which re-arms the timer only after a full pass, so passes never overlap. For
 * each touch panel that has an IP, getTouchPanelAction reads the pending rows and marks them done
 * in TOUCHPANEL_ACTION_DONE. It also fills _actionIds, which the send-failure handler then reads
 * to delete those done marks so the rows come back on the next pass. startChecking must be called
 * for polling to begin, and stopChecking ends it. sendCommandeToAll pushes a single command to
 * every panel without touching the tables.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using MIVENIX;
using QUAMERA;

namespace TouchPanel
{
    public class TouchPanel_action:
        MIVENIX.DataConnectedMIVENIX
    {
        /// <summary>
        /// This value sets both the first delay and the pause between passes, counted from the end
        /// of the previous pass; being static, it applies to every instance.
        /// </summary>
        public static int delayMs = 5000;
        /// <summary>
        /// Null whenever polling is stopped, which is how the callback knows not to re-arm.
        /// </summary>
        private Timer _timerCheckAction = null;
        /// <summary>
        /// Maps each command to the TOUCHPANEL_ACTION ids that produced it, for the last reader
        /// queried only, since each getTouchPanelAction call clears it.
        /// </summary>
        private Dictionary<MIVENIX.CheckAccesCommand.Command, List<Int32>> _actionIds = new Dictionary<MIVENIX.CheckAccesCommand.Command, List<Int32>>();

        public TouchPanel_action(MIVENIX.DataConnectionMIVENIX v_dataConnection)
            : base(v_dataConnection)
        {
        }

        #region TouchPanel_action

        /// <summary>
        /// Turns the pending rows for one reader, or for all readers, into a duplicate-free command
        /// list. Every row read is recorded as done right away, before anything is sent.
        /// </summary>
        public List<MIVENIX.CheckAccesCommand.Command> getTouchPanelAction(Int32 _readerID)
        {
            List<MIVENIX.CheckAccesCommand.Command> lcmd = new List<MIVENIX.CheckAccesCommand.Command>();
            _actionIds.Clear();

            // normalement on ne charge qu'un enregistrement
            string str = "select distinct todo.\"ACTION\" , todo.id from TOUCHPANEL_ACTION todo " +
                            " where (todo.LECTEUR=" + _readerID.ToString() + " or todo.LECTEUR is null) " + // enregistrement s'appliquant sur l'automate courant ou à tous
                            " and (current_timestamp - todo.\"dateheure_ask\" < 1) " + // on ne lance les commandes qui ont lieu pendant la plage horaire (sinon, les commandes non traitées en vont en cumulation et sont lancées au prochain démarrage) - au dela de 86400 = 1 jour
                            " and not exists " + // inexistant dans TOUCHPANEL_ACTION_DONE
                            " (select done.id from TOUCHPANEL_ACTION_DONE done where " +                            
                            " (done.lecteur is null or done.lecteur = " + _readerID.ToString() + ") " +
                             " and done.id = todo.id)" +
                            " order by todo.\"dateheure_ask\" desc";

            DataTable dt = _dataConnection.Select(str);

            foreach (DataRow row in dt.Rows)
            {
                // Action values outside 1 to 7 stay NO_COMMAND, and that command is still listed
                // and marked done.
                MIVENIX.CheckAccesCommand.Command cmd = MIVENIX.CheckAccesCommand.Command.NO_COMMAND;
                Int32 iAction = QUAMERADataRow.getInt(row, "ACTION");
                Int32 id = QUAMERADataRow.getInt(row, "id"); // identifiant de l'enregistrement dans TOUCHPANEL_ACTION

                switch (iAction)
                {
                    case 1: // la valeur est prise dans la datatable SELECT distinct "DESCRIPTION" from TOUCHPANEL_ACTION_TYPE
                        cmd = MIVENIX.CheckAccesCommand.Command.ACTION_LOAD_ALL_PHOTO;
                        break;
                    case 2:
                        cmd = MIVENIX.CheckAccesCommand.Command.ACTION_LOAD_INDIVIDU;
                        break;
                    case 3:
                        cmd = MIVENIX.CheckAccesCommand.Command.ACTION_LOAD_MAJ;
                        break;
                    case 4:
                        cmd = MIVENIX.CheckAccesCommand.Command.ACTION_RESTART;
                        break;
                    case 5:
                        cmd = CheckAccesCommand.Command.RELAYS_ALWAYS_OPEN;
                        break;
                    case 6:
                        cmd = CheckAccesCommand.Command.RELAYS_ALWAYS_CLOSE;
                        break;
                    case 7:
                        cmd = CheckAccesCommand.Command.RELAYS_ACTIVE;
                        break;
                }

                // Two rows with action 2 yield a single ACTION_LOAD_INDIVIDU in the list, but both
                // of their ids are kept in _actionIds so a failed send can reopen both.
                bool existDeja = false;
                foreach (MIVENIX.CheckAccesCommand.Command c in lcmd)
                    if (c == cmd) existDeja = true;

                if (existDeja == false)
                    lcmd.Add(cmd);

                if (!_actionIds.ContainsKey(cmd))
                    _actionIds[cmd] = new List<Int32>();
                _actionIds[cmd].Add(id);

                // The done mark is written before the send; checkActionToDo deletes it again if
                // sending this command fails.
                _dataConnection.Exec("insert into TOUCHPANEL_ACTION_DONE (id,lecteur,\"dateheure\") values (" + id.ToString() + "," + QUAMERAFirebird.NullIfZero(_readerID) + ", current_timestamp)");
            }

            return lcmd;

        }

        /// <summary>
        /// Fills the table by row count only, assuming the present rows are ids 1 to n: a count of
        /// 3 inserts ids 4 to 7. A single try covers all the inserts, so the first failing insert
        /// silently skips the rest.
        /// </summary>
        public void CheckTable_TOUCHPANEL_ACTION_TYPE_isComplete()
        {
            try
            {
                // ce programme rempli la table TOUCHPANEL_ACTION_TYPE s'il manque des lignes
                Int32 countAction = _dataConnection.SelectInt("select count(*) as countAction from TOUCHPANEL_ACTION_TYPE");

                if (countAction < 1)
                    _dataConnection.Exec("insert into TOUCHPANEL_ACTION_TYPE values (1,'Charger toutes les photos')");
                if (countAction < 2)
                    _dataConnection.Exec("insert into TOUCHPANEL_ACTION_TYPE values (2,'Charger la liste des individus')");
                if (countAction < 3)
                    _dataConnection.Exec("insert into TOUCHPANEL_ACTION_TYPE values (3,'Mettre à jour le programme')");
                if (countAction < 4)
                    _dataConnection.Exec("insert into TOUCHPANEL_ACTION_TYPE values (4,'Redémarrer le programme')");
                if (countAction < 5)
                    _dataConnection.Exec("insert into TOUCHPANEL_ACTION_TYPE values (5,'Forcer relais ouverts')");
                if (countAction < 6)
                    _dataConnection.Exec("insert into TOUCHPANEL_ACTION_TYPE values (6,'Forcer relais fermés')");
                if (countAction < 7)
                    _dataConnection.Exec("insert into TOUCHPANEL_ACTION_TYPE values (7,'Relais : mode normal')");

            }
            catch
            {
            }
        }



       #endregion

        #region divers
        /// <summary>
        /// Timer callback; the state argument is not used.
        /// </summary>
        public void checkActionToDo(Object state)
        {
            if (MIVENIX.PeriphList.periphs != null)
            {
                // il faut envoyer à tous les touchpanel les commandes de la table TOUCHPANEL_ACTION
                foreach (MIVENIX.Periph p in MIVENIX.PeriphList.periphs)
                {
                    if (p is MIVENIX.TouchPanel)
                    {
                        MIVENIX.TouchPanel t = p as MIVENIX.TouchPanel;

                        if (t.IP != null)
                        {
                            try
                            {
                                // Queried per panel just before its sends, so _actionIds still
                                // describes this panel when the catch below reads it.
                                List<CheckAccesCommand.Command> lcmd = getTouchPanelAction(t.Id);
                                foreach (CheckAccesCommand.Command cmd in lcmd)
                                {
                                    try
                                    {
                                        TCPClientTP.sendOneCommand(cmd, t.IP.ToString());
                                        QUAMERA.QUAMERAConsole.WriteLine("Envoi de la commande " + cmd.ToString() + " à " + t.ToString());
                                    }
                                    catch (Exception e)
                                    {
                                        QUAMERA.QUAMERAConsole.WriteLine("Erreur Envoi de la commande " + cmd.ToString() + " à " + t.ToString() + " : " + e.Message);
                                        // la commande n'a pas été envoyée : on la laisse à faire pour le prochain passage
                                        if (_actionIds.ContainsKey(cmd))
                                            foreach (Int32 actionId in _actionIds[cmd])
                                                _dataConnection.Exec("delete from TOUCHPANEL_ACTION_DONE where id = " + actionId.ToString() + " and lecteur " + (t.Id == 0 ? "is null" : "= " + t.Id.ToString()));
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                QUAMERAConsole.WriteLine("Erreur checkActionToDo : " + e.Message);
                            }
                        }
                    }
                }
            }

            // Reads the field once into a local so that a concurrent stopChecking cannot null it
            // between the test and Change; once stopped, no re-arm happens.
            Timer timer = _timerCheckAction;
            if (timer != null)
                timer.Change(delayMs, -1);
        }

        /// <summary>
        /// Unlike the polled path, nothing is stored, so a failed send is only logged and never
        /// retried.
        /// </summary>
        public void sendCommandeToAll(CheckAccesCommand.Command cmd)
        {
            if (MIVENIX.PeriphList.periphs != null)
            {
                // il faut envoyer à tous les touchpanel les commandes de la table TOUCHPANEL_ACTION
                foreach (MIVENIX.Periph p in MIVENIX.PeriphList.periphs)
                {
                    if (p is MIVENIX.TouchPanel)
                    {
                        MIVENIX.TouchPanel t = p as MIVENIX.TouchPanel;

                        if (t.IP != null)
                        {
                            try
                            {
                                TCPClientTP.sendOneCommand(cmd, t.IP.ToString());
                                QUAMERA.QUAMERAConsole.WriteLine("Envoi de la commande " + cmd.ToString() + " à " + t.ToString());
                            }
                            catch (Exception e)
                            {
                                QUAMERA.QUAMERAConsole.WriteLine("Erreur Envoi de la commande " + cmd.ToString() + " à " + t.ToString() + " : " + e.Message);
                            }
                        }
                    }
                }
            }
        }



        public void startChecking()
        {
            // Period -1 makes the timer fire once; checkActionToDo schedules each later pass
            // itself.
            _timerCheckAction = new Timer(new TimerCallback(checkActionToDo), null, delayMs, -1);
        }

        public void stopChecking()
        {
            // Disabling the timer and nulling the field together stop a callback already running
            // from re-arming it.
            if (_timerCheckAction != null)
                _timerCheckAction.Change(Timeout.Infinite, Timeout.Infinite);
            _timerCheckAction = null;
        }

        #endregion
    }
}
