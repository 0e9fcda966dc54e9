/*
 * Parses control frames received from a reader and builds the control frames sent to one. The
 * constructor reads byte 0 as the status and byte 1 as the payload length. On success it reads an
 * ASCII user ID whose position depends on whether bytes 12 and 13 are both non-zero. On failure it
 * reads an error code from byte 3. The static builders produce the matching frames: a success
 * frame with an 8-digit ID, or a failure frame with an error byte before the ID.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

using QUAMERA;

namespace MorphoQUAMERA
{
    public class MorphoMessageClient
    {
        /// <summary>
        /// Wire values of the error byte; casting a received byte also accepts values not listed
        /// here.
        /// </summary>
        public enum ErrorCode : byte
        {

            no_error = 0x00,
            Failure = 0x01,
            Timeout = 0x19,
            err_bio_not_in_base = 0x12,
            err_bio_not_on_time = 0x02,
            Invalid_contactless_smartcard = 0x03,
            Fake_finger_detected = 0x30,
            Pin_mismatch = 0x31,
            Temporal_validity_expired = 0x32,
            User_not_in_white_list = 0x33,
            Black_listed_card = 0x34,
            Face_not_detected = 0x35,
            User_rule_check_failure = 0x36,
            Generic_error = 0xFF,

        }

        public bool controlOK;
        public ErrorCode errorCode;
        public Int64 userID;

        public MorphoMessageClient(byte[] dataIn)
        {
            // Bytes 12 and 13 both non-zero select the layout with two fixed-size fields before
            // the ID; a zero in either selects the plain layout.
            bool optional = false;
            if ((dataIn[12] != 0) && (dataIn[13] != 0))
                optional = true;

            int index = 0;
            int message_size = dataIn[1];
            int param_size = 0;

            int accu_size = 0;


            controlOK = (dataIn[0] == 0x00);

            //contrôle OK
            if (optional && controlOK)
            {
                // In this layout, 14 bytes start at index 3, then 17 bytes follow, then the ID.
                // With a length byte of 40, the ID is 40 - 31 - 1 = 8 bytes long and starts at
                // index 34.
                index = 3;
                param_size = 14;
                accu_size += param_size;
                byte[] param_optionel_0x03 = new byte[param_size];
                Array.Copy(dataIn, index, param_optionel_0x03, 0, param_size);
                index += param_size;


                param_size = 17;
                accu_size += param_size;
                byte[] param_0x01 = new byte[param_size];
                Array.Copy(dataIn, index, param_0x01, 0, param_size);
                index += param_size;


                //le paramètre suivant à récupérer est l'ID du  badge
                int sizeID = message_size - accu_size - 1;
                byte[] massId_ = new byte[sizeID];
                Array.Copy(dataIn, index, massId_, 0, sizeID);

                System.Text.ASCIIEncoding myEncoder = new System.Text.ASCIIEncoding();

                string s = myEncoder.GetString(massId_, 0, sizeID);
                s = QUAMERAString.DelNoNum(s);

                // Int64.Parse throws if the filtered text is empty or too large for a long;
                // MorphoTCPServer.Service catches this and replies with an error display.
                userID = Int64.Parse(s);

            }

            //contrôle OK sans conjointe
            else if (!optional && controlOK)
            {
                // In the plain layout the whole payload length from byte 1 is the ID, read from
                // index 3.
                int sizeID = message_size;
                byte[] massId_ = new byte[sizeID];
                Array.Copy(dataIn, 3, massId_, 0, sizeID);

                System.Text.ASCIIEncoding myEncoder = new System.Text.ASCIIEncoding();
                string s = myEncoder.GetString(massId_, 0, sizeID);
                s = QUAMERAString.DelNoNum(s);

                userID = Int64.Parse(s);
            }

            // On failure userID keeps its default of 0, so a failure frame reaches the access
            // check as badge "0".
            if (!controlOK)
            {
                byte err1 = dataIn[3];
                errorCode = (ErrorCode)err1;
            }
        }

        override public string ToString()
        {
            // A positive ID means the frame carried a badge; otherwise only the error code is
            // reported.
            if (userID > 0)
                return "Badge " + userID.ToString() + (errorCode != ErrorCode.no_error ? " - Code erreur : " + errorCode : "");
            else
                return "Echec du contrôle : " + errorCode;
        }

        static public byte[] getMsgControlOK(int v_userID)
        {
            // The ID text is padded or cut to 8 characters with '0'. The frame is 3 header bytes
            // plus 8 ID bytes, 11 in all, and the 0x08 header byte matches those 8 ID bytes.
            string buffer = QUAMERAString.padLeftOrTrunc(v_userID.ToString(), 8, '0');
            byte[] param_1 = System.Text.Encoding.ASCII.GetBytes(buffer);
            byte[] header_Control_message = new byte[] { 0x00, 0x08, 0x00 };
            MemoryStream mem = new MemoryStream();
            mem.Write(header_Control_message, 0, header_Control_message.Length);
            mem.Write(param_1, 0, param_1.Length);
            return mem.ToArray();
        }

        static public byte[] getMsgControlKO(ErrorCode v_errorCode, int v_userID)
        {
            string buffer = QUAMERAString.padLeftOrTrunc(v_userID.ToString(), 8, '0');
            byte[] param_1 = System.Text.Encoding.ASCII.GetBytes(buffer);
            // Failure frame: status 0x10 and length 0x09 for the error byte plus 8 ID bytes, 12
            // bytes in all. The error code sits at index 3, where the constructor reads it.
            byte[] header_Control_message = new byte[] { 0x10, 0x09, 0x00 };
            byte[] param_0x02 = new byte[] { (byte)v_errorCode };


            MemoryStream mem = new MemoryStream();
            mem.Write(header_Control_message, 0, header_Control_message.Length);
            mem.Write(param_0x02, 0, 1);
            mem.Write(param_1, 0, param_1.Length);
            return mem.ToArray();
        }
    }
}
