/*
 * Unit checks for two QUAMERA helpers: an IniFile round trip through a temporary file, and the
 * typed QUAMERADataRow getters on an in-memory DataTable. The getters are called both as static
 * methods and as extension methods on DataRow, covering typed values, DBNull rows and absent
 * columns.
 */
using System;
using System.Data;
using System.IO;
using QUAMERA;
using Xunit;

namespace MIVENIX.Tests
{
    public class UtilitiesTests
    {
        // ---------- IniFile ----------

        [Fact]
        public void IniFile_ReadsBackWhatItSaved()
        {
            // A GUID in the name keeps parallel runs apart; the finally block deletes the file.
            string file = Path.Combine(Path.GetTempPath(), "UtilitiesTests_" + Guid.NewGuid().ToString("N") + ".ini");
            try
            {
                // The text contains a comment line, spaces around one '=', a blank line and a
                // second section, so parsing covers each of these.
                File.WriteAllText(file, "; base MIVENIX\r\n[General]\r\nDBConnect=localhost:/data/mivenix.fdb\r\nUser_name = client\r\n\r\n[Autre]\r\ncle=1\r\n");

                IniFile ini = new IniFile(file);
                Assert.True(ini.SectionExists("General"));
                // Section names match without regard to case.
                Assert.True(ini.SectionExists("general"));
                Assert.False(ini.SectionExists("Absente"));
                Assert.Equal("localhost:/data/mivenix.fdb", ini.GetValue("General", "DBConnect"));
                // Key names also ignore case, and the spaces around '=' are trimmed from both key
                // and value.
                Assert.Equal("client", ini.GetValue("General", "user_name"));
                Assert.Equal("", ini.GetValue("General", "Password"));
                Assert.Equal("client", ini.GetValue("General", "Password", "client"));
                // The default given as the int 0 comes back as the string "0".
                Assert.Equal("0", ini.GetValue("General", "newpass", 0));
                Assert.Equal("def", ini.GetValue("Absente", "cle", "def"));

                ini.SetValue("General", "newpass", "1");
                ini.SetValue("General", "User_name", "autre");
                // A new section is created on demand, and a value containing '=' and ';' must come
                // back unchanged.
                ini.SetValue("Nouvelle", "valeur", "a=b;c");
                ini.Save();

                IniFile reread = new IniFile(file);
                Assert.Equal("1", reread.GetValue("General", "newpass", 0));
                Assert.Equal("autre", reread.GetValue("General", "User_name"));
                Assert.Equal("localhost:/data/mivenix.fdb", reread.GetValue("General", "DBConnect"));
                Assert.Equal("1", reread.GetValue("Autre", "cle"));
                Assert.Equal("a=b;c", reread.GetValue("Nouvelle", "valeur"));
                // Keys belong to their section: newpass in General is not found in Autre.
                Assert.Equal("", reread.GetValue("Autre", "newpass"));

                string[] lines = File.ReadAllLines(file);
                Assert.Equal("; base MIVENIX", lines[0]);
                // Saving keeps the leading comment and writes the new key inside [General], before
                // [Autre].
                Assert.True(Array.IndexOf(lines, "newpass=1") < Array.IndexOf(lines, "[Autre]"));
            }
            finally
            {
                File.Delete(file);
            }
        }

        // ---------- Complement ----------

        [Fact]
        public void QUAMERADataRow_ConvertsFirebirdTypesAndNulls()
        {
            // Columns use the CLR types the database provider returns; the second row is all
            // DBNull.
            DataTable t = new DataTable();
            t.Columns.Add("SMALL", typeof(short));
            t.Columns.Add("BIG", typeof(long));
            t.Columns.Add("MONTANT", typeof(decimal));
            t.Columns.Add("FLOTTANT", typeof(double));
            t.Columns.Add("NOM", typeof(string));
            t.Columns.Add("JOUR", typeof(DateTime));
            t.Columns.Add("HEURE", typeof(TimeSpan));
            t.Columns.Add("FLAG", typeof(int));
            t.Columns.Add("BOOLEEN", typeof(bool));
            t.Rows.Add((short)7, 123456L, 12.34m, 2.5, "Dupont", new DateTime(2024, 9, 2, 11, 30, 0), new TimeSpan(11, 45, 0), 1, true);
            t.Rows.Add(DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value);
            DataRow r = t.Rows[0];
            DataRow n = t.Rows[1];

            // valeurs
            Assert.Equal(7, QUAMERADataRow.getInt(r, "SMALL"));
            // The extension form finds "big" in a column named BIG and narrows the long 123456 to
            // an int.
            Assert.Equal(123456, r.getInt("big"));
            Assert.Equal(12.34m, QUAMERADataRow.getDecimal(r, "MONTANT"));
            // The double 2.5 converts to the decimal 2.5m, and the short 7 converts to 7m.
            Assert.Equal(2.5m, r.getDecimal("FLOTTANT"));
            Assert.Equal(7m, r.getDecimal("SMALL"));
            Assert.Equal("Dupont", QUAMERADataRow.getString(r, "NOM"));
            Assert.Equal("7", r.getString("SMALL"));
            Assert.Equal(new DateTime(2024, 9, 2, 11, 30, 0), QUAMERADataRow.getDateTime(r, "JOUR"));
            // A TimeSpan column becomes that time of day on 30 December 1899: 11:45 gives
            // 1899-12-30 11:45.
            Assert.Equal(new DateTime(1899, 12, 30, 11, 45, 0), r.getDateTime("HEURE"));
            // The int 1 in FLAG reads as true.
            Assert.True(QUAMERADataRow.getbool(r, "FLAG"));
            Assert.True(r.getbool("BOOLEEN"));
            Assert.Equal(12.34m, r.getDecimal_ifNotNull("MONTANT", 99m));
            Assert.True(r.getbool_ifNotNullAndExists("FLAG", false));

            // DBNull : valeur par défaut
            Assert.Equal(0, n.getInt("SMALL"));
            Assert.Equal(0m, n.getDecimal("MONTANT"));
            Assert.Equal("", n.getString("NOM"));
            Assert.Equal(new DateTime(0), n.getDateTime("JOUR"));
            Assert.Equal(new DateTime(0), n.getDateTime("HEURE"));
            Assert.False(n.getbool("FLAG"));
            Assert.Equal(99m, QUAMERADataRow.getDecimal_ifNotNull(n, "MONTANT", 99m));
            // On DBNull, the ifNotNull getters return the fallback they are given, 99m and true
            // here.
            Assert.True(QUAMERADataRow.getbool_ifNotNullAndExists(n, "FLAG", true));

            // colonne absente
            Assert.Equal(0, QUAMERADataRow.getInt_CheckExists(r, "ABSENTE"));
            Assert.Equal(7, r.getInt_CheckExists("SMALL"));
            Assert.Equal("", QUAMERADataRow.getString_CheckExists(r, "ABSENTE"));
            Assert.Equal("Dupont", r.getString_CheckExists("NOM"));
            // A missing column also yields the fallback, true or false, as for DBNull.
            Assert.True(r.getbool_ifNotNullAndExists("ABSENTE", true));
            Assert.False(QUAMERADataRow.getbool_ifNotNullAndExists(r, "ABSENTE", false));
        }
    }
}
