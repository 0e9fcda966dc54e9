/*
 * Gathers shared helpers: text builders for SQL literals and date/time values in fixed formats,
 * thread-based time limits for a delegate or an abstract action, an exception family for
 * communication time-outs, date arithmetic with French names, a device restart/power-off call and
 * tick-based debug timing. Values reach SQL only as strings built here, with empty text becoming
 * the unquoted keyword null. Each time limit starts a worker thread, waits on it for a set number
 * of milliseconds and aborts it when the wait runs out. QUAMERATimeOutThreadAction relies on its
 * subclass to set actionEnded when done and, for a cooperative stop, to create arretDemander.
 */
using System;
using System.Globalization;

namespace QUAMERA
{
    /// <summary>
    /// Turns C# values into SQL text fragments; strings come out quoted, and empty or null strings
    /// as the unquoted keyword null.
    /// </summary>
    public class DMISQLFormat
    {
        public static int boolToInt(bool val)
        {
            if (val) return 1; else return 0;
        }
        public static string boolToString(bool val)
        {
            return boolToInt(val).ToString();
        }
        /// <summary>
        /// Zero is written as the keyword null, any other value as its decimal text, e.g. 0 gives
        /// null and 42 gives 42.
        /// </summary>
        public static string NullIfZero(int val)
        {
            if (val == 0) return "null"; else return val.ToString();
        }
        /// <summary>
        /// Only the exact empty string maps to null here; a null val goes on to toSQL, which also
        /// returns null for it.
        /// </summary>
        public static string NullIfEmpty(string val)
        {
            if (val == "") return "null"; else return toSQL(val);
        }

        /// <summary>
        /// Builds an equality test, or, when val is null or empty, a test that only requires the
        /// field to hold some value, e.g. ("NOM", "") gives NOM is not null.
        /// </summary>
        public static string toSQLEgal_NotNull(string field, string val)
        {
            if (val != null && val != String.Empty)
                return field + " = " + toSQL(val);
            else
                return field + " is not null ";
        }

        /// <summary>
        /// Quotes a string for SQL with the apostrophe (char 0x27): each apostrophe strictly inside
        /// the text is doubled, then one is added at either end unless already there. First and
        /// last characters are copied as they are, so a value already wrapped keeps its wrapping.
        /// Example: O'Brien becomes 'O''Brien', while 'abc' stays 'abc'.
        /// </summary>
        public static string toSQL(string val)
        {
            if (val == "" || val == null)
                return "null";
            else
            {
                char guillemet = Convert.ToChar(0x27);
                string s = "";
                for (int i = 0; i < val.Length; i++)
                {
                    if ((i != 0) && (i != val.Length - 1) && (val[i] == guillemet)) // c'était=="'" dans vc6
                        s = s + guillemet + guillemet;
                    else
                        s = s + val[i];
                }
                // s cannot be empty here because val has at least one character, so s[0] and
                // s[s.Length - 1] are in range.
                if (s[0] != guillemet)
                    s = guillemet + s;
                if (s[s.Length - 1] != guillemet)
                    s = s + guillemet;
                return s;
            }
        }

        public static string toSQL(int val)
        {
            return val.ToString();
        }
       
    }
    
    /// <summary>
    /// Formats dates, times and numbers as SQL literal text in fixed month-first patterns, and
    /// builds count queries against the rdb$relation_fields catalogue.
    /// </summary>
    public class QUAMERAFirebird
    {
        public QUAMERAFirebird()
        {
        }

        public const string C_IBJour = "MM-dd-yyyy";
        /// <summary>
        /// Time-only values are written on the fixed day 12-30-1899, the same day dateO returns,
        /// whatever the DateTime's own date.
        /// </summary>
        public const string C_IBHeure = "12-30-1899 HH:mm:ss";
        public const string C_IBHeure_Short = "HH:mm:ss";
        public const string C_IBJourHeure = "MM-dd-yyyy HH:mm:ss";
        public const string C_IBHeureSeule = "HH:mm:ss";

