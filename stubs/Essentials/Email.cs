// Stands in for Xamarin.Essentials.Email: this machine has no mail app, so the composed message is written as a text
// file to the folder "outbox" in the app data folder, and its path is printed.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class EmailMessage
    {
        public string Subject { get; set; }

        public string Body { get; set; }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            var outbox = Directory.CreateDirectory(Path.Combine(FileSystem.AppDataDirectory, "outbox")).FullName;
            var path = Path.Combine(outbox, $"{DateTime.Now:yyyyMMdd-HHmmss-fff}.txt");
            File.WriteAllText(path, $"Subject: {message.Subject}\n\n{message.Body}");
            Console.WriteLine($"Email: {path}");
            return Task.CompletedTask;
        }
    }
}
