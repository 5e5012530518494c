// Stand-in for the Xamarin.Essentials mail composer: each message is written into
// DEVICE_HOME/outbox/<time>/ as message.html (subject first) with copies of its attachments,
// and the folder is printed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum EmailBodyFormat
    {
        PlainText,
        Html
    }

    public class EmailAttachment
    {
        public EmailAttachment(string fullPath) => FullPath = fullPath;

        public string FullPath { get; }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public EmailBodyFormat BodyFormat { get; set; }
        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }

    public static class Email
    {
        /// <summary>
        /// Writes files and completes at once, instead of opening the device's mail composer as
        /// Xamarin.Essentials does.
        /// </summary>
        public static Task ComposeAsync(EmailMessage message)
        {
            var folder = Directory.CreateDirectory(Path.Combine(FileSystem.AppDataDirectory, "outbox", DateTime.Now.ToString("yyyyMMdd-HHmmss-fff"))).FullName;
            File.WriteAllText(Path.Combine(folder, message.BodyFormat == EmailBodyFormat.Html ? "message.html" : "message.txt"),
                "Subject: " + message.Subject + "\n\n" + message.Body);
            foreach (var attachment in message.Attachments)
                File.Copy(attachment.FullPath, Path.Combine(folder, Path.GetFileName(attachment.FullPath)));
            Console.WriteLine("MAIL " + folder);
            return Task.CompletedTask;
        }
    }

    public static class ExperimentalFeatures
    {
        /// <summary>
        /// Records nothing, unlike Xamarin.Essentials, which keeps the names for its feature
        /// checks.
        /// </summary>
        public static void Enable(params string[] featureNames)
        {
        }
    }
}
