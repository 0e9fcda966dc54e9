/*
 * Drives a set of counter objects. start() starts each counter's display and arms a one-shot
 * System.Threading.Timer; each tick re-evaluates the counts and re-arms the timer one second
 * later. A recount happens only when a forced check is requested, a newer passage ID appears in
 * the database, or the current reservation meal date changes. The recount redraws each counter
 * whose value changed (every counter when forced) and raises OnCountChange. Timer ticks and
 * checkCountForce share one static lock, so checkCount never runs twice at once. The first
 * instance constructed becomes compteurManagerDefaut, and its stop() clears it again.
 */
using QUAMERA;
using System;
using System.Collections.Generic;
using System.Threading;

namespace MIVENIX
{
    public class CompteurManager
    {
        private List<CompteurQUAMERA> _compteurList;
        private Timer _timer;
        private int _timerInterval_ms = 1000;

        private DataConnectionMIVENIX _dataConnection;


        public event CountChangeEventDelegate OnCountChange;

        /// <summary>
        /// Process-wide default instance. The first constructor call fills it when it is empty, and
        /// only that same instance's stop() clears it.
        /// </summary>
        public static CompteurManager compteurManagerDefaut = null;

        public CompteurManager(DataConnectionMIVENIX vdataConnection, List<CompteurQUAMERA> v_compteurList)
        {
            _compteurList = v_compteurList;
            _dataConnection = vdataConnection;

            if (compteurManagerDefaut == null) compteurManagerDefaut = this;
        }

        public List<CompteurQUAMERA> compteurList
        {
            get
            {
                return _compteurList;
            }
        }

        public void start()
        {
            // With a null or empty list, no counter starts and no timer is created, so no periodic
            // check ever runs.
            if (_compteurList != null && _compteurList.Count > 0)
            {
                foreach (CompteurQUAMERA item in _compteurList)
                {
                    try
                    {
                        // A counter that throws is logged and skipped, so the remaining counters
                        // still start.
                        item.start();
                    }
                    catch (Exception ex)
                    {
                        QUAMERA.QUAMERAConsole.WriteLine("Erreur au démarrage du compteur :" + ex.Message);
                    }
                }

                // The timer is one-shot (period Infinite). Calling start again on a running
                // manager only re-arms it for the next second; it does not add a second timer.
                if (_timer != null)
                {
                    _timer.Change(_timerInterval_ms, System.Threading.Timeout.Infinite);
                }
                else
                {
                    _timer = new Timer(new TimerCallback(timerCheckCountOnTimer), null, _timerInterval_ms, System.Threading.Timeout.Infinite);
                }
            }
        }

        public void stop()
        {
            // The default slot is released before anything else, so a later manager can become the
            // default even if stopping the counters throws below.
            if (compteurManagerDefaut == this) compteurManagerDefaut = null;

            try
            {
                // Each counter's stop is isolated, so one failure does not leave later displays
                // running. A null list lands in the outer catch and is logged.
                foreach (CompteurQUAMERA item in _compteurList)
                {
                    try
                    {
                        item.stop();
                    }
                    catch { }
                }

                if (_timer == null)
                    return;

                // Setting _timer to null afterwards makes the re-arm step in
                // timerCheckCountOnTimer skip, and makes a later start() create a fresh timer.
                _timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                _timer.Dispose();
                _timer = null;

            }
            catch (Exception ex)
            {
                DisplayMsg("Erreur compteur : " + ex.Message, QUAMERAConsole.LogLevel.ERROR);
            }

        }

        public void displayCompteToConsole()
        {
            if (_compteurList != null)
            {
                foreach (CompteurQUAMERA item in _compteurList)
                {
                    try
                    {
                        QUAMERAConsole.WriteLine(item.name + " : " + item.currentCount.ToString());
                    }
                    catch (Exception ex) 
                    {
                        QUAMERAConsole.WriteLine("Erreur displayCompteToConsole " + ex.Message);
                    }
                }
            }
        }

        public string test()
        {
            string rtn = "";
            // Builds one line per counter from its ToString and its display test. For example, two
            // counters where only the first answers give a "… : OK" line then a "… : Echec" line,
            // each ending in Environment.NewLine.
            foreach (CompteurQUAMERA item in _compteurList)
            {
                if (item.test())
                {
                    rtn = rtn + item.ToString() + " : OK " + Environment.NewLine;
                }
                else
                {
                    
                    rtn = rtn + item.ToString() + " : Echec " + Environment.NewLine;
                }
            }
            return rtn;
        }

