// The example start on the stand-in phone: `dotnet run --project stubs/Phone [file.vconf]` starts the
// app as a launch with that .vconf file would, answers its alerts with their cancel button, and runs
// until the process is stopped.
using System;
using System.IO;
using System.Threading;

namespace Phone
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Alerts.Shown += alert =>
            {
                Console.WriteLine($"ALERTE : {alert.Title} : {alert.Message} [{alert.Accept}] [{alert.Cancel}]");
                Alerts.Answer(alert, alert.Cancel == null);
            };
            PhoneHost.Start(args.Length > 0 ? File.ReadAllText(args[0]) : null);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
