/*
 * Unit tests for the QUAMERA helper classes: string cleanup and padding, hex and decimal
 * conversion, Firebird SQL literals, cent rounding, safe division, and French week and date
 * helpers. Each test calls the static helpers with fixed inputs and checks the exact text or
 * number. Most tests rely on the machine's invariant culture. WithCulture switches the current
 * culture for one block and then puts it back, for helpers that must ignore a French culture.
 */
using System;
using System.Globalization;
using QUAMERA;
using Xunit;

namespace MIVENIX.Tests
{
    // The machine runs in the invariant culture. Helpers whose output goes through the
    // current culture (int/decimal ToString, ':' in time formats) are tested under it,
    // except where the code is written for fr-FR (decimal comma).
    public class QUAMERAHelpersTests
    {
        /// <summary>
        /// Runs the action with CurrentCulture set to the named culture. The culture is restored in
        /// finally, so a failing assertion inside the action does not leave later tests running in
        /// that culture.
        /// </summary>
        private static void WithCulture(string name, Action action)
        {
            CultureInfo saved = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo(name);
                action();
            }
            finally
            {
                CultureInfo.CurrentCulture = saved;
            }
        }

        // ---------- QUAMERAString ----------

        [Fact]
        public void RemoveAccent_ReplacesFrenchAccentsByTheBareLetter()
        {
            // Shows that ç becomes c and ï becomes i, and that apostrophes, spaces and case are
            // kept.
            Assert.Equal("Eleve a l'ecole ou ca mais coincidence", QUAMERAString.RemoveAccent("Élève à l'école où ça maïs coïncidence"));
            // Uppercase accented letters lose their accent but stay uppercase.
            Assert.Equal("AEEEEIIOOUUU", QUAMERAString.RemoveAccent("ÀÉÈÊËÎÏÔÖÙÛÜ"));
            Assert.Equal("aeiou", QUAMERAString.RemoveAccent("âëîöü"));
            // Text without accents comes back unchanged, including the comma and colon.
            Assert.Equal("Prix: 12,50 EUR", QUAMERAString.RemoveAccent("Prix: 12,50 EUR"));
        }

        [Fact]
        public void PadOrTrunc_PadsToWidthOrKeepsTheLeftmostCharacters()
        {
            // "42" padded on the left to width 5 with '0' gives "00042".
            Assert.Equal("00042", QUAMERAString.padLeftOrTrunc("42", 5, '0'));
            // A text longer than the width is cut from the right end, so the leftmost four
            // characters "1234" remain, not the last four.
            Assert.Equal("1234", QUAMERAString.padLeftOrTrunc("123456", 4, '0'));
            Assert.Equal("1234", QUAMERAString.padLeftOrTrunc("1234", 4, '0'));
            // Without a pad character, padRightOrTrunc pads with spaces: "ab" at width 4 gives
            // "ab" followed by two spaces.
            Assert.Equal("ab  ", QUAMERAString.padRightOrTrunc("ab", 4));
            Assert.Equal("abc", QUAMERAString.padRightOrTrunc("abcdef", 3));
        }

        [Fact]
        public void DelNoNum_DelNoAlphaNum_KeepOnlyAsciiDigitsAndLetters()
        {
            // Only the digits survive: "Tél: 06-12 34 5" loses the letters, the accent, the colon,
            // the dash and the spaces, giving "0612345". A text with no digit gives "".
            Assert.Equal("0612345", QUAMERAString.DelNoNum("Tél: 06-12 34 5"));
            Assert.Equal("", QUAMERAString.DelNoNum("abc"));
            // é is dropped along with '-', '_', '/', '!' and the space, so only ASCII letters and
            // digits count as alphanumeric.
            Assert.Equal("Azb09", QUAMERAString.DelNoAlphaNum("A-z_b é0/9!"));
        }

        [Fact]
        public void SubString_DoesNotThrowWhenLengthExceedsTheText()
        {
            // The length is clamped to the end of the text instead of throwing. Start 4 with
            // length 10 on "abcdef" gives the two remaining characters "ef".
            Assert.Equal("abc", QUAMERAString.SubString("abc", 0, 10));
            Assert.Equal("ab", QUAMERAString.SubString("abcdef", 0, 2));
            Assert.Equal("cde", QUAMERAString.SubString("abcdef", 2, 3));
            Assert.Equal("ef", QUAMERAString.SubString("abcdef", 4, 10));
        }

        // ---------- QUAMERAConvert ----------

