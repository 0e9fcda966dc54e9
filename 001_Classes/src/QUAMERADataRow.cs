using System;
using System.Data;

namespace QUAMERA
{
    /// <summary>
    /// Lecture typée des champs d'un DataRow : DBNull donne la valeur par défaut du type,
    /// les types rendus par Firebird (Int16, Int64, decimal, double, TimeSpan...) sont convertis.
    /// S'appelle QUAMERADataRow.getInt(row, "x") ou row.getInt("x").
    /// </summary>
    public static class QUAMERADataRow
    {
        public static int getInt(this DataRow row, string field)
        {
            object v = row[field];
            if (v == DBNull.Value) return 0;
            return Convert.ToInt32(v);
        }

        public static int getInt_CheckExists(this DataRow row, string field)
        {
            if (!row.Table.Columns.Contains(field)) return 0;
            return getInt(row, field);
        }

        public static string getString(this DataRow row, string field)
        {
            object v = row[field];
            if (v == DBNull.Value) return "";
            return Convert.ToString(v);
        }

        public static string getString_CheckExists(this DataRow row, string field)
        {
            if (!row.Table.Columns.Contains(field)) return "";
            return getString(row, field);
        }

        public static decimal getDecimal(this DataRow row, string field)
        {
            object v = row[field];
            if (v == DBNull.Value) return 0;
            return Convert.ToDecimal(v);
        }

        public static decimal getDecimal_ifNotNull(this DataRow row, string field, decimal defaultValue)
        {
            if (row[field] == DBNull.Value) return defaultValue;
            return getDecimal(row, field);
        }

        /// <summary>
        /// un champ TIME (TimeSpan) est rendu au 30/12/1899 comme les heures stockées en TIMESTAMP
        /// </summary>
        public static DateTime getDateTime(this DataRow row, string field)
        {
            object v = row[field];
            if (v == DBNull.Value) return new DateTime(0);
            if (v is TimeSpan) return QUAMERAFirebird.dateO.Add((TimeSpan)v);
            return Convert.ToDateTime(v);
        }

        /// <summary>
        /// vrai pour un nombre non nul
        /// </summary>
        public static bool getbool(this DataRow row, string field)
        {
            object v = row[field];
            if (v == DBNull.Value) return false;
            return Convert.ToDecimal(v) != 0;
        }

        public static bool getbool_ifNotNullAndExists(this DataRow row, string field, bool defaultValue)
        {
            if (!row.Table.Columns.Contains(field) || row[field] == DBNull.Value) return defaultValue;
            return getbool(row, field);
        }
    }
}
