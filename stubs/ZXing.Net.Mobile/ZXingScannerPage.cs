// Stand-in for the camera scanner library's scanner page: once shown, a background thread reads
// camera frames and raises OnScanResult on that thread for each frame where a code is read.
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage
    {
        readonly MobileBarcodeScanningOptions options;
        volatile bool isScanning, paused;

        public ZXingScannerPage(MobileBarcodeScanningOptions options = null)
        {
            this.options = options ?? new MobileBarcodeScanningOptions();
        }

        public event Action<Result> OnScanResult;

        public bool IsScanning
        {
            get { return isScanning; }
            set { isScanning = value; }
        }

        public void PauseAnalysis()
        {
            paused = true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsScanning = true;
            Task.Run(() =>
            {
                while (IsScanning)
                {
                    if (!paused)
                    {
                        Result result = null;
                        try
                        {
                            // Frames come from one image file reread every 200 ms, not from a live
                            // camera as in ZXing.Net.Mobile, so a shown code is raised again on
                            // each pass until paused.
                            result = Camera.Read(options.PossibleFormats);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("Caméra : image illisible : " + e.Message);
                        }
                        if (result != null)
                            OnScanResult?.Invoke(result);
                    }
                    Thread.Sleep(200);
                }
            });
        }

        protected override void OnDisappearing()
        {
            IsScanning = false;
            base.OnDisappearing();
        }
    }
}