        [Fact]
        public void HexConversions_ParseAndFormatHexadecimal()
        {
            Assert.Equal(255, QUAMERAConvert.HexToDec("FF"));
            // An empty hex string parses as 0 rather than failing.
            Assert.Equal(0, QUAMERAConvert.HexToDec(""));
            // 0x1FFFFFFFF needs 33 bits, so it is checked through the 64-bit parser.
            Assert.Equal(0x1FFFFFFFFL, QUAMERAConvert.HexToDec64("1FFFFFFFF"));
            // DecToHex pads to two lowercase digits (10 gives "0a"). Int64ToHex adds no padding (9
            // digits for 0x1FFFFFFFF).
            Assert.Equal("0a", QUAMERAConvert.DecToHex(10));
            Assert.Equal("1ffffffff", QUAMERAConvert.Int64ToHex(0x1FFFFFFFFL));
        }

        [Fact]
        public void CurrencyToString_UsesADecimalPointWithoutGrouping()
        {
            // Both decimal places are kept ("1234.50") and no thousands separator is written.
            Assert.Equal("1234.50", QUAMERAConvert.currencyToString(1234.50m));
        }

        [Fact]
        public void StringToDecimal_AcceptsPointOrComma()
        {
            Assert.Equal(12.34m, QUAMERAConvert.stringToDecimal("12.34"));
            // The comma form "12,34" parses to the same value as "12.34", whatever the culture.
            Assert.Equal(12.34m, QUAMERAConvert.stringToDecimal("12,34"));
            Assert.Equal(-5m, QUAMERAConvert.stringToDecimal("-5"));
        }

        // ---------- Firebird SQL literals ----------

        [Fact]
        public void ToSQL_QuotesStringsAndDoublesInnerApostrophes()
        {
            // A null string and an empty string both become the unquoted SQL word null.
            Assert.Equal("null", DMISQLFormat.toSQL((string)null));
            Assert.Equal("null", DMISQLFormat.toSQL(""));
            Assert.Equal("'abc'", DMISQLFormat.toSQL("abc"));
            // Each inner apostrophe is doubled: l'eau d'ici becomes 'l''eau d''ici' inside one
            // pair of quotes.
            Assert.Equal("'l''eau d''ici'", DMISQLFormat.toSQL("l'eau d'ici"));
            Assert.Equal("'abc'", DMISQLFormat.toSQL("'abc'")); // already quoted: left as is
            Assert.Equal("'O''Neil'", QUAMERAFirebird.ToSQLString("O'Neil"));
            Assert.Equal("null", DMISQLFormat.NullIfEmpty(""));
            Assert.Equal("'x'", DMISQLFormat.NullIfEmpty("x"));
        }

        [Fact]
        public void ToSQLDateFormats_ProduceFirebirdMonthDayYearLiterals()
        {
            // 5 March 2024 14:07:09 is used so that month (03) and day (05) differ and the
            // month-day-year order is visible.
            var d = new DateTime(2024, 3, 5, 14, 7, 9);
            Assert.Equal("'03-05-2024'", QUAMERAFirebird.ToSQLJour(d));
            Assert.Equal("'03-05-2024 14:07:09'", QUAMERAFirebird.ToSQLJourHeure(d));
            // ToSQLHeure keeps only the time and puts it on dateO, 30 December 1899. That is why
            // the date part reads 12-30-1899.
            Assert.Equal("'12-30-1899 14:07:09'", QUAMERAFirebird.ToSQLHeure(d));
            Assert.Equal("'14:07:09'", QUAMERAFirebird.ToSQLHeureSeule(d));
            // The field and the date are both cast to date, so the comparison ignores the time of
            // day. Spaces surround the clause so it can be joined into a larger condition.
            Assert.Equal(" cast(f as date) = cast('03-05-2024' as date) ", QUAMERAFirebird.ToSQLJourCastEgal("f", d));
            Assert.Equal(QUAMERAFirebird.dateO, new DateTime(1899, 12, 30));
        }

        [Fact]
        public void NullIfZero_GivesSqlNullForZeroOnly()
        {
            // Only zero maps to null. Negative values are written as plain numbers.
            Assert.Equal("null", QUAMERAFirebird.NullIfZero(0));
            Assert.Equal("-3", QUAMERAFirebird.NullIfZero(-3));
            Assert.Equal("null", QUAMERAFirebird.NullIfZero(0L));
            // 5000000000 is beyond the int range, so this case exercises the long overload.
            Assert.Equal("5000000000", QUAMERAFirebird.NullIfZero(5000000000L));
            Assert.Equal("null", DMISQLFormat.NullIfZero(0));
            Assert.Equal("7", DMISQLFormat.NullIfZero(7));
        }

        [Fact]
        public void ToSqlDecimalAndFloat_UseADecimalPointEvenInFrench()
        {
            // fr-FR formats decimals with a comma, so these literals prove the SQL formatters use
            // a point regardless of the current culture.
            WithCulture("fr-FR", () =>
            {
                Assert.Equal("12.5", QUAMERAFirebird.ToSqlDecimal(12.5m));
                // No grouping separator appears even for seven integer digits.
                Assert.Equal("-1234567.89", QUAMERAFirebird.ToSqlDecimal(-1234567.89m));
                Assert.Equal("2.25", QUAMERAFirebird.ToSqlFloat(2.25));
            });
        }

