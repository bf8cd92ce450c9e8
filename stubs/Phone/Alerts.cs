// Stand-in for the phone's alert dialogs: Page.DisplayAlert arrives through MessagingCenter, waits
// here until a caller reads and answers it.
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public static class Alerts
    {
        const string AlertSignalName = "Xamarin.SendAlert";
        static readonly object subscriber = new object();
        static readonly List<AlertArguments> pending = new List<AlertArguments>();

        /// <summary>Raised for each alert the app shows, on the thread that shows it.</summary>
        public static event Action<AlertArguments> Shown;

        /// <summary>The alerts shown and not answered yet, oldest first.</summary>
        public static AlertArguments[] Pending
        {
            get { lock (pending) return pending.ToArray(); }
        }

        /// <summary>Taps a button of the alert: accept (true) or cancel (false).</summary>
        public static void Answer(AlertArguments alert, bool accept)
        {
            lock (pending)
                pending.Remove(alert);
            alert.SetResult(accept);
        }

        internal static void Listen()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(subscriber, AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, AlertSignalName, (page, alert) =>
            {
                lock (pending)
                    pending.Add(alert);
                Shown?.Invoke(alert);
            });
        }

        internal static void Clear()
        {
            lock (pending)
                pending.Clear();
        }
    }
}
