/*
 * Sends a message synchronously through an SMTP server with SmtpClient, attaching each listed file
 * that exists. The given address serves as both sender and recipient, and the process's default
 * network credentials are offered to the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;

namespace Devart.AppCore.Wpf {
    /// <summary>
    /// Provides the mail sender based on <see cref="SmtpClient"/>.
    /// </summary>
    internal static class DirectMailSender {

        /// <summary>
        /// Both checks throw ArgumentNullException for empty strings as well as null; smtpPort goes
        /// to SmtpClient unchecked.
        /// </summary>
        internal static void Send(string smtpServer, int smtpPort, string mailToAddress, string mailToName, string subject, string message, IList<string> attachments) {
            if (string.IsNullOrEmpty(smtpServer)) {
                throw new ArgumentNullException("smtpServer");
            }
            if (string.IsNullOrEmpty(mailToAddress)) {
                throw new ArgumentNullException("mailToAddress");
            }
            // The recipient address is used as both sender and recipient. The mailToName
            // parameter is not read.
            using (MailMessage m = new MailMessage(mailToAddress, mailToAddress, subject, message)) {
                if (attachments != null && attachments.Count > 0) {
                    for (int i = 0; i < attachments.Count; i++) {
                        string path = attachments[i];
                        try {
                            if (File.Exists(path)) {
                                // Every file is tagged application/zip whatever its extension, and
                                // its creation, write and access times are copied into the content
                                // disposition. A missing path is skipped, and an exception while
                                // reading one file drops only that attachment.
                                Attachment a = new Attachment(path, "application/zip");
                                ContentDisposition disposition = a.ContentDisposition;
                                disposition.CreationDate = File.GetCreationTime(path);
                                disposition.ModificationDate = File.GetLastWriteTime(path);
                                disposition.ReadDate = File.GetLastAccessTime(path);
                                m.Attachments.Add(a);
                            }
                        }
                        catch { }
                    }
                }
                // Timeout is in milliseconds, so Send blocks for at most 5000 ms before failing,
                // and any send failure reaches the caller as an exception.
                SmtpClient client = new SmtpClient(smtpServer, smtpPort) {
                    Credentials = CredentialCache.DefaultNetworkCredentials,
                    DeliveryMethod = SmtpDeliveryMethod.Network,
                    Timeout = 5 * 1000,
                };
                client.Send(m);
            }
        }
    }
}