        /// <summary>
        /// Midnight on 30 December 1899, the day part that C_IBHeure writes into time literals.
        /// </summary>
        public static DateTime dateO
        {
            get
            {
                return new DateTime(1899, 12, 30);
            }
        }
        public static string quotedStr(String val)
        {
            return QUAMERAString.addQuotes(val);
        }

        /// <summary>
        /// Wraps value in double quotes (char 0x22) without escaping anything inside, e.g. abc
        /// gives "abc".
        /// </summary>
        public static String addGuillemets(String value)
        {
            char c = Convert.ToChar(0x22);
            return c + value + c;
        }
        /// <summary>
        /// The day comes from the format literal, not from date_Time: 14:05:09 on any day formats
        /// as 12-30-1899 14:05:09 before quotedStr is applied.
        /// </summary>
        public static string ToSQLHeure(DateTime date_Time)
        {
            return quotedStr(date_Time.ToString(C_IBHeure));
        }
        public static string ToSQLHeureShort(DateTime date_Time)
        {
            return quotedStr(date_Time.ToString(C_IBHeure_Short));
        }
        public static string ToSQLHeureSeule(DateTime date_Time)
        {
            return quotedStr(date_Time.ToString(C_IBHeureSeule));
        }
        /// <summary>
        /// Puts the quoted HH:mm:ss text inside cast(... as time) so the database compares it as a
        /// time value.
        /// </summary>
        public static string ToSQLHeureCast(DateTime date_Time)
        {
            return " cast("+quotedStr(date_Time.ToString(C_IBHeureSeule))+" as time) ";
        }
        /// <summary>
        /// Month-first day text cast to date, e.g. day 5 of month 3 gives 03-05-yyyy inside the
        /// cast.
        /// </summary>
        public static string ToSQLJourCast(System.DateTime date_Time)
        {
            return " cast(" + quotedStr(date_Time.ToString(C_IBJour)) + " as date) ";
        }

        public static string ToSQLJourCast(string fieldname)
        {
            return " cast(" +fieldname + " as date) ";
        }

        /// <summary>
        /// Both sides are cast to date, so any time of day stored in the column still matches the
        /// day of date_time.
        /// </summary>
        public static string ToSQLJourCastEgal(string fieldname, DateTime date_time)
        {
            return " cast(" +fieldname + " as date) = cast(" + quotedStr(date_time.ToString(C_IBJour)) + " as date) ";
        }
        public static string ToSQLJour(System.DateTime date_Time)
        {
            return quotedStr(date_Time.ToString(C_IBJour));
        }
        public static string ToSQLJourHeure(System.DateTime date_Time)
        {
            return quotedStr(date_Time.ToString(C_IBJourHeure));
        }

        public static string ToSQLString(string val)
        {
            return DMISQLFormat.toSQL(val);
        }
        public static string ToSQLInt(int val)
        {
            return val.ToString();
        }
        /// <summary>
        /// Returns intval as given; the text is not checked to be a number.
        /// </summary>
        public static string ToSQLInt(string intval)
        {
            return intval.ToString();
        }
        public static string ToSQLIntNullIfZero(int val)
        {
            if (val == 0) return "null"; else return val.ToString();
        }
        /// <summary>
        /// A fresh NumberFormatInfo fixes the decimal separator to a dot whatever the current
        /// culture, so 3.5 is written 3.5 and never 3,5.
        /// </summary>
        public static string ToSqlFloat(double val)
        {
            NumberFormatInfo nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            return val.ToString(nfi);
        }
        public static string ToSqlDecimal(decimal val)
        {
            NumberFormatInfo nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            return val.ToString(nfi);
        }
        public static string NullIfZero(int val)
        {
            if (val == 0) return "null"; else return val.ToString();
        }
        public static string NullIfZero(long val)
        {
            if (val == 0) return "null"; else return val.ToString();
        }
        /// <summary>
        /// N above zero means the catalogue lists at least one column for the table; both names are
        /// upper-cased, so the match ignores case.
        /// </summary>
        public static string tableExists_sql(string tablename)
        {
            return "select  count(*) as N from rdb$relation_fields r  where upper(rdb$relation_name)="+ToSQLString(tablename.ToUpper());
        }
        /// <summary>
        /// Same count as tableExists_sql, narrowed to one column name, again compared in upper case
        /// on both sides.
        /// </summary>
        public static string fieldExistsInTable_sql(string tablename,string fieldname)
        {
            return "select  count(*) as N from rdb$relation_fields r  where upper(rdb$relation_name)=" + ToSQLString(tablename.ToUpper()) +" and upper(rdb$field_name) = "+ ToSQLString(fieldname.ToUpper());
        }


    }

