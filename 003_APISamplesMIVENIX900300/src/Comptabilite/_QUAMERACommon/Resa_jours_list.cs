/*
 * Holds reservation windows for each day to be reserved. Each Item stores the day number, a start
 * and end placed on a weekly scale measured in days from date0, a prestation and a reader.
 * resaOpenned maps a moment onto that scale to test whether a window is open. The other queries
 * find the first item for a day and compare its computed deadline with a given time. The list
 * round-trips through a binary format made of a version, a count and fixed-size items.
 */
using System;
using System.Collections;
using System.IO;

using QUAMERA;
using MIVENIX;

namespace MIVENIX
{
	public class Resa_jours_list : SerializableQUAMERA
	{
		public ArrayList list = new ArrayList();
		/// <summary>
		/// Base date for the weekly scale: debut and fin hold a day offset from it plus a time of
		/// day.
		/// </summary>
		public static DateTime date0 = new DateTime(1899, 12, 30);
		public class Item
		{
			public byte jour_reserver;
			public DateTime debut;
			public DateTime fin;
			public int prestation;
			public int lecteur;

			/// <summary>
			/// Start of the week of the given date, as returned by lundiOfWeek, with the time of
			/// day dropped.
			/// </summary>
			static DateTime currentLundi(DateTime serveurdateTime)
			{
				return(QUAMERA.QUAMERADateTime.lundiOfWeek(serveurdateTime).Date);
			}

			public int getDebutDayofWeek_lundi1()
			{
				return(QUAMERADateTime.DayOfWeek_Lundi1(debut));
			}
			/// <summary>
			/// Whole days from date0 to fin, so fin = date0 + 2 days at 10:30 gives 2.
			/// </summary>
			public int getFinDayofWeek_lundi1()
			{
				return(fin.Subtract(date0).Days);
			}
			public DateTime getDebutJourAReserver(DateTime jourAReserver)
			{
				// Adds debut's .NET DayOfWeek value and its time of day to the week start of the
				// given date.
				DateTime debutJourReservation = currentLundi(jourAReserver).AddDays((int)debut.DayOfWeek).Add(debut.TimeOfDay);
				return(debutJourReservation);
			}

			public DateTime getFinJourAReserver(DateTime jourAReserver)
			{
				DateTime fAujourdhui;
				// When fin's day offset is at most the reserved day (for example 2 against 2), the
				// deadline falls in the same week. Otherwise it falls in the previous week, found
				// by first stepping back seven days.
				if(getFinDayofWeek_lundi1()<=jour_reserver)
					fAujourdhui = currentLundi(jourAReserver);
				else
					fAujourdhui = currentLundi(jourAReserver.AddDays(-7));
						
				// Only fin's hour and minute are added, so its seconds are dropped.
				DateTime g = fAujourdhui.AddDays((int)fin.DayOfWeek);
				g = g.AddHours(fin.Hour);
				return(g.AddMinutes(fin.Minute));
			}
			
			public void Serialize(BinaryWriter writer)
			{
				// The write order (byte, two Int64 tick counts, two Int32) must match Deserialize
				// exactly.
				writer.Write(jour_reserver);
				writer.Write(debut.Ticks);
				writer.Write(fin.Ticks);
				writer.Write(prestation);
				writer.Write(lecteur);
			}
			public void Deserialize(BinaryReader reader)
			{
				jour_reserver   = reader.ReadByte();
				debut			= new DateTime(reader.ReadInt64());
				fin				= new DateTime(reader.ReadInt64());
				prestation		= reader.ReadInt32();
				lecteur			= reader.ReadInt32();
			}
		}
		
		public bool resaOpenned(DateTime datetimeResa)
		{
			foreach(Item rjours in list)
			{
				// The moment is mapped onto the date0 scale; it does not depend on the item, so it
				// is the same on every pass.
				DateTime jourcour = date0.AddDays(QUAMERADateTime.DayOfWeekToInt(datetimeResa)).Add(datetimeResa.TimeOfDay);
				// Both bounds are strict, so a moment exactly at debut or fin does not count as
				// open. The first open item ends the search.
				if((jourcour>rjours.debut) && (jourcour<rjours.fin))
					return(true);
				else
					if(rjours.debut > rjours.fin) // fin d'aournée le jour même.. à 23:59:59
					{
						// A window whose start is later than its end wraps across the week
						// boundary. It is open after its start or before its end.
						if(jourcour > rjours.debut)
							return(true);
						else if(jourcour < rjours.fin)
							return(true);
					}
			}
			return(false);
		}

        public DateTime getFinResaOfTodayRepas(DateTime hourHeureAReserver)
        {
            int dayW = QUAMERADateTime.DayOfWeek_Lundi1(hourHeureAReserver);
            foreach (Item rjours in list)
            {
                // Only the first item for that day is used; when none matches, dateZero is
                // returned.
                if (rjours.jour_reserver == dayW)
                {
                        return (rjours.getFinJourAReserver(hourHeureAReserver));
                }
            }
            return QUAMERADateTime.dateZero();
        }

