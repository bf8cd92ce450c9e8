/*
 * Scans a barcode from a button tap by pushing a ZXing scanner page onto this page's navigation
 * stack; when a result arrives, scanning stops, the scanner page is popped, and the text is shown
 * in an alert and copied into txtBarcode.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace PelteMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QRScanPage : ContentPage
    {
        public QRScanPage()
        {
            InitializeComponent();
        }
    
        private void BtnScan_Clicked(object sender, EventArgs e)
        {
            try
            {
                OpenScanner(sender, e);
            }
            catch (Exception ex)
            {
                // The alert is the whole answer: rethrown from an event handler, the exception
                // would end the app.
                DisplayAlert("Erreur lors de la tentative de scan :", ex.Message, "OK");
            }
           
           
        }

        void OpenScanner(Object sender, EventArgs e)
        {
            Scanner();
        }

        public async void Scanner()
        {


            // Create our scanner page
            ZXingScannerPage scannerPage = new ZXingScannerPage();

            // The handler is attached before the page is pushed, so a scan result never arrives
            // without a listener.
            scannerPage.OnScanResult += (result) =>
            {
                // Stop our scanner from looking for additional information
                scannerPage.IsScanning = false;

                // The result callback comes from the scanner's thread, while navigation, alerts
                // and control updates need the UI thread.
                Device.BeginInvokeOnMainThread
                (
                  () =>
                     {

                         // PopAsync is not awaited, so the alert and text update run while the
                         // scanner page is still closing.
                         Navigation.PopAsync();
                         DisplayAlert("Code scanné :",       result.Text,    "OK");
                         txtBarcode.Text = result.Text;

                     }
                );
            };

            // Navigation.PushAsync needs this page to be hosted inside a NavigationPage.
            await Navigation.PushAsync(scannerPage);

        }

    }
}
