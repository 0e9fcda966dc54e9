/*
 * Sends e-mail through SMTP with settings stored in the PARAM_MAIL table.
 * SendMailMIVENIX.LoadConfig fills a template Mail from the first row and must run before send.
 * send copies the template with the recipient, subject and body, then sends on the calling thread
 * or on a new one. SendMailTest asks the user for the fields and sends one message.
 */
using System;
using System.Net.Mail;
using System.Net;
using System.Data;
using QUAMERA;
using System.Threading;

namespace MIVENIX
{
    public class Mail
    {
        public string host;
        public int port;
        public string user;
        public string pass;
        public string to;
        public string from;
        public string subject;
        public string body;
        public bool authentification;
        public SSlType ssl;

        public enum SSlType
        {
            noSSL = 0,
            SSL = 1,
            TLS = 2
        }

        /// <summary>
        /// Copies this template's connection settings into a new Mail; an empty subject or body
        /// falls back to the template's value.
        /// </summary>
        public Mail newmail(string vto, string vObjet, string vbody)
        {
            Mail m = new Mail();
            m.to = vto;
            if (vObjet != string.Empty)
            {
                m.subject = vObjet;
            }
            else
            {
                m.subject = this.subject;
            }

            if (vbody != string.Empty)
            {
                m.body = vbody;
            }
            else
            {
                m.body = this.body;
            }


            m.port = this.port;
            m.host = this.host;
            m.from = this.from;
            m.user = this.user;
            m.pass = this.pass;
            m.authentification = this.authentification;
            m.ssl = this.ssl;

            return m;

        }

    }

    public class SendMailMIVENIX
    {
        Mail mailConfig = new Mail();

        public void LoadConfig( DataConnectionMIVENIX dataconnection)
        {
            DataTable dt = dataconnection.Select("select * from PARAM_MAIL");

            // Throws when the table is empty; only the first row is used, and AUTHENTICATIONTYPE 1
            // turns authentication on.
            if (dt.Rows.Count == 0)
            {
                throw new Exception("pas de configuration mail");
            }
            
            DataRow r = dt.Rows[0];
            mailConfig.from = QUAMERADataRow.getString(r, "from");
            mailConfig.host = QUAMERADataRow.getString(r, "host");
            mailConfig.port = QUAMERADataRow.getInt(r, "port");
            mailConfig.user = QUAMERADataRow.getString(r, "user");
            mailConfig.pass = QUAMERADataRow.getString(r, "pass");
            // SSLTYPE is cast directly: 0 is none, 1 is SSL, 2 is TLS.
            mailConfig.ssl = (Mail.SSlType)QUAMERADataRow.getInt(r, "SSLTYPE");
            mailConfig.authentification = QUAMERADataRow.getInt(r, "AUTHENTICATIONTYPE") == 1;
        }


        /// <summary>
        /// Envoi d'un mail
        /// </summary>
        public void send(string vto, string vObjet, string vbody, bool asynch)
        {
            Mail newmail = mailConfig.newmail(vto, vObjet, vbody);
            if (asynch)
            {
                sendAsynck(newmail);
            }
            else
            {
                Send(newmail);
            }

        }


        /// <summary>
        /// Envoi d'un mail
        /// </summary>
        public static void Send(Mail mail)
        {
            // MailMessage and SmtpClient are built outside the try, so an invalid address throws
            // to the caller, while errors from the actual send are only logged.
            MailMessage myMail = new MailMessage(mail.from, mail.to, mail.subject, mail.body);
            SmtpClient smtpServer = new SmtpClient(mail.host, mail.port);


            // Explicit credentials need both the flag and a non-empty user; otherwise the
            // process's default network credentials are used.
            if (mail.authentification && mail.user != string.Empty)
            {
                smtpServer.Credentials = new NetworkCredential(mail.user, mail.pass);
            }
            else
            {
                // authentification : appel au credential sans paramètre
                // Note : ne pas remplacer par un null comme configuration, car un mail interne serait dans ce cas bloqué. (code 554 - tout d'abord legit / smtp with LoginAuth)

                smtpServer.Credentials = CredentialCache.DefaultNetworkCredentials;
            }


            // SSL and TLS both just set EnableSsl; noSSL leaves the default.
            if (mail.ssl == Mail.SSlType.SSL || mail.ssl == Mail.SSlType.TLS)
            {
                smtpServer.EnableSsl = true;
            }

            try
            {
                smtpServer.Send(myMail);
                QUAMERAConsole.WriteLine("Mail envoyé à " + mail.to);
            }
            catch (Exception e)
            {
                // Send errors go to Console, not QUAMERAConsole, and are not rethrown, so the
                // caller is not told of them.
                Console.WriteLine("Erreur send mail à {0} : {1}", mail.to, e.ToString());
            }




        }

        /// <summary>
        /// Envoi d'un mail asynchrone
        /// </summary>
        public static void sendAsynck(Mail mail)
        {
            // Each asynchronous mail gets its own foreground thread, which keeps the process alive
            // until that send ends.
            Thread MailThread = new Thread(sendMail);
            MailThread.Start(mail);
        }

        private static void sendMail(object newmail)
        {
            Send((Mail)newmail);
        }
    }

    public class SendMailTest
    {
        /// <summary>
        /// The default recipient, subject and body are passed by reference to GetValueForm prompts
        /// before LoadConfig and send run.
        /// </summary>
        public static void SendMailMIVENIX(DataConnectionMIVENIX db, bool asynch)
        {
            string to = "destinataire@mail.example";
            string objet = "Essai envoi mail : " + DateTime.Now.ToString();
            string message = "message de essai envoi mail";

            GetValueForm.getString(ref to, "Anvoyer à");
            GetValueForm.getString(ref objet, "Objet");
            GetValueForm.getString(ref message, "Message");

            SendMailMIVENIX m = new SendMailMIVENIX();
            m.LoadConfig(db);
            m.send(to, objet, message, asynch);
        }

    }
}
