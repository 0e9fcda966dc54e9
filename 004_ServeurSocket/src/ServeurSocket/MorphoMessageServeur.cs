/*
 * Builds the frames the server sends to a reader: a 4-byte 0x50 status frame and a 0x51 display
 * frame carrying three text lines. Text enters through the string or string-array overloads of
 * getMsg51. formatLine cleans and shortens each line. formatMessage packs the three lines into a
 * fixed 90-byte block, which the four-argument getMsg51 places between fixed parameter bytes. The
 * ok flag selects the bytes that differ between accepted and refused results.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Net.Sockets;

using QUAMERA;

namespace MorphoQUAMERA
{
    public class MorphoMessageServeur
    {

        public static byte[] getMsg50(bool ok)
        {
            // The two frames differ only in the last byte: 0x00 for success, 0xFF for error.
            byte[] test_OK_msg50 = new byte[] { 0x50, 0x01, 0x00, 0x00 };
            byte[] test_Err_msg50 = new byte[] { 0x50, 0x01, 0x00, 0xFF };

            if (ok)
                return test_OK_msg50;
            else
                return test_Err_msg50;
        }

        public static byte[] getMsg51(bool ok, string text)
        {
            string line1 = "";
            string line2 = "";
            string line3 = "";

            // Lines are split on carriage return (0x0D); only the first three are kept and missing
            // ones stay empty. For example, A, CR, B gives lines A and B and an empty third line.
            string[] lines = text.Split(Convert.ToChar(0x0D));

            for (int i = 0; i < lines.Length; i++)
            {
                lines[i] = formatLine(lines[i]);
            }

            if (lines.Length >= 1)
                line1 = lines[0];
            if (lines.Length >= 2)
                line2 = lines[1];
            if (lines.Length >= 3)
                line3 = lines[2];

            return getMsg51(ok, line1, line2, line3);
        }

        public static string formatLine(string line)
        {
            if (line == null)
                return "";
            // Non-printable characters are removed before the length cap, so they do not count
            // toward the 22-character limit.
            string res = QUAMERAString.delNoPrintChar(line);
            if (res.Length > 22)
                res = res.Substring(0, 22);
            res = QUAMERAString.replaceAccent(res);
            return res;

        }

        /// <summary>
        /// Uses the same three-line selection as the string overload, without calling formatLine
        /// here; formatMessage still applies it to each line.
        /// </summary>
        public static byte[] getMsg51(bool ok, string[] lines)
        {
            string line1 = "";
            string line2 = "";
            string line3 = "";
            if (lines.Length >= 1)
                line1 = lines[0];
            if (lines.Length >= 2)
                line2 = lines[1];
            if (lines.Length >= 3)
                line3 = lines[2];
            return getMsg51(ok, line1, line2, line3);
        }

        public static byte[] getMsg51(bool ok, string line1, string line2, string line3)
        {
            // The ok flag changes three bytes: 0x02/0x01 here, 0x01/0x00 for the display object
            // type and 0x02/0x01 for the icon.
            byte[] test_parameter_0x03_RSTB = new byte[1];
            if (ok)
                test_parameter_0x03_RSTB[0] = 0x02;
            else
                test_parameter_0x03_RSTB[0] = 0x01;
            byte[] test_parameter_0x01 = new byte[] { 0x64 };
            byte[] test_parameter_0x04_display_object_type = new byte[] { 0x01 };
            if (!ok)
                test_parameter_0x04_display_object_type[0] = 0x00;
            byte[] test_parameter_0x08 = new byte[] { 0x03 };
            byte[] test_parameter_0x02_icon_displayed = new byte[] { 0x02 };
            if (!ok)
                test_parameter_0x02_icon_displayed[0] = 0x01;
            byte[] test_parameter_0x09_message_use_rtf = formatMessage(line1, line2, line3);
            byte[] test_parameter_0x0A_user_define_data = new byte[] { 0x1E };

            // The 0x60 length byte equals the payload written below: 5 one-byte parameters + 90
            // text bytes + 1 trailing byte = 96, for a 99-byte frame. Any change to a parameter's
            // size must update this byte.
            byte[] test_header_0x51 = new byte[] { 0x51, 0x60, 0x00 };

            MemoryStream mem = new MemoryStream();

            mem.Write(test_header_0x51, 0, test_header_0x51.Length);
            mem.Write(test_parameter_0x03_RSTB, 0, test_parameter_0x03_RSTB.Length);
            mem.Write(test_parameter_0x01, 0, test_parameter_0x01.Length);
            mem.Write(test_parameter_0x04_display_object_type, 0, test_parameter_0x04_display_object_type.Length);
            mem.Write(test_parameter_0x08, 0, test_parameter_0x08.Length);
            mem.Write(test_parameter_0x02_icon_displayed, 0, test_parameter_0x02_icon_displayed.Length);
            mem.Write(test_parameter_0x09_message_use_rtf, 0, test_parameter_0x09_message_use_rtf.Length);
            mem.Write(test_parameter_0x0A_user_define_data, 0, test_parameter_0x0A_user_define_data.Length);


            return mem.ToArray();
        }
        public static byte[] formatMessage(string line1, string line2, string line3)
        {
            // Three 30-byte slots, one per line. Each slot takes at most 29 characters and its
            // last byte is forced to 0, so every line stays zero-terminated even at full length.
            byte[] tab = new byte[3 * 30];
            for (int i = 0; i < 3 * 30; i++)
                tab[i] = 0;
            string tmp;
            int size;

            tmp = formatLine(line1);
            size = tmp.Length;
            if (size > 29)
                size = 29;
            // Encoding.ASCII yields one byte per character, with non-ASCII characters becoming
            // '?', so copying size bytes stays within ba.
            byte[] ba = Encoding.ASCII.GetBytes(tmp);
            Array.Copy(ba, 0, tab, 0, size);

            tmp = formatLine(line2);
            size = tmp.Length;
            if (size > 29)
                size = 29;
            ba = Encoding.ASCII.GetBytes(tmp);
            Array.Copy(ba, 0, tab, 30, size);

            tmp = formatLine(line3);
            size = tmp.Length;
            if (size > 29)
                size = 29;
            ba = Encoding.ASCII.GetBytes(tmp);
            Array.Copy(ba, 0, tab, 30 * 2, size);

            tab[29] = 0;
            tab[59] = 0;
            tab[89] = 0;

            return tab;
        }

        /// <summary>
        /// Builds a fixed frame with the same 99-byte layout as getMsg51(true, ...), with "Bonjour
        /// !" as the first line and the second and third slots all zeros.
        /// </summary>
        public static byte[] getMsg51_OKtest()
        {
            byte[] tmp;
            byte[] test_msg50 = new byte[] { 0x50, 0x01, 0x00, 0x00 };
            byte[] test_msg50_err = new byte[] { 0x50, 0x01, 0x00, 0xff };
            byte[] test_parameter_0x03_RSTB = new byte[] { 0x02 };
            byte[] test_parameter_0x01 = new byte[] { 0x64 };
            byte[] test_parameter_0x04_display_object_type = new byte[] { 0x01 };
            byte[] test_parameter_0x08 = new byte[] { 0x03 };
            byte[] test_parameter_0x02_icon_displayed = new byte[] { 0x02 };

            tmp = Encoding.ASCII.GetBytes("Bonjour !");
            byte[] test_parameter_0x03 = new byte[90];
            Array.Copy(tmp, 0, test_parameter_0x03, 0, tmp.Length);

            byte[] test_parameter_0x09_message_use_rtf = new byte[] { 0x1E };

            byte[] test_header_0x51 = new byte[] { 0x51, 0x60, 0x00 };

            MemoryStream mem = new MemoryStream();

            mem.Write(test_header_0x51, 0, test_header_0x51.Length);
            mem.Write(test_parameter_0x03_RSTB, 0, test_parameter_0x03_RSTB.Length);
            mem.Write(test_parameter_0x01, 0, test_parameter_0x01.Length);
            mem.Write(test_parameter_0x04_display_object_type, 0, test_parameter_0x04_display_object_type.Length);
            mem.Write(test_parameter_0x08, 0, test_parameter_0x08.Length);
            mem.Write(test_parameter_0x02_icon_displayed, 0, test_parameter_0x02_icon_displayed.Length);
            mem.Write(test_parameter_0x03, 0, test_parameter_0x03.Length);
            mem.Write(test_parameter_0x09_message_use_rtf, 0, test_parameter_0x09_message_use_rtf.Length);

            return mem.ToArray();
        }
    }
}