    public class QUAMERATimeOutException : Exception
    {
        public QUAMERATimeOutException(string msg)
            : base(msg)
        {
        }
        public QUAMERATimeOutException()
            : base()
        {
        }
    }
    
    /// <summary>
    /// Runs a delegate on a new thread and waits for it; tryExecute throws QUAMERATimeOutException
    /// on overrun, execute returns false instead.
    /// </summary>
    public static class QUAMERATimeOut
    {
        public delegate void methodDelegate ();
        public static void tryExecute(int timeout_ms, methodDelegate functionToExec)
        {
            System.Threading .Thread control_thread=new System.Threading.Thread (new System.Threading.ThreadStart(functionToExec));
            control_thread.Start ();

            // Join returns false if the thread is still running after timeout_ms, and the thread
            // is aborted before reporting; a timeout_ms of -1 waits without limit.
            if (!control_thread.Join (timeout_ms))
            {
                control_thread.Abort ();
                throw new QUAMERATimeOutException ("Délai d'attente dépassé");
            }
        }
        public static bool execute(int timeout_ms, methodDelegate functionToExec)
        {
            System.Threading .Thread control_thread=new System.Threading.Thread (new System.Threading.ThreadStart(functionToExec));
            control_thread.Start ();

            if (!control_thread.Join (timeout_ms))
            {
                control_thread.Abort ();
                return false;
            }
            else
                return true;
        }
    }
    
    /// <summary>
    /// Base of the communication errors; QUAMERACommunicationTimeOutException derives from it and
    /// is split into receive and send cases, so catching this type also catches those three.
    /// </summary>
    public class QUAMERACommunicationException : Exception
    {
        public QUAMERACommunicationException(string msg) : base(msg) { }
        public QUAMERACommunicationException()
            : base()
        {
        }
    }
    
    public class QUAMERACommunicationTimeOutException : QUAMERACommunicationException
    {
        public QUAMERACommunicationTimeOutException(string msg) : base(msg) { }
        public QUAMERACommunicationTimeOutException()
            : base()
        {
        }
    }
    
    public class QUAMERAReceiveTimeOutException : QUAMERACommunicationTimeOutException
    {
        public QUAMERAReceiveTimeOutException(string msg) : base(msg) { }
        public QUAMERAReceiveTimeOutException()
            : base()
        {
        }
    }
    
    public class QUAMERASendTimeOutException : QUAMERACommunicationTimeOutException
    {
        public QUAMERASendTimeOutException(string msg) : base(msg) { }
        public QUAMERASendTimeOutException()
            : base()
        {
        }
    }
    
    public class QUAMERAExceptionAbortTreatment : Exception
    {
        public QUAMERAExceptionAbortTreatment(string msg) : base(msg) { }
        public QUAMERAExceptionAbortTreatment() : base(){}
    }



    public static class QUAMERADateTime
    {

