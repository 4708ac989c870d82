/*
 * Sends one email over SMTP from a COM-visible class. Init stores the server, port, credentials
 * and SSL flag in fields, and Send reads them to build a client, assemble a message and deliver
 * it. If Init is never called, Send uses the field defaults: an empty host and port 587.
 */
using System.Net.Mail;
using System.Net;
using System.Runtime.InteropServices;

namespace PBSend
{
    /// <summary>
    /// AutoDual exposes the public members to COM callers through a dual interface.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class EmailSender
    {
        private bool enableSSL = false;
        private string host = "";
        private int port = 587;
        private string username = "";
        private string passwd = "";
        public EmailSender() { }
        public void Init(string host, int port, string username, string passwd, bool enableSSL)
        {
            this.host = host;
            this.port = port;
            this.username = username;
            this.passwd = passwd;
            this.enableSSL = enableSSL;
        }

        /// <summary>
        /// Blank cc and replyTo are skipped, but to is always added. Each of them is passed to
        /// Add(string), which accepts a comma-separated list of addresses.
        /// </summary>
        public void Send(string from, string to, string cc, string replyTo, string subject, string body, bool isBodyHtml, bool hasAttachment, string attachmentPath)
        {
            using (SmtpClient client = new SmtpClient(this.host))
            {
                client.Port = this.port;
                client.Credentials = new NetworkCredential(this.username, this.passwd);
                client.EnableSsl = enableSSL;
                // Create the message.
                using (MailMessage message = new MailMessage
                {
                    From = new MailAddress(from),
                    Subject = subject,
                    Body = body,
                    IsBodyHtml = isBodyHtml
                })
                // Mono's MailMessage.Dispose leaves the attachments' files open; this closes them.
                using (message.Attachments)
                {
                    message.To.Add(to);
                    if (!string.IsNullOrWhiteSpace(replyTo))
                    {
                        message.ReplyToList.Add(replyTo);
                    }
                    if (!string.IsNullOrWhiteSpace(cc))
                    {
                        message.CC.Add(cc);
                    }
                    if (hasAttachment)
                    {
                        // Every attachment is labelled application/octet-stream whatever its file
                        // type, and attachmentPath is only read when hasAttachment is true.
                        Attachment attachment = new Attachment(attachmentPath, "application/octet-stream");
                        message.Attachments.Add(attachment);
                    }
                    // This runs inside the using blocks, so the attachments, message and client
                    // are disposed after delivery or if it throws.
                    client.Send(message);
                }
            }
        }
    }
}
