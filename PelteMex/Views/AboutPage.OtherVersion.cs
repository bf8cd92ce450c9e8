/*
 * Shows the About page, and each time it appears on Android sets the store-rating label's text to
 * point to the Play Store.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PelteMex.Views
{
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();


            if (Xamarin.Essentials.DeviceInfo.Platform == DevicePlatform.Android)
            {
                lbl_store_rate.Text = "View on Play Store";
            }

        }
    }
}