        /// <summary>
        /// True when the instants are at most one minute apart in either order, e.g. 10:00:30 and
        /// 10:01:20 match though their minutes differ, while 10:00:00 and 10:01:01 do not.
        /// </summary>
        public static bool isSameDateHeureMinute( DateTime date1 , DateTime date2)
        {
            TimeSpan ts = (date1.Subtract(date2));
            TimeSpan oneminute = new TimeSpan(0, 1, 0);
            return (Math.Abs(ts.Ticks) <= oneminute.Ticks);
        }

        /// <summary>
        /// True only once strictly more than delayMs has passed since start, measured against local
        /// DateTime.Now.
        /// </summary>
        public static bool  delayPassedMs(DateTime start, int delayMs)
        {
            TimeSpan ts = (DateTime.Now.Subtract(start));
            TimeSpan x = new TimeSpan(0, 0, 0, 0, delayMs);
            return (ts.Ticks > x.Ticks);
        }
        

        
        public static long timeElapsedSec(DateTime startTime)
        {
            TimeSpan ts = (System.DateTime.Now.Subtract(startTime));
            // The cast truncates toward zero, so 2.9 s gives 2, and a start in the future gives
            // zero or a negative count.
            return (long)ts.TotalSeconds ;
        }
        public static int timeElapsed_ms(DateTime startTime)
        {
            // Negative when startTime is later than now; spans above int.MaxValue milliseconds
            // (about 24.8 days) do not fit the int result.
            long t = System.DateTime.Now.Ticks - startTime.Ticks;
            TimeSpan ts = new TimeSpan(t);
            return (int)ts.TotalMilliseconds;

        }
        public static int timeElapsed_ms(DateTime start, DateTime end)
        {
            long t = end.Ticks - start.Ticks;
            // Math.Abs makes the order of start and end irrelevant.
            TimeSpan ts = new TimeSpan(Math.Abs(t));
            return (int)ts.TotalMilliseconds;
        }
        public static int daysBetween(DateTime d1, DateTime d2)
        {
            // Days counts whole 24-hour spans only, so two times 23 hours apart give 0 even across
            // midnight.
            return Math.Abs(((d1 - d2).Days));
        }
        public static int compareDateHeureMinute(DateTime date1, DateTime date2)
        {
            // Returns 0 when both fall in the same calendar minute, seconds ignored, otherwise the
            // full comparison; unlike isSameDateHeureMinute, 10:00:59 and 10:01:00 differ here.
            if (date1.Date == date2.Date && date1.Hour == date2.Hour && date1.Minute==date2.Minute) return 0;
            else return date1.CompareTo(date2);
        }
        public static int compareDate(DateTime date1, DateTime date2)
        {
            return date1.Date.CompareTo(date2.Date);

        }

        public enum jours_lundi1
        {
            lundi = 1,
            mardi = 2,
            mercredi = 3,
            jeudi = 4,
            vendredi = 5,
            samedi = 6,
            dimanche = 7
        }
        /// <summary>
        /// Maps the DayOfWeek numbering where Sunday is 0 onto Monday 1 to Sunday 7, as in
        /// jours_lundi1; other days keep their enum value.
        /// </summary>
        public static int DayOfWeek_Lundi1(DateTime adate)
        {
            if (adate.DayOfWeek == DayOfWeek.Sunday) return 7; else return (int)adate.DayOfWeek;
        }

        public static DateTime lundiOfWeek(DateTime adate)
        {
            // Steps back (day number - 1) days from midnight of adate, e.g. a Thursday goes back 3
            // days and a Sunday back 6, landing on Monday.
            return adate.Date.Subtract(new TimeSpan(DayOfWeek_Lundi1(adate) - 1, 0, 0, 0));
        }

