// Stand-in for Xamarin.Essentials (Share, Email, MainThread): share and email requests are recorded in Host.Requests.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AndroidStandIn;

namespace Xamarin.Essentials
{
    public class ShareFile
    {
        public ShareFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request)
        {
            if (request?.File == null) throw new ArgumentNullException(nameof(request));
            Record(request);
            return Task.CompletedTask;
        }

        internal static void Record(object request)
        {
            lock (Host.Requests) Host.Requests.Add(request);
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; }
    }

    public static class Email
    {
        /// <summary>
        /// Nothing is shown here; the message is only recorded, while Xamarin.Essentials opens the
        /// device's mail composer.
        /// </summary>
        public static Task ComposeAsync(EmailMessage message)
        {
            Share.Record(message);
            return Task.CompletedTask;
        }
    }

    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (Host.IsMainThread) action();
            else Host.Post(action);
        }
    }
}
