/*
 * Supervises a separate TouchPanel.exe process and passes restart requests to the supervisor
 * through marker files. startControl launches the executable, polls it about once a second, and
 * stops polling when it exits, stops responding, or AskStop is called from another thread. The
 * child is killed unless it exited by itself; after a self-exit, restartAction is read from a
 * marker file named restart.<action> in the control folder. signalRestart creates that empty
 * marker and getRestartAction consumes it, then OnEnd is raised once the process handle is closed.
 */
using System;
using System.IO;
using System.Diagnostics;

using CodePPC;
using QUAMERA;

namespace TouchPanel
{
    /// <summary>
    /// direction du controle du processus du panel 
    /// en cas de blocage on peut redemarrer ou redemarrer et installer la derniere version
    /// </summary>
    public enum RestartAction
    {
        none,
        restart,
        majfromserveur,
        majfromfile
    }

    /// <summary>
    /// ce process permet de redemmarrer l'appli graphique de touchpanel trop sensible
    /// 
    /// le principe est le suivant
    /// cette appli est lancé d'abord
    /// ensuite elle démarre la gestion de touchpanel sur l'entête v_parameters fournie
    /// </summary>
    public class TouchPanelProcessControl
    {
        #region state

        /// <summary>
        /// Only running keeps the watch loop in startControl going; every other value ends it.
        /// </summary>
        public enum ProcessState
        {
            inconnu,
            running,
            nonReponse,
            stoppedByItself,
            stoppedByControler
        }

        private ProcessState _processState;
        public ProcessState processState
        {
            get
            {
                ProcessState _value;
                // The lock lets AskStop, called from another thread, publish stoppedByControler to
                // the polling loop without a torn read.
                lock (locker)
                {
                    _value = _processState;
                }
                return _value;
            }
            set
            {
                lock (locker)
                {
                    _processState = value;
                }
            }
        }

        #endregion

        /// <summary>
        /// Static, so every instance shares one lock object for its state.
        /// </summary>
        static object locker = new Object();

        /// <summary>
        /// Resolves TouchPanel.exe against the application folder and passes v_parameters as its
        /// command line.
        /// </summary>
        private static Process startProcess(string v_parameters)
        {
            String exeName = QUAMERAFileNameFunctions.AddToApplicationPath("TouchPanel.exe");
            return Process.Start(exeName, v_parameters);
        }

        /// <summary>
        /// fonction static permettant de démarrer (fonction statique donc, et exit dans la foulée)
        /// </summary>
        public static void startAndExit(string v_parameters)
        {
            Process process = startProcess(v_parameters);
            // Close only releases this handle; the started program keeps running.
            process.Close();
        }

       

        /// <summary>
        /// Set by startControl from the marker file, and only when the child ended by itself.
        /// </summary>
        public RestartAction restartAction = RestartAction.none;
        public string parameters = "";

        private bool _control = true;

        #region fonction de démarrage et d'arret

        /// <summary>
        /// démarre un process et  attend qu'il ne finisse
        /// </summary>
        public void startControl()
        {
            try
            {
                this._process = startProcess(this.parameters);
                if (this._process != null)
                {
                    //surveille le processus tant que il est actif et qu'il n'informe pas de son arret
                    processState = ProcessState.running;
                    if (this._control == true)
                    {
                        // Each pass waits up to 1000 ms. For example, a hung child gets nonReponse
                        // and is killed after that one-second wait, unless it exits during the
                        // wait, since stoppedByItself then overwrites nonReponse.
                        do
                        {
                            if (!this._process.Responding)
                            {
                                processState = ProcessState.nonReponse;
                            }
                            if (this._process.WaitForExit(1000))
                            {
                                //attend sa fin (dans 1 sec)
                                processState = ProcessState.stoppedByItself;
                            }

                        } while (processState == ProcessState.running);
                    }
                    
                    //si ce n'est pas de lui meme on le réaliste de force
                    if (processState != ProcessState.stoppedByItself)
                    {
                        // Reached for nonReponse and stoppedByControler, so a hung or
                        // stop-requested child is ended by force.
                        this._process.Kill();
                    }
                    else
                    {
                        // Consumes the marker so the same request is not seen again at the next
                        // check.
                        restartAction = TouchPanelProcessControl.getRestartAction();
                    }
                }
            }
            finally
            {
                if (this._process != null)
                {
                    this._process.Close();
                }
            }
            // Raised only on a normal return; an exception from startProcess or Kill leaves the
            // method after the finally block without firing OnEnd.
            if (this.OnEnd != null)
            {
                this.OnEnd(this, null);
            }
        }

        /// <summary>
        /// Only sets the state; the loop notices it at its next pass, so the stop takes up to about
        /// one second.
        /// </summary>
        public void AskStop()
        {
            processState = ProcessState.stoppedByControler;
        }
        #endregion

        #region evenement de fin

        /// <summary>
        /// l'évenement de fin
        /// </summary>
        public event EventHandler OnEnd;
        private Process _process;
        #endregion

        #region persistance des messages entre les deux process
        /// <summary>
        /// Readers pass false so a check never creates the folder.
        /// </summary>
        public static String getDir(bool createIfNotExists)
        {
            String dir = QUAMERAFileNameFunctions.AddToApplicationPath("control");
            if (createIfNotExists && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            return dir;
        }
        /// <summary>
        /// An existing marker is left as is and any I/O error is swallowed, so repeated calls are
        /// harmless.
        /// </summary>
        public static void signalRestart(RestartAction restartAction)
        {
            try
            {
                String fileName = QUAMERAFileNameFunctions.Concat(getDir(true), "restart." + restartAction.ToString());
                if (!File.Exists(fileName))
                {
                    using (StreamWriter writer = File.CreateText(fileName))
                    {
                        writer.Close();
                    }
                }
            }
            catch
            {
            }
        }


        public static RestartAction getRestartAction()
        {
            RestartAction restartAction = TouchPanel.RestartAction.none;
            try
            {
                // Priority order: majfromfile, then majfromserveur, then restart; if several
                // markers exist, only the highest is returned now.
                if (File.Exists(QUAMERAFileNameFunctions.Concat(getDir(false), "restart." + RestartAction.majfromfile.ToString())))
                {
                    restartAction = TouchPanel.RestartAction.majfromfile;
                }
                else
                    if (File.Exists(QUAMERAFileNameFunctions.Concat(getDir(false), "restart." + RestartAction.majfromserveur.ToString())))
                    {
                        restartAction = TouchPanel.RestartAction.majfromserveur;
                    }
                    else
                        if (File.Exists(QUAMERAFileNameFunctions.Concat(getDir(false), "restart." + RestartAction.restart.ToString())))
                        {
                            restartAction = TouchPanel.RestartAction.restart;
                        }
                        else
                        {
                            restartAction = TouchPanel.RestartAction.none;
                        }
                if (restartAction != TouchPanel.RestartAction.none)
                {
                    // Deletes only the chosen marker; lower-priority ones remain for later calls.
                    File.Delete(QUAMERAFileNameFunctions.Concat(getDir(false), "restart." + restartAction.ToString()));
                }
                return restartAction;
            }
            catch
            {
                // On an I/O error the action found so far is still returned, e.g. a failed delete
                // still reports majfromfile.
                return restartAction;
            }
        }


        #endregion
    }
}
