/*
 * Provides a page for creating a site, whose fields can be filled from a base64 QR payload passed
 * to the constructor or scanned with the camera. The payload is decoded and split on '|' into ten
 * fields, which are then applied on the main thread to the view model flags and the entries. The
 * cancel button and the hardware back press both lead to CanGoBack, which asks for confirmation
 * only when the name or URL holds text. CanGoBack then sets canGoBack and leaves, through
 * EmulateBackPressed on Android or a navigation pop elsewhere.
 */
using System;
using PelteMex.Models;
using PelteMex.ViewModels;
using Xamarin.Forms;

namespace PelteMex.Views
{
    using System.Text;
    using ZXing.Mobile;

    public partial class NewSitePage : ContentPage
    {
        /// <summary>
        /// This page only invokes this static hook on Android, so other code must assign it before
        /// the cancel button or the back prompt runs there.
        /// </summary>
        public static Action EmulateBackPressed;

        public Site Item { get; set; }
        /// <summary>
        /// Starts false and is set just before leaving, so a later OnBackButtonPressed returns
        /// false and lets the default back navigation proceed.
        /// </summary>
        private bool canGoBack;

        public NewSitePage()
        {
            // Hiding the bar's back button means leaving goes through the cancel button or the
            // hardware back press.
            NavigationPage.SetHasBackButton(this, false);

            InitializeComponent();

            BindingContext = new NewSiteViewModel();
        }

        /// <summary>
        /// A call with no arguments binds to the parameterless constructor, because C# overload
        /// resolution prefers a candidate that needs no default values.
        /// </summary>
        public NewSitePage(string incomingqrcode = "")
        {
            NavigationPage.SetHasBackButton(this, false);

            InitializeComponent();

            BindingContext = new NewSiteViewModel();

            if (!string.IsNullOrEmpty(incomingqrcode))
            {
                Console.WriteLine("Incoming Barcode: " + incomingqrcode);
                // This runs after InitializeComponent because DecodeQRCode writes to the named
                // entries.
                DecodeQRCode(incomingqrcode);
            }
        }

        async void QRScanButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                var result = await new MobileBarcodeScanner().Scan();
                if (result != null)
                {
                    Console.WriteLine("Scanned Barcode: " + result.Text);
                    DecodeQRCode(result.Text);
                }
            }
            catch (Exception error)
            {
                //there was a problem scanning
                // The alert is the whole answer: rethrown from an async void handler, the error
                // would reach the synchronization context and end the app.
                await DisplayAlert("Erreur lors de la tentative de scan :", error.Message, "OK");
            }
        }

        private void DecodeQRCode(string code)
        {
            //Decoding
            try
            {
                // Input that is not valid base64 throws FormatException, and the catch below shows
                // the same alert as a wrong marker.
                var codeDecoded = Encoding.UTF8.GetString(Convert.FromBase64String(code));

                //0 Mandatory check value
                //1 Name
                //2 Login
                //3 connexion URL
                //4 connexion Server port
                //5 connexion Audio port
                //6 connexion Command port
                //7 BOOL : Allow name editing
                //8 BOOL : Show site properties
                //9 BOOL : Site properties can be edited by user

                var values = codeDecoded.Split('|');

                // The marker is read here but only compared inside the main-thread block, where the
                // view model flags are set once the code is accepted.
                var qrCheck = values[0];

                var siteName = values[1];
                var siteLogin = values[2];
                var siteUrl = values[3];
                var siteServerPort = values[4];
                var siteAudioPort = values[5];
                // A payload with fewer than ten fields throws IndexOutOfRangeException at the
                // first missing index, and the catch handles it.
                var siteCommandPort = values[6];

                // Each flag is read as an integer and then converted, so "0" gives false and any
                // other integer, such as "2", gives true, while "true" throws.
                var editSiteName = Convert.ToBoolean(Convert.ToInt16(values[7]));
                var showSiteProperties = Convert.ToBoolean(Convert.ToInt16(values[8]));
                var editProperties = Convert.ToBoolean(Convert.ToInt16(values[9]));

                // Exceptions thrown inside this posted block run later on the main thread, outside
                // the surrounding try.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (qrCheck != "VMIKSITECONF")
                    {
                        DisplayAlert("Erreur", "Le QR-Code scanné n'est pas destiné à être utilisé par cette application","OK");
                        return;
                    }

                    var vm = (NewSiteViewModel)BindingContext;
                    vm.CanEditName = editSiteName;
                    vm.CanEditProperties = editProperties;
                    vm.ShowProperties = showSiteProperties;

                    NameEntry.Text = siteName;
                    LoginEntry.Text = siteLogin;
                    URLEntry.Text = siteUrl;
                    ServerPortEntry.Text = siteServerPort;
                    CommandPortEntry.Text = siteCommandPort;
                    AudioPortEntry.Text = siteAudioPort;

                    NameEntry.IsReadOnly = !editSiteName;
                    LoginEntry.IsVisible = URLEntry.IsVisible = ServerPortEntry.IsVisible = CommandPortEntry.IsVisible = AudioPortEntry.IsVisible = showSiteProperties;
                    // The entries are read-only only when they are shown and not editable, so
                    // show=1 with edit=0 gives visible read-only fields.
                    LoginEntry.IsReadOnly = URLEntry.IsReadOnly = ServerPortEntry.IsReadOnly = CommandPortEntry.IsReadOnly = AudioPortEntry.IsReadOnly = showSiteProperties && !editProperties;

                    //Change QRScanButton appearance  
                    QrScanButtonImage.Glyph = "\uF058";
                    // Recoloring the scan button marks a successful import, and the cast requires
                    // the "SenaryColor" resource to hold a Color.
                    QRScanButton.BackgroundColor =
                        (Color)Application.Current.Resources["SenaryColor"];
                });
            }
            catch (Exception)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Erreur", "Le QR-Code scanné n'est pas destiné à être utilisé par cette application","OK");
                });
            }
        }

        void CancelButtonPressed(object sender, EventArgs e)
        {
            // On Android, cancel goes straight to EmulateBackPressed without prompting here, while
            // other platforms use CanGoBack's prompt.
            if (Device.RuntimePlatform == Device.Android)
            {
                EmulateBackPressed();
                return;
            }

            CanGoBack();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning false lets the platform navigate back, and returning true consumes the
            // press while CanGoBack decides.
            if (canGoBack)      
                return false;
            CanGoBack();
            return true;
        }

        async void CanGoBack()
        {
            // Only the name and URL are checked, so text in the login or port fields alone leaves
            // without a prompt.
            if (!string.IsNullOrEmpty(NameEntry.Text) || !string.IsNullOrEmpty(URLEntry.Text))
            {
                if (await DisplayAlert("", "Annuler la création ?", "Oui", "Non"))
                {
                    canGoBack = true;

                    if (Device.RuntimePlatform == Device.Android)
                    {
                        EmulateBackPressed();
                    }
                    else {
                        await Application.Current.MainPage.Navigation.PopAsync();
                    }
                }
            }
            else
            {
                canGoBack = true;

                if (Device.RuntimePlatform == Device.Android)
                {
                    EmulateBackPressed();
                }
                else {
                    await Application.Current.MainPage.Navigation.PopAsync();
                }
            }  
        }
    }
}
