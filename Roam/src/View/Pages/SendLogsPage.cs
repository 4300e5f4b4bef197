/*
 * Builds a modal page that joins the last 48 hours of log entries into one text, shows it
 * read-only and offers it as the body of an e-mail draft. The shown text and the mail body are the
 * same string.
 */
using System.Linq;
using Roam.Data;
using Roam.Services;
using Roam.Utils;
using Roam.View.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Roam.View.Pages
{
    /// <summary>
    /// Modal page showing the log entries of the last 48 hours, which its button puts into an
    /// e-mail for the user to send.
    /// </summary>
    public class SendLogsPage : BaseContentPage
    {
        public SendLogsPage(INavigationService navigationService, IRepository repository)
        {
            Title = AppResources.SendLogs;
            BackgroundColor = Color.White;

            // Each entry becomes one line of its fields joined by spaces. TrimEnd drops the
            // trailing spaces left when the exception and stack trace are empty, so "time Info
            // started  " becomes "time Info started".
            var logs = string.Join("\n", repository.GetOperationLogsLast48Hours()
                .Select(l => $"{l.TimestampInfo} {l.Level} {l.Info} {l.Exception} {l.StackTrace}".TrimEnd()));

            var sendButton = new Button
            {
                Text = AppResources.SendLogs,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Command = new DebouncedCommand(async tcs =>
                {
                    await Email.ComposeAsync(new EmailMessage
                    {
                        Subject = $"{AppResources.SystemLogs} - {repository.GetServerUrl()}",
                        Body = logs
                    });
                    // The page closes once the compose call returns; nothing here checks whether
                    // the mail was sent.
                    await navigationService.PopModalAsync();
                    tcs.SetResult(true);
                })
            };

            var closeCommand = new DebouncedCommand(async tcs => { await navigationService.PopModalAsync(); tcs.SetResult(true); });
            Content = new StackLayout
            {
                Children =
                {
                    new NavBar(Title, "\uE912", closeCommand, Color.White, 20),
                    new Editor { Text = logs, IsReadOnly = true, FontSize = 12, VerticalOptions = LayoutOptions.FillAndExpand },
                    sendButton
                }
            };
        }
    }
}
