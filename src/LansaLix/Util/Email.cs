/*
 * Sends one message synchronously, then disposes the client and message. To.Add accepts a
 * comma-separated list, and since no From is set, the sender also comes from configuration.
 */
using System.Net.Mail;

namespace LansaLix.Util
{
    // Sends through the SMTP server of <system.net><mailSettings> in Web.config.
    public static class Email
    {
        public static void SendEmail(string to, string subject, string body)
        {
            using (var client = new SmtpClient())
            using (var message = new MailMessage())
            {
                message.To.Add(to);
                message.Subject = subject;
                message.Body = body;
                client.Send(message);
            }
        }
    }
}