        /// <summary>
        /// True for d from Monday 00:00 of the current week up to, but not including, next Monday
        /// 00:00.
        /// </summary>
        public static bool isCurrentWeek(DateTime d)
        {
            DateTime lundiNext = lundiOfWeek(System.DateTime.Now).AddDays(7);
            return (d >= lundiOfWeek(System.DateTime.Now) && d < lundiNext);
        }
        public static DateTime lastDayOfMonth(DateTime adate)
        {
            return new DateTime(adate.Year, adate.Month, DateTime.DaysInMonth(adate.Year , adate.Month)); 
        }
        public static DateTime firstDayOfMonth(DateTime adate)
        {
            return new DateTime(adate.Year, adate.Month,1);
        }
        /// <summary>
        /// Zero is DateTime(0), midnight on 1 January of year 1, which dateZero returns and isNull
        /// reads as no value.
        /// </summary>
        public static bool isZero(DateTime dt)
        {
            return dt.Ticks == 0;
        }
        public static bool isZero(TimeSpan t)
        {
            return t.Ticks == 0;
        }
        public static bool isNull(DateTime dt)
        {
            return isZero(dt);
        }
        
        public static DateTime dateZero()
        {
            return new DateTime(0);
        }
        
        /// <summary>
        /// date2 is read as its tick count since year 1, so a date2 built as DateTime(0) plus a
        /// time acts as a plain offset, e.g. DateTime(0).AddHours(2) adds two hours.
        /// </summary>
        public static DateTime addDates(DateTime date1, DateTime date2)
        {
            //ne peut pas addtioner dmidateTime
            return date1.Add(TimeSpan.FromTicks(date2.Ticks));
        }

        public static string DayOfWeekToFrenchString(DateTime aDate)
        {
            switch (aDate.DayOfWeek)
            {
                case DayOfWeek.Monday: return "lundi";
                case DayOfWeek.Tuesday: return "mardi";
                case DayOfWeek.Wednesday: return "mercredi";
                case DayOfWeek.Thursday: return "jeudi";
                case DayOfWeek.Friday: return "vendredi";
                case DayOfWeek.Saturday: return "samedi";
                case DayOfWeek.Sunday: return "dimanche";
                default: return "";

            }
        }
        public static string DayOfWeekToShortFrenchString(DateTime aDate)
        {
            switch (aDate.DayOfWeek)
            {
                case DayOfWeek.Monday: return "lun";
                case DayOfWeek.Tuesday: return "mar";
                case DayOfWeek.Wednesday: return "mer";
                case DayOfWeek.Thursday: return "jeu";
                case DayOfWeek.Friday: return "ven";
                case DayOfWeek.Saturday: return "sam";
                case DayOfWeek.Sunday: return "dim";
                default: return "";

            }
        }
        public static string getFrenchMonthLong(int month)
        {
            switch (month)
            {
                case 1: return "janvier";
                case 2: return "février";
                case 3: return "mars";
                case 4: return "avril";
                case 5: return "mai";
                case 6: return "juin";
                case 7: return "juillet";
                case 8: return "août";
                case 9: return "septembre";
                case 10: return "octobre";
                case 11: return "novembre";
                case 12: return "décembre";
                default: return "";
            }
        }
        public static string getFrenchMonthShort(int month)
        {
            switch (month)
            {
                case 1: return "jan";
                case 2: return "fév";
                case 3: return "mars";
                case 4: return "avr";
                case 5: return "mai";
                case 6: return "juin";
                case 7: return "juil";
                case 8: return "août";
                case 9: return "sept";
                case 10: return "oct";
                case 11: return "nov";
                case 12: return "déc";
                default: return "";
            }
        }
        public static string getFrenchJourMonthShort(DateTime aDate)
        {
            // Example: a Tuesday the 5th in March gives "mar 05 mars".
            return DayOfWeekToShortFrenchString(aDate) + " " + aDate.ToString("dd") + " " + getFrenchMonthShort(aDate.Month);
        }


        public static string toStringHeureJourFr(DateTime aDate)
        {
            return aDate.ToString("HH:mm dd/MM/yyyy");
        }
        /// <summary>
        /// Parses exactly the layout toStringHeureJourFr writes, using the current culture through
        /// the null provider; any other layout throws FormatException.
        /// </summary>
        public static DateTime fromStringHeureJourFr(string aDateHeure)
        {
            return DateTime.ParseExact(aDateHeure, "HH:mm dd/MM/yyyy", null);
        }


