/*
 * Holds the weekly reservation windows as a list of Items and answers whether a given time falls
 * inside one, and when reservation for a given day closes. Each Item places its start and end on a
 * scale counted from date0: whole days from date0 give the day index, and the time of day is kept
 * alongside it. getFinJourAReserver maps an item's end back onto a real week around the day being
 * booked, and the three lookup methods use the first item whose jour_reserver matches that day.
 * Serialization writes a version number, an item count and then each item's fields; Deserialize
 * reads them back in the same order.
 */
using System;
using QUAMERA;

namespace MIVENIX
{
    public class Resa_jours_list : SerializableQUAMERA 
    {
        //Sunday 0
        //Monday    =   1
        //Tuesday   =   2
        //Wednesday =   3
        //Thursday  =   4
        //Friday    =   5

        public System.Collections.ArrayList list = new System.Collections.ArrayList();
        /// <summary>
        /// One reservation window. debut and fin are date0 plus a day index plus a time of day.
        /// jour_reserver is the day number that the lookups compare against DayOfWeek_Lundi1
        /// results.
        /// </summary>
        public class Item
        {
            public byte jour_reserver;
            public DateTime debut;
            public DateTime fin;
            public int prestation;
            public int lecteur;

            public int getDebutDayofWeek_lundi1()
            {
                return QUAMERADateTime.DayOfWeek_Lundi1(debut);
            }
            /// <summary>
            /// Counts whole days from date0 to fin and drops the time part, so fin = date0 + 2 days
            /// 10:30 gives 2.
            /// </summary>
            public int getFinDayofWeek_lundi1()
            {
                int d = (fin - Resa_jours_list.date0).Days;
                return d;
            }

            private static DateTime currentLundi(DateTime serveurdateTime)
            {
                return QUAMERADateTime.lundiOfWeek(serveurdateTime).Date;
            }

            /// <summary>
            /// Adds debut's DateTime.DayOfWeek value, with Sunday = 0, as a number of days to the
            /// week start of jourAReserver. It then adds debut's time of day.
            /// </summary>
            public DateTime getDebutJourAReserver(DateTime jourAReserver)
            {
                return currentLundi(jourAReserver).AddDays((int)debut.DayOfWeek).Add(debut.TimeOfDay);
            }
            public DateTime getFinJourAReserver(DateTime jourAReserver)
            {
                DateTime d1;
                int i = this.getFinDayofWeek_lundi1();
                // When fin's day index is at or before the reserved day, the end falls in the week
                // of jourAReserver; otherwise the week start is taken from seven days earlier.
                // Example: fin = date0 + 2 days 10:30 with jour_reserver = 2 gives 2 <= 2, so the
                // current week is used.
                if (i <= this.jour_reserver)
                    d1 = currentLundi(jourAReserver);
                else
                    d1 = currentLundi(jourAReserver.AddDays(-7));

                DateTime d2 = d1.AddDays((int)fin.DayOfWeek);
                // Only the hours and minutes of fin are kept; seconds and smaller units are
                // dropped.
                return d2.AddHours(fin.Hour).AddMinutes(fin.Minute);
            }
            /// <summary>
            /// Fixed 25-byte layout: one byte, two Int64 tick counts and two Int32 values.
            /// Deserialize must read them in exactly this order. DateTime.Kind is not written, so
            /// dates rebuilt from ticks are Unspecified.
            /// </summary>
            public void Serialize(System.IO.BinaryWriter writer)
            {
                writer.Write(jour_reserver);
                writer.Write(debut.Ticks);
                writer.Write(fin.Ticks);
                writer.Write(prestation);
                writer.Write(lecteur);
            }
            public void Deserialize(System.IO.BinaryReader reader)
            {
                jour_reserver = reader.ReadByte();
                debut = new DateTime(reader.ReadInt64());
                fin = new DateTime(reader.ReadInt64());
                prestation = reader.ReadInt32();
                lecteur = reader.ReadInt32();
            }
        }

        /// <summary>
        /// Returns true when the weekday and time of datetimeResa, mapped onto the date0 scale,
        /// fall strictly inside any item's window. The bounds are exclusive, and an empty list
        /// gives false.
        /// </summary>
        public bool resaOpenned(DateTime datetimeResa)
        {
            DateTime d1;
            foreach (Item it in list)
            {
                // This value depends only on datetimeResa, so it is the same for every item.
                d1 = date0.AddDays(QUAMERADateTime.DayOfWeekToInt(datetimeResa)).Add(datetimeResa.TimeOfDay);
                if (d1 > it.debut && d1 < it.fin)
                {
                    return true;
                }
                else if (it.debut > it.fin)
                {
                    if (d1 > it.debut)
                        return true;
                    if (d1 < it.fin)
                        return true;

                }
            }
            return false;
        }

        /// <summary>
        /// Returns the computed end of the first item whose jour_reserver matches the day of
        /// hourHeureAReserver. When no item matches, it returns QUAMERADateTime.dateZero().
        /// </summary>
        public DateTime getFinResaOfTodayRepas(DateTime hourHeureAReserver)
        {
            int d = QUAMERADateTime.DayOfWeek_Lundi1(hourHeureAReserver);
            foreach (Item it in list)
            {
                if (it.jour_reserver==d)
                {
                    return it.getFinJourAReserver(hourHeureAReserver);
                }
            }
            return QUAMERADateTime.dateZero();
        }

