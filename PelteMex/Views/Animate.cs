using System;
using System.Threading;
using Xamarin.Forms;

namespace PelteMex.Views
{
    public class Animate
    {
        bool rotationActivated;
        bool isInitialized;
        readonly Thread animationThread;

        public Animate(Image image, uint length = 25)
        {
            if (isInitialized) return;
            var app = Application.Current;
            animationThread = new Thread(async () =>
            {
                isInitialized = true;
                while (Application.Current == app)
                {
                    // Twenty steps of 18 degrees make one full turn; when rotation is off the
                    // image snaps back to 0. The image is changed on the main thread only.
                    for (int i = 1; i <= 20; i++)
                    {
                        if (rotationActivated == false)
                        {
                            if (image.Rotation != 0)
                                Device.BeginInvokeOnMainThread(() => image.Rotation = 0);
                            break;
                        }
                        if (image.Rotation >= 360)
                            Device.BeginInvokeOnMainThread(() => image.Rotation = 0);

                        await Device.InvokeOnMainThreadAsync(() => image.RotateTo(i * 18, length, Easing.Linear));
                    }
                    // The outer loop ends once another App has replaced the one the image's page
                    // belongs to, which lets the image go.
                    Thread.Sleep(10);
                }
            });
            animationThread.Start();
        }

        public void StartRotationAsync() => new Thread(() => { StartRotation(); }).Start();
        public void StartRotation() => rotationActivated = true;
        public void StopRotation() => rotationActivated = false;
    }

    public class StoppableTimer
    {
        private readonly TimeSpan timespan;
        private readonly Action callback;
        private CancellationTokenSource cancellation;

        public StoppableTimer(TimeSpan timespan, Action callback)
        {
            this.timespan = timespan;
            this.callback = callback;
            this.cancellation = new CancellationTokenSource();
        }

        public void Start()
        {
            // The tick captures the source current at Start, so a later Stop cancels exactly this
            // pending run.
            var cts = this.cancellation; // safe copy
            Device.StartTimer(this.timespan, () =>
            {
                if (cts.IsCancellationRequested) return false;
                this.callback.Invoke();
                // Returning false ends the platform timer after one tick, so the callback runs at
                // most once per Start.
                return false; // or true for periodic behavior
            });
        }

        public void Stop()
        {
            // Swapping in a fresh source before cancelling lets Start be called again afterwards,
            // while any pending tick keeps the old, now-cancelled source and skips the callback.
            var cts = Interlocked.Exchange(ref this.cancellation, new CancellationTokenSource());
            cts.Cancel();
        }

        public void Dispose()
        { }
    }
}