        public static string toStringHeure(DateTime aDate)
        {
            return aDate.ToString("HH:mm");
        }
        /// <summary>
        /// The result carries today's date with the parsed hour and minute, since ParseExact fills
        /// a missing date with the current one.
        /// </summary>
        public static DateTime fromHeureStr(string quameraHeure)
        {
            return DateTime.ParseExact(quameraHeure, "HH:mm", null);
        }
        /// <summary>
        /// Same Monday 1 to Sunday 7 numbering as DayOfWeek_Lundi1; the default branch is reached
        /// only by values outside the DayOfWeek members.
        /// </summary>
        public static int DayOfWeekToInt(DateTime aDate)
        {
            switch (aDate.DayOfWeek)
            {
                case DayOfWeek.Monday: return 1;
                case DayOfWeek.Tuesday: return 2;
                case DayOfWeek.Wednesday: return 3;
                case DayOfWeek.Thursday: return 4;
                case DayOfWeek.Friday: return 5;
                case DayOfWeek.Saturday: return 6;
                case DayOfWeek.Sunday: return 7;
                default: return 0;

            }
        }
        public static long ToUnixTimestamp(DateTime d)
        {
            // Converts to UTC first, so a Local or Unspecified d is read as local time; the cast
            // drops fractional seconds.
            return (long)(d.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).
            TotalSeconds;
        }

        public static DateTime fromUnixTimestamp(long unixT)
        {
            DateTime origin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            TimeSpan tspan = TimeSpan.FromSeconds(unixT);

            // Adds the seconds to the UTC epoch and returns local time, e.g. 0 gives midnight 1
            // January 1970 UTC expressed in the local zone.
            DateTime data =origin.Add(tspan).ToLocalTime();

            return data;
        }


    }
    
    public class DMICEComputer
    {
        /// <summary>
        /// Flag values handed to ExitWindowsEx to choose restart or power-off.
        /// </summary>
        const uint EWX_REBOOT = 0x00000002;
        const uint EWX_POWEROFF = 0x00000008;
        /// <summary>
        /// Imported from the Windows CE library aygshell.dll; reboot and turnOff ignore the bool it
        /// returns.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("aygshell.dll")]
        private static extern bool ExitWindowsEx(uint uFlags, int dwReserved);
        public static void reboot()
        {
            ExitWindowsEx(EWX_REBOOT, 0);
        }
        public static void turnOff()
        {
            ExitWindowsEx(EWX_POWEROFF, 0);
        }
        public void test()
        {
        }

    }



    /// <summary>
    /// Runs the subclass action on its own thread, watched by a control thread that waits
    /// timeout_ms for actionEnded and then raises ended with the timeout flag and any error text.
    /// action must set actionEnded itself, or the wait always runs to the timeout. An action that
    /// creates and polls arretDemander can be stopped cooperatively; otherwise a stop aborts its
    /// thread.
    /// </summary>
    public abstract class QUAMERATimeOutThreadAction
    {
        /// <summary>
        /// Milliseconds the action gets to return after arretDemander is set, before it is aborted.
        /// </summary>
        public int timeout_ms_ThreadStopProcess = 1000;
        public delegate void EndedEventHandler(object sender, EndedEventArgs e);
        /// <summary>
        /// Handler list behind ended; add and remove are Synchronized, so they lock the instance.
        /// </summary>
        private EndedEventHandler h;

        protected int timeout_ms;
        protected bool timeOutReached;
        protected string erreur = null;
        protected delegate void methodDelegate(); //methode pour l'instanciation du thread de l'action (l'equivalent du task)
        protected methodDelegate methodeToExecute;
        
        private System.Threading.Thread controlThread;  // contrôle du temps d'exécution
        private System.Threading.Thread actionThread;   // exécution de l'action