        /// <summary>
        /// return true if resa is authorized on the day jour_a_reserver
        /// </summary>
        public bool resaAllowedForThisDayOfWeek(DateTime jour_a_reserver)
        {
            int d = QUAMERADateTime.DayOfWeek_Lundi1(jour_a_reserver);
            foreach (Item it in list)
            {
                if (it.jour_reserver == d)
                {
                    return true;
                }
            }
            return false;
        }

        public bool resaAllowedNow_ForThisDay(DateTime jour_a_reserver, DateTime serveurDateTime)
        {
            // Only the first item for this day counts. Reservation stays allowed while that item's
            // end, placed in the week of jour_a_reserver, is still later than serveurDateTime;
            // with no matching item it is refused.
            int d = QUAMERADateTime.DayOfWeek_Lundi1(jour_a_reserver);
            DateTime dEndJour;
            foreach (Item it in list)
            {
                if (it.jour_reserver == d)
                {
                    dEndJour = it.getFinJourAReserver(jour_a_reserver);
                    return dEndJour > serveurDateTime;
                }
            }
            return false;
        }

        /// <summary>
        /// Return a default value of this (Resa_jours_list)
        /// </summary>
        public static Resa_jours_list resaJoursListDefaut(bool withMercredi)
        {
            // Builds items for days 1, 2, optionally 3, then 4 and 5. Each item opens at 11:00 on
            // the previous day index and closes at 10:30 on its own. Day 1 opens at index 5, so
            // its window wraps.
            Resa_jours_list rjl = new Resa_jours_list();

            DateTime dHeureDeb = new DateTime(0).AddHours(11);
            DateTime dHeureFin = new DateTime(0).AddHours(10).AddMinutes(30);
            Item it;
            it = new Item();
            it.jour_reserver = 1;
            it.debut = date0.AddDays(5).Add(dHeureDeb.TimeOfDay);
            it.fin = date0.AddDays(1).Add(dHeureFin.TimeOfDay);
            rjl.list.Add(it);

            it = new Item();
            it.jour_reserver = 2;
            it.debut = date0.AddDays(1).Add(dHeureDeb.TimeOfDay);
            it.fin = date0.AddDays(2).Add(dHeureFin.TimeOfDay);
            rjl.list.Add(it);

            if (withMercredi)
            {
                it = new Item();
                it.jour_reserver = 3;
                it.debut = date0.AddDays(2).Add(dHeureDeb.TimeOfDay);
                it.fin = date0.AddDays(3).Add(dHeureFin.TimeOfDay);
                rjl.list.Add(it);
            }

            it = new Item();
            it.jour_reserver = 4;
            // Without the day-3 item, day 4 opens from index 2, so its window covers two day
            // indexes.
            if (withMercredi)
                it.debut = date0.AddDays(3).Add(dHeureDeb.TimeOfDay);
            else
                it.debut = date0.AddDays(2).Add(dHeureDeb.TimeOfDay);
            it.fin = date0.AddDays(4).Add(dHeureFin.TimeOfDay);
            rjl.list.Add(it);

            it = new Item();
            it.jour_reserver = 5;
            it.debut = date0.AddDays(4).Add(dHeureDeb.TimeOfDay);
            it.fin = date0.AddDays(5).Add(dHeureFin.TimeOfDay);
            rjl.list.Add(it);

            return rjl;
        }

        /// <summary>
        /// Serialize always writes _versionClass. _versionSerialisation only holds the value that
        /// Deserialize read back or that setVersionSerialisation stored.
        /// </summary>
        private static int _versionClass = 1;
        private int _versionSerialisation = _versionClass;

        /// <summary>
        /// Base of the day-index scale; every item time is this date plus N days plus a time of
        /// day.
        /// </summary>
        public static DateTime date0 = new DateTime(1899, 12, 30);

        public void setVersionSerialisation(int value)
        {
            _versionSerialisation = value;
        }
        public int getVersionSerialisation()
        {
            return _versionSerialisation;
        }

        /// <summary>
        /// Items read are appended without clearing list, so deserializing into a non-empty
        /// instance keeps the old items in front.
        /// </summary>
        public void Deserialize(System.IO.BinaryReader reader)
        {
            _versionSerialisation = reader.ReadInt32();

            int n = reader.ReadInt32();
            for (int i = 0; i < n; i++)
            {
                Item it = new Item();
                it.Deserialize(reader);
                this.list.Add(it);
            }
        }
        public void Deserialize(System.IO.Stream stream)
        {
            // The reader is not disposed, so the caller's stream stays open.
            System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);
            Deserialize(reader);
        }


        /// <summary>
        /// Layout is an Int32 version, an Int32 count, then count items. If any element of list is
        /// not an Item, a count of 0 is written and no items follow, so a reader gets an empty
        /// list.
        /// </summary>
        public void Serialize(System.IO.BinaryWriter writer)
        {
            writer.Write(_versionClass);

            bool b = true;
            foreach (object o in list)
            {
                if (!(o is Resa_jours_list.Item))
                    b = false;
            }
            if (b)
            {
                writer.Write(list.Count);
                foreach (Resa_jours_list.Item it in list)
                {
                    it.Serialize(writer);
                }
            }
            else
                writer.Write((int)0);
        }
        public void Serialize(System.IO.Stream stream)
        {
            System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream);
            Serialize(writer);
            // Flush pushes the buffered bytes into the stream. The writer is not disposed, so the
            // stream stays open.
            writer.Flush();
        }

    }
}