        // ---------- QUAMERACurrency / QUAMERAMath ----------

        [Fact]
        public void Centimes_RoundToNearest()
        {
            // None of these inputs is a midpoint, so the rule for ties is not pinned down here.
            // 1.2349 goes down to 1.23 and 1.2351 goes up to 1.24.
            Assert.Equal(1.23m, QUAMERACurrency.RoundCentime(1.2349m));
            Assert.Equal(1.24m, QUAMERACurrency.RoundCentime(1.2351m));
            // Negative values round symmetrically: -1.2351 gives -1.24.
            Assert.Equal(-1.24m, QUAMERACurrency.RoundCentime(-1.2351m));
        }

        [Fact]
        public void Math_DivideByZeroGivesZeroAndRoundsUp()
        {
            Assert.Equal(3.5, QUAMERAMath.divide(7, 2));
            // Division by zero returns 0 instead of infinity or an exception.
            Assert.Equal(0, QUAMERAMath.divide(5, 0));
            Assert.Equal(3, QUAMERAMath.arrondiSup(2.1));
            // A whole number stays as it is: 2.0 gives 2.
            Assert.Equal(2, QUAMERAMath.arrondiSup(2.0));
            // Rounding up goes toward positive infinity, so -2.5 gives -2, not -3.
            Assert.Equal(-2, QUAMERAMath.arrondiSup(-2.5));
        }

        // ---------- QUAMERADateTime ----------

        [Fact]
        public void Weeks_MondayIsDayOneAndStartsTheWeek()
        {
            // 10 March 2024 is a Sunday and 4 March 2024 is the Monday of the same week. The times
            // of day check that they are ignored.
            var sunday = new DateTime(2024, 3, 10, 15, 30, 0);
            var monday = new DateTime(2024, 3, 4, 8, 0, 0);
            // Sunday is 7 here, whereas .NET's DayOfWeek gives Sunday the value 0.
            Assert.Equal(7, QUAMERADateTime.DayOfWeek_Lundi1(sunday));
            Assert.Equal(1, QUAMERADateTime.DayOfWeek_Lundi1(monday));
            Assert.Equal(7, QUAMERADateTime.DayOfWeekToInt(sunday));
            // The Monday is returned at midnight: Sunday 15:30 maps back six days to 4 March
            // 00:00, and a Monday maps to itself.
            Assert.Equal(new DateTime(2024, 3, 4), QUAMERADateTime.lundiOfWeek(sunday));
            Assert.Equal(new DateTime(2024, 3, 4), QUAMERADateTime.lundiOfWeek(monday));
            Assert.Equal("dimanche", QUAMERADateTime.DayOfWeekToFrenchString(sunday));
            // The short form is the abbreviated French day, the day number and the full month name
            // in lowercase.
            Assert.Equal("dim 10 mars", QUAMERADateTime.getFrenchJourMonthShort(sunday));
        }

        [Fact]
        public void Comparisons_IgnoreSecondsOrTimeAsNamed()
        {
            // a is 10:00:10, so adding 40 s gives 10:00:50 in the same minute, and
            // compareDateHeureMinute returns 0.
            var a = new DateTime(2024, 3, 5, 10, 0, 10);
            Assert.Equal(0, QUAMERADateTime.compareDateHeureMinute(a, a.AddSeconds(40)));
            Assert.True(QUAMERADateTime.compareDateHeureMinute(a, a.AddMinutes(5)) < 0);
            Assert.True(QUAMERADateTime.compareDateHeureMinute(a.AddDays(1), a) > 0);
            // Adding 13 hours gives 23:00:10 on the same day, so compareDate returns 0.
            Assert.Equal(0, QUAMERADateTime.compareDate(a, a.AddHours(13)));
            Assert.True(QUAMERADateTime.compareDate(a, a.AddDays(1)) < 0);
            // The first argument is the later time: 1.5 s after a, minus a, gives 1500 ms.
            Assert.Equal(1500, QUAMERADateTime.timeElapsed_ms(a.AddSeconds(1.5), a));
        }

        [Fact]
        public void HourText_AndZeroDate()
        {
            var d = new DateTime(2024, 3, 5, 14, 7, 0);
            // Hours and minutes are written on 24 hours with two digits each, without seconds.
            Assert.Equal("14:07", QUAMERADateTime.toStringHeure(d));
            // The value from dateZero is one that isZero recognises.
            Assert.True(QUAMERADateTime.isZero(QUAMERADateTime.dateZero()));
        }
    }
}
