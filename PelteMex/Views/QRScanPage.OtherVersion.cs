using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using ZXing;
using ZXing.Common;

namespace PelteMex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class QRScanPage : ContentPage
	{
		public QRScanPage()
		{
			InitializeComponent();
		}

		void BtnScan_Clicked(object sender, EventArgs e)
		{
			Navigation.PopModalAsync();
		}
		async void OpenScanner(object sender, EventArgs e)	{
			
			Scanner();
		}

		public void Scanner(){

			#pragma warning disable CS0612
			// The scanner only looks for QR codes.
			var scanPage = new ZXingScannerPage(new ZXing.Mobile.MobileBarcodeScanningOptions { PossibleFormats = new List<ZXing.BarcodeFormat>() { ZXing.BarcodeFormat.QR_CODE } });
			#pragma warning restore CS0612
			// The result comes from the scanner's thread, so the work is moved to the main thread
			// before touching navigation.
			scanPage.OnScanResult += (result) =>
			{
				// Scanning and analysis are paused on the scanner's thread, before the move, so no
				// later frame queues a second result and the modal stack is popped once.
				scanPage.IsScanning = false;
				scanPage.PauseAnalysis();
				Device.BeginInvokeOnMainThread(() =>
				{
					Navigation.PopModalAsync();
					// The page is created with the scanned text as its name and shown.
					NewSitePage site = new NewSitePage(result.Text);
					Navigation.PushAsync(site);

				});
			};
			Navigation.PushModalAsync(scanPage);
		}

	}
}