        static object lock_checkCount = new object();
        /// <summary>
        /// Recounts and redraws every counter whether or not its value changed. It takes the same
        /// lock as the timer, so it cannot overlap a tick.
        /// </summary>
        public void checkCountForce()
        {
            lock (lock_checkCount)
            {
                checkCount(true);
            }
        }

        /// <summary>
        /// Returns -1 when no counter has this touch-panel ID. A counter that has never been
        /// displayed also reports -1, its initial currentCount.
        /// </summary>
        public int getCountfromCompteurOnTouchPanel(int readerID_touchpanel)
        {
            CompteurQUAMERA compteur = getCompteurOnTouchpanel(readerID_touchpanel);
            if (compteur != null)
                return compteur.currentCount;

            return -1;
        }

        public CompteurQUAMERA getCompteurOnTouchpanel(int readerID)
        {
            foreach (CompteurQUAMERA item in _compteurList)
            {
                // If several counters share the same idTouchpanel, the first one in the list wins.
                if (item.idTouchpanel == readerID) return item;
            }
            
            return null;
        }

        private void checkCount(bool forceCkeck)
        {
            try
            {
                if (_dataConnection != null && _dataConnection.isConnectionOK())
                {
                    // Short-circuit order matters here. A forced call skips newPassageAdded, so
                    // the shared static last passage ID is not refreshed and the next tick still
                    // sees the new passage. When a new passage is found, the meal date is not
                    // checked on that call.
                    if (forceCkeck || CompteurQUAMERA.newPassageAdded(_dataConnection) || currentDateRepasResaChange())
                    {
                        foreach (CompteurQUAMERA item in _compteurList)
                        {

                            int lastCount = item.currentCount;
                            int newCount = 0;
                            newCount = item.getCountPassage(_dataConnection);
                            // Example: a counter showing 12 whose query returns 12 again is
                            // skipped unless forced. If the query returns 13, the counter is
                            // redrawn and reported with its Id.
                            if (forceCkeck || newCount != lastCount)
                            {
                                item.displayCount(newCount, forceCkeck);

                                if (OnCountChange != null)
                                {
                                    // Handlers run while lock_checkCount is held, on the timer's
                                    // thread-pool thread or on the thread that called
                                    // checkCountForce.
                                    OnCountChange(item, new CountChangeEventArgs(newCount, item.Id));
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged, including a lost connection partway through the loop.
                // Counters not yet reached wait for the next trigger.
                DisplayMsg("Erreur compteur : " + ex.Message, QUAMERAConsole.LogLevel.ERROR);
            }
        }

        /// <summary>
        /// Starts at DateTime.Now, so the first comparison reports a change unless the loaded date
        /// equals that exact instant.
        /// </summary>
        DateTime _currentDateRepasResa = DateTime.Now;
        private bool currentDateRepasResaChange()
        {
            DateTime compteurdate = CompteurResaDejeuner.getCurrentDateRepasResa(_dataConnection);

            if (compteurdate != _currentDateRepasResa)
            {
                _currentDateRepasResa = compteurdate;
                return true;
            }

            return false;
        }

        private void timerCheckCountOnTimer(Object target)
        {

            // The timer is re-armed only after the check finishes, so in one-shot mode a slow
            // check delays the next tick instead of stacking ticks.
            lock (lock_checkCount)
            {
                checkCount(false);
            }
            if (_timer != null)
            {
                // Re-arms as one-shot after 1000 ms. This also replaces the 150 ms period set by
                // Threadtest, so that mode lasts only until the first tick completes.
                _timer.Change(1000, System.Threading.Timeout.Infinite);
            }
        }

        protected void DisplayMsg(string msg, QUAMERAConsole.LogLevel msgType)
        {
            QUAMERAConsole.WriteLine(msg, msgType);
        }
        bool _threadtest;

        /// <summary>
        /// When a timer exists, switches it to fire every 150 ms; overlapping ticks then wait on
        /// lock_checkCount.
        /// </summary>
        public void Threadtest(bool value)
        {
            _threadtest = value;
            if (_timer != null)
            {
                _timer.Change(150, 150);
            }
        }
    }
}