		public bool resaAllowedForThisDayOfWeek(DateTime jour_a_reserver)
		{
			int dayW = QUAMERA.QUAMERADateTime.DayOfWeek_Lundi1(jour_a_reserver);
			foreach(Item rjours in list)
			{
				// Any item whose day number matches the date's day number allows the reservation.
				if(rjours.jour_reserver == dayW)
				{
					return(true);
				}
			}
			return(false);
		}

		public bool resaAllowedNow_ForThisDay(DateTime jour_a_reserver, DateTime serveurDateTime)
		{
			int dayW = QUAMERADateTime.DayOfWeek_Lundi1(jour_a_reserver);
			foreach(Item rjours in list)
			{
				if(rjours.jour_reserver == dayW)
				{
					// Only the first matching item decides; the result is true while its deadline
					// is still later than the server time.
					return (rjours.getFinJourAReserver(jour_a_reserver) > (serveurDateTime));
				}
			}
			return(false);
		}
		
		public static Resa_jours_list resaJoursListDefaut(bool withMercredi)
		{
			Resa_jours_list res = new Resa_jours_list();
			Item rjours;
			// These values serve only for their time of day: 11:00 for each start and 10:30 for
			// each end.
			DateTime tDeb = new DateTime(0);
			tDeb = tDeb.AddHours(11);
			DateTime tFin = new DateTime(0);
			tFin = tFin.AddHours(10);
			tFin = tFin.AddMinutes(30);

			rjours = new Item();
			rjours.jour_reserver = 1;
			// Day 1 starts at offset 5 and ends at offset 1. Its start is later than its end, so
			// resaOpenned treats it as wrapping.
			rjours.debut = date0.AddDays(5).Add(tDeb.TimeOfDay);
			rjours.fin	= date0.AddDays(1).Add(tFin.TimeOfDay);
			res.list.Add(rjours);

			rjours = new Item();
			rjours.jour_reserver = 2;
			rjours.debut = date0.AddDays(1).Add(tDeb.TimeOfDay);
			rjours.fin	= date0.AddDays(2).Add(tFin.TimeOfDay);
			res.list.Add(rjours);
			if(withMercredi)
			{
				rjours = new Item();
				rjours.jour_reserver = 3;
				rjours.debut = date0.AddDays(2).Add(tDeb.TimeOfDay);
				rjours.fin	= date0.AddDays(3).Add(tFin.TimeOfDay);
				res.list.Add(rjours);
			}
			rjours = new Item();
			rjours.jour_reserver = 4;
			// Without day 3, day 4's window starts at offset 2 so that it also covers the missing
			// day.
			if(withMercredi)
				rjours.debut = date0.AddDays(3).Add(tDeb.TimeOfDay);
			else
				rjours.debut = date0.AddDays(2).Add(tDeb.TimeOfDay);
			rjours.fin	= date0.AddDays(4).Add(tFin.TimeOfDay);
			res.list.Add(rjours);

			rjours = new Item();
			rjours.jour_reserver = 5;
			rjours.debut = date0.AddDays(4).Add(tDeb.TimeOfDay);
			rjours.fin	= date0.AddDays(5).Add(tFin.TimeOfDay);
			res.list.Add(rjours);

			return(res);
		}
		/// <summary>
		/// Propriétés et fonctions concernant la sérialization
		/// </summary>
		private static int _versionClass = 1;
		/// <summary>
		/// Starts at the class version and is replaced by whatever version Deserialize reads;
		/// Serialize still writes the class version.
		/// </summary>
		private int _versionSerialisation = _versionClass;

		public void setVersionSerialisation(int value) { _versionSerialisation = value; }
		public int getVersionSerialisation() {return(_versionSerialisation);}
		/// <summary>
		/// Items are appended to the current list without clearing it first, so reading into a
		/// non-empty instance mixes both sets.
		/// </summary>
		public void Deserialize(BinaryReader reader)
		{
			_versionSerialisation = reader.ReadInt32();
			int n = reader.ReadInt32();
			for(int i=0; i<n; i++)
			{
				Item item = new Item();
				item.Deserialize(reader);
				list.Add(item);
			}
		}
		public void Deserialize(Stream stream)
		{
			// The reader is not closed, so the stream stays open for the caller.
			BinaryReader reader = new BinaryReader(stream);
			Deserialize(reader);
		}
		public void Serialize(BinaryWriter writer)
		{
			writer.Write(_versionClass);
			bool tout = true;
			foreach(object ri in list)
			{
				// If any element is not an Item, a count of 0 is written with no items, and
				// reading it back yields an empty list.
				if((ri is Resa_jours_list.Item)==false)
					tout = false;
			}
			if(tout)
			{
				writer.Write(list.Count);
				foreach(object ri in list)
				{
					((Item)ri).Serialize(writer);
				}
			}
			else
			{
				writer.Write(0);
			}
		}
		public void Serialize(Stream stream)
		{
			BinaryWriter writer = new BinaryWriter(stream);
			Serialize(writer);
			writer.Flush();	// nécessaire pour forcer l'écriture dans le buffer avant de faire l'encryptage sur ce buffer.
		}
	}
}
