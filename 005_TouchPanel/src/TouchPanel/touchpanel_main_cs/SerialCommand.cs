/*
 * Reads text commands from a serial port and keeps partial input in _line across DataReceived
 * calls. Each line ended by CR or LF is parsed, and accepted commands get the next number before
 * OnCommand is raised. sendCheckAccesResult answers with the latest command number, and sends
 * nothing until a command has been accepted. open() must be called for data to arrive.
 */
using System;
using System.IO.Ports;
using MIVENIX;

namespace TouchPanel
{
    /// <summary>
    /// Périphérique de commande sur port série (9600 bauds, 8N1).
    /// Commandes reçues, une par ligne terminée par CR ou LF :
    ///   BADGE;&lt;badge&gt;          passage d'un badge
    ///   INDIVIDU;&lt;id&gt;         passage d'un individu
    ///   FORCERREFUS              forcer le refus
    ///   LAISSERPASSER            laisser passer
    ///   OPENRELAY[;&lt;n&gt;]        ouverture du relais n (relais 1 par défaut)
    /// Chaque commande reçue prend le numéro suivant (serialCommandNum).
    /// Résultat renvoyé pour un badge ou un individu :
    ///   RESULT;&lt;serialCommandNum&gt;;&lt;code accès&gt;;&lt;libellé&gt; + CR
    /// </summary>
    public class SerialCommand
    {
        public enum Command
        {
            badge,
            individu,
            forcerrefus,
            laisserpasser,
            openrelay
        }

        public class SerialCommandEventArgs : EventArgs
        {
            public Command command;
            public string badge = "";
            public long individu;
            public byte relayNum;
            public int serialCommandNum;
        }

        public delegate void EventSerialCommand(object sender, SerialCommandEventArgs e);
        public event EventSerialCommand OnCommand;

        private const char _separator = ';';
        private MIVENIXSerialPort _serialPort;
        /// <summary>
        /// Holds the characters of an unfinished line between reads.
        /// </summary>
        private string _line = "";
        /// <summary>
        /// Zero until the first accepted command; unknown or malformed commands do not increment
        /// it.
        /// </summary>
        private int _serialCommandNum = 0;

        /// <summary>numéro de la dernière commande reçue</summary>
        public int serialCommandNum
        {
            get { return _serialCommandNum; }
        }

        public SerialCommand(int v_comNumber)
        {
            _serialPort = new MIVENIXSerialPort(v_comNumber, 9600);
            _serialPort.DataReceived += new SerialDataReceivedEventHandler(getdataIn);
        }

        public void open()
        {
            if (!_serialPort.IsOpen)
                _serialPort.Open();
        }

        public void sendCheckAccesResult(CheckAccesInfos ca)
        {
            if (_serialCommandNum == 0)
                return; // aucune commande reçue : rien à répondre

            // With last command 3 and a codeRetour whose int value is 1, this writes "RESULT;3;1;"
            // followed by the code's label and a CR. The number is always the latest one, even if
            // the result was caused by an earlier command.
            string result = "RESULT" + _separator + _serialCommandNum.ToString()
                + _separator + ((int)ca.codeRetour).ToString()
                + _separator + codeAccesStr.toString(ca.codeRetour) + "\r";
            _serialPort.Write(result);
        }

        private void getdataIn(object sender, SerialDataReceivedEventArgs e)
        {
            string s = _serialPort.ReadExisting();
            foreach (char c in s)
            {
                // A CR LF pair ends the line on CR; the LF then produces an empty line, which is
                // skipped.
                if (c == '\r' || c == '\n')
                {
                    string line = _line.Trim();
                    _line = "";
                    if (line.Length > 0)
                        treatLine(line);
                }
                else
                    _line += c;
            }
        }

        private void treatLine(string line)
        {
            // The command name is trimmed and compared in upper case, so "badge;12" is accepted
            // like "BADGE;12".
            string[] parts = line.Split(_separator);
            SerialCommandEventArgs args = new SerialCommandEventArgs();
            switch (parts[0].Trim().ToUpper())
            {
                case "BADGE":
                    // A missing or blank badge drops the command without using a number.
                    if (parts.Length < 2 || parts[1].Trim() == "")
                        return;
                    args.command = Command.badge;
                    args.badge = parts[1].Trim();
                    break;
                case "INDIVIDU":
                    // The individual id must parse as a long, otherwise the line is dropped.
                    if (parts.Length < 2 || !long.TryParse(parts[1].Trim(), out args.individu))
                        return;
                    args.command = Command.individu;
                    break;
                case "FORCERREFUS":
                    args.command = Command.forcerrefus;
                    break;
                case "LAISSERPASSER":
                    args.command = Command.laisserpasser;
                    break;
                case "OPENRELAY":
                    args.command = Command.openrelay;
                    // Without an argument relayNum stays 0; an argument that is empty, non-numeric
                    // or above 255 drops the command.
                    if (parts.Length > 1 && !byte.TryParse(parts[1].Trim(), out args.relayNum))
                        return;
                    break;
                default:
                    // Unknown commands are only logged, and no event is raised.
                    QUAMERA.QUAMERAConsoleCE.addLine("Périphérique de commande : commande inconnue " + line);
                    return;
            }
            // Numbered only after validation, so sendCheckAccesResult reports the number of the
            // last accepted command.
            args.serialCommandNum = ++_serialCommandNum;
            if (OnCommand != null)
                OnCommand(this, args);
        }
    }
}
