/*
 * Sends one HTML mail through an SMTP host picked by matching the sender address against a fixed
 * domain table. It logs in with the sender's own credentials over SSL, and
 * ValidateServerCertificate is registered process-wide to decide certificate acceptance before the
 * send.
 */
using System;
using System.Text;
using System.Net.Mail;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace MailFunction
{
    public class Mail
    {
        public void SendMailNoAttachments(string recipient, string sender, string sender_pwd, string DisplayedName, string title, string message, string ContentTextSize)
        {
            MailMessage oMailMsg = new MailMessage();
            oMailMsg.From = new MailAddress(sender, DisplayedName);
            oMailMsg.To.Add(recipient);
            oMailMsg.Priority = MailPriority.Normal;
            oMailMsg.Subject = title;
            // ContentTextSize is used as a tag name placed before and after the text; "h3" with
            // "Hi" gives "<h3>Hi<h3>".
            oMailMsg.Body = "<" + ContentTextSize + ">" + message + "<" + ContentTextSize + ">";
            oMailMsg.IsBodyHtml = true;
            oMailMsg.BodyEncoding = Encoding.UTF8;

            // The two arrays are parallel: entry i of ArrportNo holds "host_port" for senders
            // containing entry i of ArrServer.
            string[] ArrServer = { "@gmail.com", "@yahoo.com.tw", "@lannotra.com" };
            string[] ArrportNo = { "smtp.gmail.com_587", "smtp.mail.yahoo.com_587", "mail.lannotra.com_587" };

            SmtpClient oSMTP = new SmtpClient();
            for (int i = 0; i < ArrServer.Length; i++)
            {
                // IndexOf is a substring match, so the first matching entry wins; with no match,
                // the default SmtpClient created above is used.
                if (sender.IndexOf(ArrServer[i]) >= 0)
                {
                    // "smtp.gmail.com_587" splits into host "smtp.gmail.com" and port 587.
                    String[] HostPort = ArrportNo[i].Split('_');
                    String Host = HostPort[0];
                    int Port = Convert.ToInt32(HostPort[1].ToString());
                    oSMTP = new SmtpClient(Host, Port);
                    break;
                }
            }

            oSMTP.Credentials = new NetworkCredential(sender, sender_pwd);
            // This replaces the callback for the whole process, not just this client.
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
            oSMTP.EnableSsl = true;
            oSMTP.Send(oMailMsg);
            oSMTP = null;
            oMailMsg.Dispose();
        }
        public static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // A certificate passes only when TLS reported no policy error at all.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

    }
}
