// Stands in for the few Xamarin.Essentials members src calls (the served package is a reference
// build that throws off the phone). What the app asks of the phone goes to PhoneScreen.Show, which
// the device points at its text screen; the clipboard keeps its text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class PhoneScreen
    {
        public static Action<string> Show = Console.WriteLine;
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException()
        {
        }

        public FeatureNotSupportedException(string Message) : base(Message)
        {
        }
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// A fixed value, unlike Xamarin.Essentials, which reports the operating system version of
        /// the device it runs on.
        /// </summary>
        public static string VersionString => "13";
    }

    public static class Clipboard
    {
        public static string Text { get; private set; }

        public static Task SetTextAsync(string Text)
        {
            Clipboard.Text = Text;
            PhoneScreen.Show("[clipboard] " + Text);
            return Task.CompletedTask;
        }
    }

    public class ShareTextRequest
    {
        public string Title { get; set; }
        public string Subject { get; set; }
        public string Text { get; set; }
        public string Uri { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest Request)
        {
            // Prints one line through PhoneScreen.Show and completes at once, where
            // Xamarin.Essentials opens the platform's share sheet; the email and SMS composers
            // below do the same in place of the platform's composer.
            PhoneScreen.Show("[share] " + string.Join(" ", new[] { Request.Title, Request.Subject, Request.Text, Request.Uri }.Where(x => !string.IsNullOrEmpty(x))));
            return Task.CompletedTask;
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; } = new List<string>();
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage Message)
        {
            PhoneScreen.Show("[email] to " + string.Join(",", Message.To ?? new List<string>()) + " subject " + Message.Subject + ": " + Message.Body);
            return Task.CompletedTask;
        }
    }

    public class SmsMessage
    {
        public SmsMessage(string Body, IEnumerable<string> Recipients)
        {
            this.Body = Body;
            this.Recipients = Recipients?.ToList() ?? new List<string>();
        }

        public string Body { get; set; }
        public List<string> Recipients { get; set; }
    }

    public static class Sms
    {
        public static Task ComposeAsync(SmsMessage Message)
        {
            PhoneScreen.Show("[sms] to " + string.Join(",", Message.Recipients) + ": " + Message.Body);
            return Task.CompletedTask;
        }
    }
}
