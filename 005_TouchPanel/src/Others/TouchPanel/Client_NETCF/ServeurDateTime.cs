/*
 * Keeps the server clock as two offsets from the local clock, one on the calendar date and one on
 * the time of day, and rebuilds the server time from them on each read. The offsets are loaded
 * from TouchPanelCongig.config or set from a server time. They are saved back only when the change
 * goes beyond a three-minute tolerance or changes the date.
 */
using System;
using System.Windows.Forms;
using System.Net.Sockets;
using QUAMERA;

namespace MIVENIX
{
    public class ServeurDateTime
    {
        static TimeSpan _deltaToServeurTime = new TimeSpan(0);
        static TimeSpan _deltaToServeurDate = new TimeSpan(0);

        public static void initFromCurrentConfig()
        {
            _deltaToServeurTime = new TimeSpan(TouchPanelCongig.config.deltaToServeurTimeTicks);
            _deltaToServeurDate = new TimeSpan(TouchPanelCongig.config.deltaToServeurDateTicks);
        }

        public static void initFromServeurConfig(DateTime serveurDateTime)
        {
            try
            {
                DateTime old = Now;
                // Example: local 23:59 on day D and server 00:01 on D+1 give a time offset of
                // -23:58 and a date offset of +1 day, so getDateTime returns D+1 at 00:01.
                _deltaToServeurTime = serveurDateTime.TimeOfDay - DateTime.Now.TimeOfDay;
                _deltaToServeurDate = serveurDateTime.Date - DateTime.Now.Date;
                if (isDifferent(old))
                    saveConfig();
            }
            catch
            {
            }
        }
        public static bool isDifferent(DateTime dateTime)
        {
            // Within 180000 ms of the server-adjusted now, only a change of calendar date counts;
            // any larger gap counts as different.
            if (QUAMERADateTime.timeElapsed_ms(getDateTime(), dateTime)<=180000 ) //tolérence 3 min.
                return getDate().Date != dateTime.Date;
            return true;
        }
        public static void set_ifDifferent(DateTime value)
        {
            if (isDifferent(value))
                set(value);
        }
        public static void set(DateTime value)
        {
            // old is captured before the offsets change, so isDifferent(old) compares the previous
            // server time with the new one to decide whether to save.
            DateTime old = Now;
            _deltaToServeurDate = value.Date - DateTime.Now.Date;
            _deltaToServeurTime = value.TimeOfDay - DateTime.Now.TimeOfDay;
            if (isDifferent(old))
                saveConfig();
        }

        private static void saveConfig()
        {
            TouchPanelCongig.config.deltaToServeurDateTicks = _deltaToServeurDate.Ticks;
            TouchPanelCongig.config.deltaToServeurTimeTicks = _deltaToServeurTime.Ticks;
            try
            {
                // Write errors are ignored, and the new offsets still apply in memory.
                TouchPanelCongig.saveToFile(false);
            }
            catch
            {
            }
        }
        public static TimeSpan getTime()
        {
            return DateTime.Now.TimeOfDay + _deltaToServeurTime;
        }
        public static DateTime getDate()
        {
            return DateTime.Now.Date + _deltaToServeurDate;
        }
        public static DateTime getDateTime()
        {
            // getTime can fall outside 0-24 h, for example -23:58, and adding it to getDate
            // carries the result into the right day.
            return getDate() + getTime();
        }
        public static DateTime dateTime
        {
            get { return getDateTime(); }
        }
        public static DateTime Now
        {
            get { return getDateTime(); }
        }
    }
}
