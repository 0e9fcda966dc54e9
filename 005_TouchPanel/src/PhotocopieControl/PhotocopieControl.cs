/*
 * Tracks one copy session for one badge. autorise opens it, zeroes the count and arms an
 * inactivity timer. Each counted page (through incCount, reached here by testAddPhoto) re-arms the
 * timer and raises newPhoto, or ends the session once maxPage is reached. doEnd runs on that limit
 * or when the timer elapses: it stops the timer, closes the state and raises ended. interdit and
 * reset close the session without raising ended.
 */
using System;
namespace MIVENIX
{
    public class PhotocopieControl
    {   //----------------
        //events
        public delegate void PhotocopieCountHandler(object sender, QUAMERA.IntEventArgs e);
        /// <summary>
        /// Raised for each counted page that stays below the limit; the page that reaches maxPage
        /// raises ended instead.
        /// </summary>
        public event PhotocopieEventHandler newPhoto;
        public event PhotocopieEventHandler ended;
        //------------------
        //Constantes
        protected static int relaisNoirBlancIndex = 0;
        protected static int relaisCouleurIndex = 1;
        //------------------
        //enums
        public enum State
        {
            closed = 0,
            openned = 1
        };
        //----------------
        //variables
        protected string _badge;
        protected int _maxPage;
        protected bool _couleur;
        protected PhotocopieParams _params;
        protected State _state;
        protected int _count;
        /// <summary>
        /// System.Timers timer with no SynchronizingObject set, so its Elapsed handler, and thus
        /// ended on timeout, runs on a thread pool thread rather than the caller's thread.
        /// </summary>
        protected System.Timers.Timer _timer;
        //------------
        //constructors et destructor
        public PhotocopieControl(PhotocopieParams v_params)
        {
            _params = v_params;
            _timer = new System.Timers.Timer();
            // One-shot: each arm fires at most once, and startTimer re-arms it on every page.
            _timer.AutoReset = false;
            _timer.Elapsed += new System.Timers.ElapsedEventHandler(_phidgetQUAMERA_timerElapsed);
        }
        public void Dispose()
        {
            _timer.Dispose();
        }        //-----------------
        //metodes
        public void autorise(string v_badge, bool v_couleur, int v_maxPage)
        {
            _count = 0;
            _badge = v_badge;
            _maxPage = v_maxPage;
            _couleur = v_couleur;
            openRelais(_couleur);
            _state = State.openned;
            startTimer();
        }
        /// <summary>
        /// Closes the session silently and keeps count and badge readable, unlike reset, which
        /// clears them.
        /// </summary>
        public void interdit()
        {
            _timer.Stop();
            _state = State.closed;
        }
        public void reset()
        {
            // The timer is not stopped here, so a timer armed earlier can still reach doEnd and
            // raise ended with the cleared count and badge.
            _count = 0;
            _badge = "";
            _state = State.closed;
        }
        public bool modulePhidgetIsConnected()
        {
            return false;
        }
        public bool isSameBadge(string v_badge)
        {
            // A badge matches only while a session is open; after the session closes the same
            // badge no longer matches.
            return _state == State.openned && _badge == v_badge;
        }

        public void testAddPhoto()
        {
            if (_state != State.openned)
                return;

            incCount();
        }
        //----------------------------------
        //proprietes
        public State state
        {
            get { return _state; }
        }
        public int count
        {
            get { return _count; }
        }
        public string badge
        {
            get { return _badge; }
        }
        public int maxPage
        {
            get { return _maxPage; }
        }
        //----------------------------
        //methodes protected
        protected void incCount()
        {
            if (_state == State.closed)
                return;

            _count++;
            // The timer is re-armed before the limit check; when the limit is hit, doEnd stops it
            // right away.
            startTimer();
            
            if(_maxPage>0 && _count>=_maxPage)
            {
                doEnd();
                return;
            }
            //fire 
            if (newPhoto != null)
                newPhoto(this, new PhotocopieEventArgs(PhotocopieEventArgs.EventType.countChange, _maxPage, _count, _badge));
        }
        protected void doEnd()
        {
            // Stopping first keeps a page-limit end from being followed by a second ended from the
            // timer.
            _timer.Stop();
            _state = State.closed;
            //fire 
            if (ended != null)
                ended(this, new PhotocopieEventArgs(PhotocopieEventArgs.EventType.ended, _maxPage, _count, _badge));
        }
        private void _phidgetQUAMERA_timerElapsed(object sender, EventArgs e)
        {
            doEnd();
        }
        /// <summary>
        /// la session se termine après closeDelay_sec sans photocopie
        /// </summary>
        protected void startTimer()
        {
            _timer.Stop();
            if (_params.closeDelay_sec > 0)
            {
                _timer.Interval = _params.closeDelay_sec * 1000;
                _timer.Start();
            }
        }

        protected void openRelais(bool openCouleur)
        {
	
        }
    }
    public delegate void PhotocopieEventHandler(object sender, PhotocopieEventArgs e);
    /// <summary>
    /// Public mutable fields carry the event type, page limit, current count and badge at the
    /// moment the event was raised.
    /// </summary>
    public class PhotocopieEventArgs : EventArgs
    {
        public int max;
        public int count;
        public string badge;
        public EventType eventType;
        public PhotocopieEventArgs(EventType v_eventType, int v_max, int v_count, string v_badge)
            : base()
        {
            eventType = v_eventType;
            max = v_max;
            count = v_count;
            badge = v_badge;
        }
        public enum EventType
        {
            none,
            newBadge,
            ended,
            countChange
        }
    }
}