        protected System.Threading.AutoResetEvent actionEnded; //indique que l'action est terminée
        protected System.Threading.AutoResetEvent arretDemander; //l'action s'est terminée avec un control de TimeOut en temps ,
        // il faut aussi demandé un controle d'arret (donné par l'instance de l'action)

        public class EndedEventArgs : System.EventArgs
        {
            public bool timeOutReached;
            public string erreur;
            public EndedEventArgs(bool vtimeOutReached, string verreur)
            {
                timeOutReached = vtimeOutReached;
                erreur = verreur;
            }
            /// <summary>
            /// True only when no timeout occurred and erreur is null or empty; the single |
            /// evaluates both tests.
            /// </summary>
            public bool endedOK()
            {
                return ((timeOutReached == false) && ((erreur == null) | (erreur == "")));
            }
        }
        
        protected abstract void action();

        
        /// <summary>
        /// Returns at once; the work runs on controlThread and the outcome arrives only through
        /// ended.
        /// </summary>
        public void execute(int  v_timeout_ms)
        {
            timeout_ms = v_timeout_ms;
            controlThread = new System.Threading.Thread(controlMethod);
            controlThread.Start();
        }
        /// <summary>
        /// evenement ended, permet de savoir que la tache est terminée
        /// </summary>
        public event EndedEventHandler ended
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                h += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                h -= value;
            }
        }
        /// <summary>
        /// permet d'annuler l'action et le controleur de temps
        /// recommander quand il y a eu un timeOutReached true dans
        /// l'évenement ended
        /// Le thread de l'action peut être annulée automatiquement , mais
        /// il faut si possible faire attention aux ball
        /// </summary>
        public void stop()
        {
            stopActionThread();
        }


        protected void action_patern()
        {
            //enveloppeur d'action, va dans le "try" de l'action.
            // positionne l'évenement de fin actionEnded
            try
            {
                actionEnded.Set();
            }
            catch (System.Threading.ThreadAbortException ex)
            {
                this.erreur = ex.Message;
                actionEnded.Set();
            }
            catch (System.Exception ex)
            {
                this.erreur = ex.Message;
                actionEnded.Set();
            }
        }

        protected bool demanderArret()
        {
            // Non-blocking check with a 0 ms wait; as arretDemander is an AutoResetEvent, a true
            // result also clears the request.
            return ((arretDemander != null) && (arretDemander.WaitOne(0, true)));
        }

        protected void controlMethod()
        {
          
            // A new event each run, created before the action thread starts so the action always
            // finds it.
            actionEnded = new System.Threading.AutoResetEvent(false);
            methodeToExecute = new methodDelegate(action);
            actionThread = new System.Threading.Thread(new System.Threading.ThreadStart(methodeToExecute));
            actionThread.Start();

            // If actionEnded is not set within timeout_ms, the run counts as timed out and the
            // action is stopped before ended fires; ended is raised on the control thread in both
            // cases.
            if (!actionEnded.WaitOne(timeout_ms, false))
            {
                timeOutReached = true;
                stopActionThread();
            }
            if (h != null)
                h(this, new EndedEventArgs(timeOutReached,erreur));
        }

        /// <summary>
        /// With arretDemander present, it is signalled and the action gets
        /// timeout_ms_ThreadStopProcess ms to return before being aborted; without it, the thread
        /// is aborted at once. actionThread must already exist, so stop only applies once the
        /// control thread has started the action.
        /// </summary>
        protected void stopActionThread()
        {
            if (arretDemander != null)
            {
                arretDemander.Set();
                if (!actionThread.Join(timeout_ms_ThreadStopProcess))
                    actionThread.Abort();
            }
            else
                actionThread.Abort();
        }
    }


    /// <summary>
    /// Appends a counter to data once a second for ten steps, checking arretDemander before each
    /// step, and sets actionEnded whether it finishes, is stopped or fails.
    /// </summary>
    public class QUAMERATimeOutThreadActionExample : QUAMERATimeOutThreadAction
    {
        public string data;
        protected override void  action()
        {
            try
            {
                // Created inside action, so until the action thread reaches this line
                // stopActionThread aborts instead of asking.
                arretDemander = new System.Threading.AutoResetEvent(false);
                for (int i = 0; i < 10; i++)
                {
                    if (arretDemander.WaitOne(0, true))//il y a une demande d'arret
                    {
                        break;
                    }

                    data = data + " - " + i.ToString();
                    System.Threading.Thread.Sleep(1000);
                }
                actionEnded.Set();
            }
            catch (System.Threading.ThreadAbortException e)
            {
                data += e.Message;
                actionEnded.Set();
            }
            catch (System.Exception e)
            {
                data += e.Message;
                actionEnded.Set();
            }
        }
    }

    /// <summary>
    /// Subscribes to ended before execute, then prints the outcome, any error and the collected
    /// data from the control thread.
    /// </summary>
    public class Test_QUAMERATimeOutThreadActionExample
    {
        private QUAMERATimeOutThreadActionExample action;
        public void execute(int timeOut_ms)
        {
            action = new QUAMERATimeOutThreadActionExample();
            //rajout de l'écouteur de fin
            action.ended += new QUAMERATimeOutThreadAction.EndedEventHandler(thread_ended);
            action.data = "initialisation";
            action.execute(timeOut_ms);
        }


        public void stop()
        {
            action.stop();
        }
        //ecouteur de fin
        private void thread_ended(object sender, QUAMERATimeOutThreadAction.EndedEventArgs e)
        {
            System.Console.WriteLine("Action terminé , timeOut atteind : " + e.timeOutReached);
            if (!String.IsNullOrEmpty(e.erreur))
                System .Console .WriteLine ("Action terminé avec erreur : " + e.erreur );
            System.Console.WriteLine(action.data);
        }
    }

    public class QUAMERADebug
    {
        /// <summary>
        /// Process-wide switches and tick marks; timing is recorded only while executionFromEDI is
        /// true.
        /// </summary>
        private static bool _executionFromEDI = false;
        private static int _startMs;
        private static int _lastMs;
        private static bool _noTimeOut = false;

        public static bool executionFromEDI
        {
            get { return _executionFromEDI; }
            set { _executionFromEDI = value; }
        }
        public static bool noTimeOut
        {
            get { return _noTimeOut; }
            set { _noTimeOut = value; }
        }

        /// <summary>
        /// Each argument is lower-cased before comparing; notimeout sets noTimeOut, fromedi or edi
        /// sets executionFromEDI, unknown arguments are ignored and nothing is reset to false.
        /// </summary>
        public static void setValuesFromArgs(string[] args)
        {
            
            foreach (string arg in args)
            {
                if (arg.ToLower()== "notimeout")
                    _noTimeOut = true;
                else if (arg.ToLower() == "fromedi")
                    _executionFromEDI = true;
                else if (arg.ToLower() == "edi")
                    _executionFromEDI = true;


            }

        }
        public static void writeLogFromlast(string msg)
        {
            // msFromLast(true) also moves the reference mark, so each line shows the ms since the
            // previous one, e.g. marks at 1000 and 1250 ticks print 250.
            if (executionFromEDI)
                System.Diagnostics.Debug.WriteLine( "ms Fromlast = "+msFromLast(true) +" : "+msg);
        }

        public static void start()
        {
            if (executionFromEDI)
            {
                // TickCount wraps after about 24.9 days, but the unchecked int subtraction in
                // msFromStart and msFromLast still yields the right difference across the wrap.
                _startMs = System.Environment.TickCount;
                last();
            }
        }

        private static void last()
        {
            _lastMs = System.Environment.TickCount;
        }

        private static int msFromStart()
        {
            return System.Environment.TickCount - _startMs;
        }

        private static int msFromLast(bool newLast)
        {
            int res= System.Environment.TickCount - _lastMs;
            if (newLast) last();
            return res;
        }

        
    }
}
