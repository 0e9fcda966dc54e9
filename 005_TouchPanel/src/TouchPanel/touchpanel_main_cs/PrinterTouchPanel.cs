/*
 * Lazily created single printer used for the passage ticket, holding either a serial printer or a
 * Windows printer name. The ticket lines are built from a CheckAccesInfos. If a serial printer is
 * set it is used, and the newline-terminated lines are sent to it. Otherwise the lines are stored
 * in a field and drawn by the PrintPage handler of a PrintDocument. Paper-status notifications
 * from the serial printer are forwarded through paperStatutChange.
 */
using System.Drawing;
using System.Drawing.Printing;
using QUAMERA;
using MIVENIX;

namespace TouchPanel
{
    /// <summary>
    /// Imprimante du ticket de passage : imprimante série Custom TG sur un port COM (printerCom),
    /// ou imprimante Windows désignée par son nom (printerName).
    /// </summary>
    public class PrinterTouchPanel
    {
        private static PrinterTouchPanel _instance;
        public static PrinterTouchPanel instance
        {
            get
            {
                // Created on first access and reused afterwards.
                if (_instance == null)
                {
                    _instance = new PrinterTouchPanel();
                }
                return _instance;
            }
        }

        private PrinterCustomTGCodeBarreSerial _printerSerial;
        private string _printerName = "";
        private string[] _linesToPrint;

        public event paperStatutEventHandler paperStatutChange;

        /// <summary>
        /// True once either printerAdd overload has set a printer.
        /// </summary>
        public bool hasPrinter
        {
            get { return _printerSerial != null || _printerName != ""; }
        }

        public void printerAdd(int comNumber)
        {
            // Each call replaces any earlier serial printer and subscribes to the new one's
            // paper-status event.
            _printerSerial = new PrinterCustomTGCodeBarreSerial(comNumber, TouchPanelCongig.config.ticketTitre);
            _printerSerial.paperStatutChange += new paperStatutEventHandler(doPaperStatutChange);
        }

        public void printerAdd(string printerName)
        {
            _printerName = printerName;
        }

        public void printTicket(CheckAccesInfos ca)
        {
            string[] lines = getTicketLines(ca);
            // The serial printer takes precedence, even when a printer name was also given.
            if (_printerSerial != null)
            {
                for (int i = 0; i < lines.Length; i++)
                {
                    // The serial printer receives the raw text, so each line gets its own line
                    // feed; Windows printing places lines by coordinate instead.
                    lines[i] += "\n";
                }
                _printerSerial.printTicket(lines);
            }
            else
            {
                // Kept in a field because printPage receives only the print event arguments.
                _linesToPrint = lines;
                PrintDocument document = new PrintDocument();
                document.PrinterSettings.PrinterName = _printerName;
                document.PrintPage += new PrintPageEventHandler(printPage);
                // Print raises PrintPage; HasMorePages is never set, so only one page is printed
                // and lines beyond the bottom margin are lost.
                document.Print();
            }
        }

        /// <summary>
        /// statut papier ; inconnu (notDefined) pour une imprimante Windows
        /// </summary>
        public QUAMERAPaperStatut checkPaperStatutSync()
        {
            if (_printerSerial != null)
            {
                // Only a serial printer can report a paper status.
                return _printerSerial.checkPaperStatutSync();
            }
            return new QUAMERAPaperStatut();
        }

        /// <summary>
        /// demande le statut papier ; la réponse arrive par paperStatutChange (imprimante série seulement)
        /// </summary>
        public void checkPaperStatutAsync()
        {
            if (_printerSerial != null)
            {
                _printerSerial.checkPaperStatutAsync();
            }
        }

        public void stop()
        {
            if (_printerSerial != null)
            {
                _printerSerial.stop();
            }
        }

        /// <summary>
        /// Title, rule, badge type or name, optional service label, date, optional amount and
        /// balance, then a closing rule; for example, a montantPassage of 2.5 adds "Montant :
        /// 2.50", while 0 adds no amount line.
        /// </summary>
        private string[] getTicketLines(CheckAccesInfos ca)
        {
            System.Collections.ArrayList lines = new System.Collections.ArrayList();
            lines.Add(TouchPanelCongig.config.ticketTitre);
            lines.Add("-----------------------");
            lines.Add(ca.GetBadgeTypeDisplay_Or_Nomprenom(false));
            if (!string.IsNullOrEmpty(ca.prestationDes))
            {
                lines.Add(ca.prestationDes);
            }
            // Uses the time from ServeurDateTime, formatted as day/month/year, hour, a literal H
            // and minutes.
            lines.Add("Le " + ServeurDateTime.getDateTime().ToString("dd/MM/yyyy HH'H'mm"));
            if (ca.montantPassage > 0)
            {
                lines.Add("Montant : " + ca.montantPassage.ToString("0.00"));
            }
            if (ca.displaySolde)
            {
                lines.Add("Solde : " + ca.soldeService.ToString("0.00"));
            }
            lines.Add("-----------------------");
            return (string[])lines.ToArray(typeof(string));
        }

        private void printPage(object sender, PrintPageEventArgs e)
        {
            using (Font font = new Font("Courier New", 10))
            {
                float y = e.MarginBounds.Top;
                foreach (string line in _linesToPrint)
                {
                    e.Graphics.DrawString(line, font, Brushes.Black, e.MarginBounds.Left, y);
                    // Each line moves down by the font's height on this printer's Graphics.
                    y += font.GetHeight(e.Graphics);
                }
            }
        }

        private void doPaperStatutChange(object sender, QUAMERAPaperStatutEventArgs e)
        {
            // The forwarded event keeps the original arguments but names this object as sender.
            if (paperStatutChange != null)
            {
                paperStatutChange(this, e);
            }
        }
    }
}
