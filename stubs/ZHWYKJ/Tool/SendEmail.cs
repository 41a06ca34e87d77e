// Stand-in for the maker's ZHWYKJ.Tool.SendEmail, which can't be had here: sends a mail by SMTP
// (System.Net.Mail) through the host and port of the system.net/mailSettings/smtp section of the
// host's config file (the site's Web.config, a program's App.config), read from the file itself.
using System;
using System.Configuration;
using System.Net;
using System.Net.Configuration;
using System.Net.Mail;

namespace ZHWYKJ.Tool
{
    public class SendEmail
    {
        /// <summary>
        /// True when the mail was sent.
        /// </summary>
        public static bool SendEmailTo(string toAddress, string fromAddress, string fromPassword, string subject, string body,
            string[] ccAddresses, string[] attachmentFiles)
        {
            try
            {
                ExeConfigurationFileMap map = new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile };
                SmtpSection smtp = (SmtpSection)ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None).GetSection("system.net/mailSettings/smtp");
                using (MailMessage message = new MailMessage(fromAddress, toAddress, subject, body))
                using (SmtpClient client = new SmtpClient(smtp.Network.Host, smtp.Network.Port))
                {
                    foreach (string cc in ccAddresses ?? new string[0])
                    {
                        message.CC.Add(cc);
                    }
                    foreach (string file in attachmentFiles ?? new string[0])
                    {
                        message.Attachments.Add(new Attachment(file));
                    }
                    client.EnableSsl = smtp.Network.EnableSsl;
                    client.Credentials = new NetworkCredential(fromAddress, fromPassword);
                    client.Send(message);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogFile.AddErrorLog(ex);
                return false;
            }
        }
    }
}
